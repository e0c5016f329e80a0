/*
 * A text file type with one fixed default extension, filtered by ToFileSystemValidChars.
 */
using System;
using System.Text;
using System.IO;

namespace PelsaVan.IO
{
    [Serializable]
    class TextExtensionIO : TextIO
    {
        readonly string _ext;

        internal TextExtensionIO(Encoding encoding, string ext, string name) :
               base(encoding, name ?? (ext.Length > 0 ? "Text File" : null))
        { 
            _ext = ext.ToFileSystemValidChars(false, false, false); 
        }

        public sealed override string DefaultExtension
        {
            get { return _ext; }
        }
    }
}
