/*
 * Text editor core backed by a file: reads go through IFileIO<string>, and every text change is
 * saved in full with FileOpenOptions.Override. The base class keeps no copy, so each text read
 * loads the file again. FileStreamEditorCashed loads the file once at construction, serves reads
 * from that copy and still saves every change.
 */
using PelsaVan.IO;
using PelsaVan.Text;
using System.IO;

namespace PelsaVan.Windows.Forms
{
    internal class FileStreamEditor : TextEditor.Core
    {
        private readonly IFileIO<string> _file_io;
        private readonly FileInfo _file;
        private readonly string _new_line;
        /// <summary>
        /// Length from the last read or write; it stays 0 until one of them happens, because
        /// GetTextLengthImpl never touches the file.
        /// </summary>
        private int _text_length = 0;
        /// <summary>
        /// Stays Invalid until SetValuesImpl gets a valid selection; an invalid selection never
        /// replaces the stored one.
        /// </summary>
        private IndexRange _selection = IndexRange.Invalid;

        internal FileStreamEditor(IFileIO<string> fileIO, FileInfo file, string newLine = "\r\n")
        {
            Checker.ArgumentNotNull(fileIO, 1);
            Checker.ArgumentNotNull(file, 1);
            Checker.ArgumentNotNull(newLine, 1);
            _file_io = fileIO;
            _file = file;
            _new_line = newLine;
        }

        /// <summary>
        /// Returning null here makes GetTextImpl load the file, and the empty setter drops every
        /// value.
        /// </summary>
        protected virtual string CashedText
        {
            get { return null; }
            set { }
        }

        public sealed override string ToString()
        {
            return _file.ToInformation();
        }

        protected sealed override string NewLineImpl()
        {
            return _new_line;
        }

        protected sealed override void SetValuesImpl(StringChangedRanges changedText, IndexRange selection)
        {
            if (selection.IsValid) { _selection = selection; }
            if (changedText == null) { return; }
            var text = changedText.Text;
            // The cache and the length are set before saving, so they already hold the new text
            // even if the save throws.
            CashedText = text;
            _text_length = text.Length;
            _file_io.Save(_file, text, FileOpenOptions.Override);
        }

        protected sealed override string GetTextImpl()
        {
            var text = CashedText ?? _file_io.Load(_file, "");
            _text_length = text.Length;
            return text;
        }

        protected sealed override int GetTextLengthImpl()
        {
            return _text_length;
        }

        protected sealed override IndexRange GetSelectionImpl()
        {
            return _selection;
        }
    }

    internal sealed partial class FileStreamEditorCashed : FileStreamEditor
    {
        private string _text;

        internal FileStreamEditorCashed(IFileIO<string> fileIO, FileInfo file, string newLine)
            : this (fileIO, file, newLine, fileIO.Load(file, "")) { }

        private FileStreamEditorCashed(IFileIO<string> fileIO, FileInfo file, string newLine, string text)
            : base(fileIO, file, newLine)
        {
            _text = text;
        }

        protected sealed override string CashedText
        {
            get
            {
                return _text;
            }
            set
            {
                // A null value keeps the previous text, so the cache never becomes null and reads
                // never fall back to the file.
                _text = value ?? _text;
            }
        }
    }
}
