/*
 * Reads and writes metafile images (EMF and WMF extensions), either as a raw Image or wrapped in a
 * MetaImageBuilder. Saving a Metafile as an Image goes through the builder path. Loading a builder
 * goes through the Image loader. Every path reports an IOException through Inform instead of
 * rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using PelsaVan.Drawing;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.IO
{
    [Serializable]
    sealed class MetaImageIO : NonElement, IFileIO<MetaImageBuilder>, IFileIO<Image>, IFileKind
    {
        internal MetaImageIO()
        {
        }

        public void Save(FileInfo fileInfo, MetaImageBuilder data, FileOpenOptions option = FileOpenOptions.Backup)
        {
            Checker.ArgumentNotNull(data, 1);
            
            // The format is derived from fileInfo, so the target file decides what WriteTo
            // produces.
            ImageFormat format = fileInfo.ToFormat();

            // & binds tighter than |, so this is (option & ~Write) | Save: the Write flag is
            // cleared and Save is set. The default Backup becomes Backup | Save.
            using (Stream fileStream = fileInfo.ToWritingStream(option & ~FileOpenOptions.Write | FileOpenOptions.Save))
            {
                try
                {
                    data.WriteTo(fileStream, format);
                }
                catch (IOException ex)
                {
                    ex.Inform();
                }
            }
        }

        public void Save(FileInfo fileInfo, Image data, FileOpenOptions option = FileOpenOptions.Backup)
        {
            Metafile metadata = data as Metafile;

            if (metadata != null)
            {
                Save(fileInfo, new MetaImageBuilder(metadata), option);
            }
            else
            {
                try
                {
                    // Images that are not metafiles are saved through Image.Save with the path
                    // alone, so option is not used on this branch.
                    data.Save(fileInfo.FullName);
                }
                catch (IOException ex)
                {
                    ex.Inform();
                }
            }
        }

        public MetaImageBuilder Load(FileInfo fileInfo, MetaImageBuilder defaultValue)
        {
            // Reuses the Image loader with a null default. A failed load and a file that is not a
            // Metafile both end in defaultValue.
            Metafile metaImage = Load(fileInfo, (Image)null) as Metafile;

            if (metaImage == null)
            {
                return defaultValue;
            }
            else
            {
                return new MetaImageBuilder(metaImage);
            }
        }

        public Image Load(FileInfo fileInfo, Image defaultValue)
        {
            Checker.ArgumentNotNull(fileInfo, 1);

            try
            {
                Image image = new Metafile(fileInfo.FullName);
                return image;
            }
            catch (IOException ex)
            {
                ex.Inform();
            }

            return defaultValue;
        }

        public string DefaultExtension
        {
            // Extensions lists the EMF entries before the WMF ones, so this is the first EMF
            // extension.
            get { return Extensions.First(); }
        }

        public string Name
        {
            get { return "Meta Image File"; }
        }

        public IEnumerable<string> Extensions
        {
            get
            {
                IEnumerable<string> collection = ImageFormat.Emf.ToExtension().Concat(ImageFormat.Wmf.ToExtension());
                return collection;
            }
        }

        public override string ToString()
        {
            return this.FileKindString();
        }
    }
}
