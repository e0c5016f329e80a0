/*
 * Reads and writes System.Drawing images in the formats listed by ImageFormatList. ToExtension and
 * ToFormat map between those formats and file extensions. Save chooses the format from the target
 * file's extension, and Load uses Image.FromFile. The order of ImageFormatList decides both the
 * default extension and the fallback format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
using PelsaVan.Windows;
using System.IO;
using PelsaVan.Reflection;
using PelsaVan.Data;


namespace PelsaVan.IO
{
    [Serializable]
    class ImageIO : PelsaVanCore.NonElement, IFileIO<Image>
    {
        protected internal ImageIO() { }
        public void Save(System.IO.FileInfo fileInfo, Image data, FileOpenOptions option = FileOpenOptions.Backup)
        {
            Checker.ArgumentNotNull(data);
            // The OperationDefault bits are cleared from the caller's option and Save is set, so
            // any backup bits are kept.
            var fileStream = fileInfo.ToWritingStream((option & ~FileOpenOptions.OperationDefault) 
                                                        | FileOpenOptions.Save);
            using (fileStream)
                try
                {
                    Save(fileInfo, fileStream, data);
                }
                catch (IOException e)
                {
                    // Only IOException is handed to Checker.Inform instead of propagating; the
                    // using block still disposes the stream.
                    Checker.Inform(e);
                }
        }
        protected virtual void Save(System.IO.FileInfo fileInfo, System.IO.Stream fileStream, System.Drawing.Image data)
        {
            var format = ToFormat(fileInfo);
            if (format == null)
            {
                // For an unrecognised extension the first listed format, Jpeg, is used, and a copy
                // is also written next to the file. For example, photo.xyz also produces
                // photo.xyz.jpeg. After that, the image is written to the stream as well.
                format = ImageFormatList.First();
                data.Save(fileInfo.FullName + "." + ToExtension(format).First(), format);
            }
            data.Save(fileStream, format);
        }
        public Image Load(System.IO.FileInfo fileInfo, Image defaultValue)
        {
            try
            {
                // Image.FromFile raises OutOfMemoryException for data that GDI+ cannot read as an
                // image. That case returns defaultValue, while other exceptions, such as a missing
                // file, propagate.
                return Image.FromFile(fileInfo.FullName);
            }
            catch (System.OutOfMemoryException)
            {
                return defaultValue;
            }
        }

        public string DefaultExtension
        {
            get
            {
                // Because Jpeg comes first in ImageFormatList, this is "jpeg".
                return Extensions.FirstOrDefault("");
            }
        }
        public virtual string Name
        {
            get
            {
                return "Any Image File";
            }
        }
        public virtual IEnumerable<string> Extensions
        {
            get
            {
                return ImageFormatList.SelectMany(f => ToExtension(f));
            }
        }
        
        public static IEnumerable<ImageFormat> ImageFormatList
        {
            get
            {
                // The order matters: ToFormat returns the first format whose extensions match, and
                // Save falls back to the first entry.
                yield return ImageFormat.Jpeg;
                yield return ImageFormat.Bmp;
                yield return ImageFormat.Png;
                yield return ImageFormat.Gif;
                yield return ImageFormat.Tiff;
                yield return ImageFormat.Emf;
                yield return ImageFormat.Wmf;
                yield return ImageFormat.Icon;
            }
        }

        public static IEnumerable<string> ToExtension(ImageFormat format)
        {
            Checker.ArgumentNotNull(format);
            // ImageFormat.Equals compares the format GUIDs. Any format not listed yields a single
            // empty string instead of nothing.
            if (format.Equals(ImageFormat.Bmp))
            {
                yield return "bmp";
                yield return "dib";
            }
            else if (format.Equals(ImageFormat.Jpeg))
            {
                yield return "jpeg";
                yield return "jpg";
                yield return "jpe";
                yield return "jfjf";
            }
            else if (format.Equals(ImageFormat.Png))
            {
                yield return "png";
            }
            else if (format.Equals(ImageFormat.Gif))
            {
                yield return "gif";
            }
            else if (format.Equals(ImageFormat.Tiff))
            {
                yield return "tiff";
                yield return "tif";
            }
            else if (format.Equals(ImageFormat.Emf))
            {
                yield return "emf";
            }
            else if (format.Equals(ImageFormat.Wmf))
            {
                yield return "wmf";
            }
            else if (format.Equals(ImageFormat.Icon))
            {
                yield return "ico";
            }
            else
            {
                yield return "";
            }
        }

        public static ImageFormat ToFormat(FileInfo file)
        {
            Checker.ArgumentNotNull(file);
            // FileInfo.Extension includes the dot, so it is trimmed and lowercased; "Photo.JPG"
            // gives "jpg" and maps to Jpeg. A file with no extension gives "", which no listed
            // format yields, so the result is null.
            var ext = file.Extension.Trim('.').ToLower();
            foreach (var format in ImageFormatList)
                if (ToExtension(format).Contains(ext))
                    return format;
            return null;
        }
        public override string ToString()
        {
            return this.FileKindString();
        }
}
}
