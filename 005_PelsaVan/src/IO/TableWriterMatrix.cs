/*
 * Formats table cells into fixed-size text blocks so multi-line cells sit side by side. Each
 * Write(string) is one cell. Its text is split into trimmed lines, fitted to the current row's
 * height from the format, and appended to buffered output lines keyed from 1, after a separator.
 * WriteLine sends the buffered lines to the wrapped writer, moves to the next row and resets the
 * column. Cell widths therefore follow the column index and heights follow the row index kept
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelsaVan.Text;

namespace PelsaVan.IO
{
    [Serializable]
    sealed class TableWriterMatrix
        : TableWriter
    {
        int _writing_row_index;
        int _writing_column_index;
        readonly SortedList<int, string> _writing_lines = new SortedList<int, string>();
        readonly MatrixFormat _format;

        public TableWriterMatrix(TextWriter baseWriter, MatrixFormat format)
            : base(baseWriter)
        {
            Checker.ArgumentTrue(!(baseWriter is TableWriter), "baseWriter");

            _format = format;
        }

        public MatrixFormat Format
        {
            get
            {
                return _format;
            }
        }

        protected internal sealed override object GetFormat()
        {
            return _format;
        }

        /// <summary>
        /// Replaces a negative or too-large length with the format's maximum: with a maximum of 10,
        /// both -1 and 12 become 10 while 5 is kept.
        /// </summary>
        internal void SetFormatLength(ref int length)
        {
            var ml = _format.GetMaxLength();
            if ((length < 0) || (ml < length))
                length = ml;
        }

        public sealed override void Write(char value)
        {
            // Routes a single char through the string overload, so it becomes a cell of its own.
            Write(value.ToString());
        }
        public sealed override void Write(string text)
        {
            if (text == null)
                return;

            // 初回を判定する.
            var is_not_first = _writing_lines.Any();

            // 文字の長さを揃える.
            var l = _format.StringLength(_writing_column_index++);
            // Width l follows the column index, which advances once per cell; the height follows
            // the row index, which advances only in WriteLine.
            var line_length = _format.LineLength(_writing_row_index);
            var lines = (IEnumerable<string>)text
                .Split(Chars.LineSeparators, StringSplitAdditionalOptions.None)
                .Select(line => line.Trim())
                .ToArray();
            {
                var line_count = line_length - lines.Count();
                if (line_count < 0)
                {
                    switch (_format.Alignment.Vertical())
                    {
                        case TextAlignment.Bottom:
                            lines = lines.Skip(-line_count);
                            break;
                        case TextAlignment.Top:
                            lines = lines.Take(line_length);
                            break;
                        default:
                            var j1 = -line_count / 2;
                            lines = lines.Skip(j1).Take(line_length);
                            break;
                    }
                }
                else if (0 < line_count)
                {
                    var null_string = StringExtensions.Repeat(' ', l);
                    switch (_format.Alignment.Vertical())
                    {
                        case TextAlignment.Bottom:
                            lines = null_string.Cash().Repeat(line_count).Concat(lines);
                            break;
                        case TextAlignment.Top:
                            lines = lines.Concat(null_string.Cash().Repeat(line_count));
                            break;
                        default:
                            var j2 = line_count / 2;
                            lines = null_string.Cash().Repeat(j2).Concat(lines).Concat(null_string.Cash().Repeat(line_count - j2));
                            break;
                    }
                }
            }
            {
                var i = 0;
                foreach (var line in lines)
                {
                    i++;
                    // Line i of this cell joins buffered line i, with the separator only when an
                    // earlier cell of the row exists, so the cells of a row line up on the same
                    // keys.
                    _writing_lines[i] = (_writing_lines.ContainsKey(i) ? _writing_lines[i] : "")
                        + (is_not_first ? _format.Separator : "")
                        + OperationInfoConverter.ToString(line, l, _format.Alignment, "*");
                }
            }
        }
        /// <summary>
        /// With nothing buffered a single empty line is still written; either way the row index
        /// advances, which selects the next row's height.
        /// </summary>
        public sealed override void WriteLine()
        {
            if (_writing_lines.Any())
            {
                foreach (var line in _writing_lines.Values)
                {
                    base.Write(line);
                    base.WriteLine();
                }
                _writing_lines.Clear();
            }
            else
                base.WriteLine();

            _writing_row_index++;
            _writing_column_index = 0;
        }
        public sealed override void Close()
        {
            // Flushes any pending row first, then resets the row index before the wrapped writer
            // is closed.
            WriteLine();
            _writing_row_index = 0;

            base.Close();
        }
    }
}
