/*
 * Adds row-based table reading and writing to a text file type. Subclasses supply MakeWriter to
 * format rows and Sprit to split lines into cells. This class handles the encoding and the file
 * opening.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    [Serializable]
    abstract class TextValueIO : TextExtensionIO, ITextValueIO, IComposite<ITextIO>, IFileIO<IEnumerable<string[]>>
    {
        internal TextValueIO(Encoding encoding, string ext, string name) :
               base(encoding, ext, name)
        {
        }

        ITextIO IComposite<ITextIO>.Base
        {
            get { return this; }
        }

        public void Save(FileInfo fileInfo, IEnumerable<string[]> data, FileOpenOptions option = FileOpenOptions.Backup)
        {
            Checker.ArgumentNotNull(data, 1);

            using (StreamWriter tw = fileInfo.ToTextWriter(Encoding, option))
            {
                // The table writer wraps the StreamWriter, which the using block closes. Unlike
                // TextIO, there is no IOException handling here.
                TableWriter tableWriter = this.MakeWriter(tw);
                tableWriter.WriteValues(data);
            }
        }

        public IEnumerable<string[]> Load(FileInfo fileInfo, IEnumerable<string[]> defaultValue)
        {
            IEnumerable<string[]> rows = this.Sprit(fileInfo.ReadLines(Encoding));

            // As in TextIO, a writable IList default is filled with the rows, and the rows are
            // returned regardless.
            IList<string[]> list = defaultValue as IList<string[]>;

            if (list != null && !list.IsReadOnly)
            {
                rows.CopyTo(list);
            }

            return rows;
        }

        public abstract TableWriter MakeWriter(TextWriter baseWriter);

        public abstract IEnumerable<string[]> Sprit(IEnumerable<string> lines);
    }
}
