/*
 * Saves images in one fixed GDI+ format under a display name and reports that format's file
 * extensions. Save ignores the file info and writes the image straight into the stream it is
 * given, which is already open.
 */
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace PelsaVan.IO
{
    sealed class ImageIOSingleKind : ImageIO
    {
        readonly string _name;
        readonly ImageFormat _format;

        internal ImageIOSingleKind(string name, ImageFormat format)
        {
            Checker.ArgumentNotNull(name, 1);
            Checker.ArgumentNotNull(format, 1);

            _name = name;
            _format = format;
        }

        protected override void Save(FileInfo fileInfo, Stream fileStream, Image data)
        {
            data.Save(fileStream, _format);
        }

        public override string Name
        {
            get { return _name; }
        }

        public override IEnumerable<string> Extensions
        {
            get
            {
                // These come from the same format object that Save writes with.
                IEnumerable<string> m = _format.ToExtension();
                return m;
            }
        }
    }
}
