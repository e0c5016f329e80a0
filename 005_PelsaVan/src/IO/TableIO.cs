/*
 * A table text file type that writes rows and splits lines into cells using a MatrixFormat. It
 * relies on TextValueIO for encoding and file handling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using PelsaVan.Text;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.IO
{
    [Serializable]
    class TableIO : TextValueIO
    {
        MatrixFormat _format;

        /// <summary>
        /// When no name is given, the kind is shown as Text Table File.
        /// </summary>
        internal TableIO(MatrixFormat format, Encoding encoding, string extension, string name) :
            base(encoding, extension, name ?? "Text Table File")
        {
            _format = format;
        }

        public sealed override TableWriter MakeWriter(TextWriter baseWriter)
        {
            TableWriter matrixWriter = baseWriter.Matrix(_format, false);
            return matrixWriter;
        }

        public sealed override IEnumerable<string[]> Sprit(IEnumerable<string> lines)
        {
            IEnumerable<string[]> csv = lines.ToSeparatedValues(_format);

            return csv;
        }
    }
}
