/*
 * A separated-values file type whose extension, display name, row writer and line splitting all
 * come from one XsvFormat.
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
    class XsvIO : TextValueIO
    {
        XsvFormat _format;

        internal XsvIO(XsvFormat format, Encoding encoding) :
            base(encoding, format.FileExtension, format.FileTypeName)
        {
            _format = format;
        }

        public sealed override TableWriter MakeWriter(TextWriter baseWriter)
        {
            TableWriter csvWriter = baseWriter.Xsv(_format, false);
            return csvWriter;
        }

        public sealed override IEnumerable<string[]> Sprit(IEnumerable<string> lines)
        {
            IEnumerable<string[]> csv = lines.ToSeparatedValues(_format);

            return csv;
        }
    }
}
