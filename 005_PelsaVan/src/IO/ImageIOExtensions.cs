using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;

namespace PelsaVan.IO
{
    /// <summary>
    /// Extension forms of the format and extension look-ups of <see cref="ImageIO"/>.
    /// </summary>
    static class ImageIOExtensions
    {
        public static IEnumerable<string> ToExtension(this ImageFormat format) => ImageIO.ToExtension(format);
        public static ImageFormat ToFormat(this FileInfo file) => ImageIO.ToFormat(file);
    }
}
