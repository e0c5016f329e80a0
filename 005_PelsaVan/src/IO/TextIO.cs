/*
 * Reads and writes text files with a configurable encoding, either as one string or as a sequence
 * of lines. The string form is reachable only through the IFileIO<string> interface, and
 * IComposite.Base returns this instance as that view. A subclass that overrides DefaultExtension
 * also changes Extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.IO
{
    [Serializable]
    class TextIO : NonElement, ITextIO, IFileIO<IEnumerable<string>>, IComposite<IFileIO<string>>, IFileIO<string>, IFileKind
    {
        Encoding _encoding;
        /// <summary>
        /// Default display name, kept when the constructor receives null.
        /// </summary>
        readonly string _name = "Any Text File";

        internal TextIO(Encoding encoding, string name)
        {
            Checker.ArgumentNotNull(encoding, 1);

            _encoding = encoding;
            _name = name ?? _name;
        }

        IFileIO<string> IComposite<IFileIO<string>>.Base
        {
            get { return this; }
        }

        public Encoding Encoding
        {
            get { return _encoding; }
            // Null falls back to TextEncorders.Default as it is at the moment of assignment.
            set { _encoding = value ?? TextEncorders.Default; }
        }

        void IFileIO<string>.Save(FileInfo fileInfo, string data, FileOpenOptions option)
        {
            Checker.ArgumentNotNull(fileInfo, 1);
            Checker.ArgumentNotNull(data, 1);

            // The writer is opened outside the try, so a failure to open the file propagates. Only
            // write errors are reported.
            using (StreamWriter writer = fileInfo.ToTextWriter(Encoding, option))
            {
                try
                {
                    writer.Write(data);
                }
                catch (IOException ex)
                {
                    ex.Inform();
                }
            }
        }

        string IFileIO<string>.Load(FileInfo fileInfo, string defaultValue)
        {
            Checker.ArgumentNotNull(fileInfo, 1);

            // Only the read is guarded. Errors opening the file escape, while an IOException
            // during ReadToEnd is reported and defaultValue is returned.
            using (StreamReader reader = fileInfo.ToTextReader(Encoding))
            {
                try
                {
                    return reader.ReadToEnd();
                }
                catch (IOException ex)
                {
                    ex.Inform();
                }
            }

            return defaultValue;
        }

        public void Save(FileInfo fileInfo, IEnumerable<string> data, FileOpenOptions option = FileOpenOptions.Backup)
        {
            Checker.ArgumentNotNull(fileInfo, 1);
            Checker.ArgumentNotNull(data, 1);

            using (StreamWriter writer = fileInfo.ToTextWriter(Encoding, option))
            {
                try
                {
                    writer.WriteLines(data);
                }
                catch (IOException ex)
                {
                    ex.Inform();
                }
            }
        }

        public IEnumerable<string> Load(FileInfo fileInfo, IEnumerable<string> defaultValue)
        {
            IEnumerable<string> data = fileInfo.ReadLines(Encoding);

            // A writable IList passed as defaultValue is also filled with the read lines. The
            // method returns the read lines in every case, never the default.
            IList<string> list = defaultValue as IList<string>;

            if (list != null && !list.IsReadOnly)
            {
                data.CopyTo(list);
            }

            return data;
        }

        public string Name
        {
            get { return _name; }
        }

        public virtual string DefaultExtension
        {
            get { return ""; }
        }

        public virtual IEnumerable<string> Extensions
        {
            get {
                // Yields one entry, which is "" unless a subclass overrides DefaultExtension.
                yield return DefaultExtension;
            }
        }

        public override string ToString()
        {
            return this.FileKindString();
        }
    }
}
