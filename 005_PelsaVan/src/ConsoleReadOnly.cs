/*
 * Exposes a writer and reader fixed at construction through IConsole; the setters and ResetIO
 * ignore every change.
 */
using System.IO;

using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan
{
	internal class ConsoleReadOnly : NonElement, IConsole {
		private readonly TextWriter _out = TextWriter.Null;
		private readonly TextReader _in = TextReader.Null;
		public ConsoleReadOnly(TextWriter @out = null, TextReader @in = null) {
			// A null argument keeps the TextWriter.Null or TextReader.Null default.
			_out = @out ?? _out;
			_in = @in ?? _in;
		}
		public TextWriter Out { get { return _out; } set { } }
		public TextReader In { get { return _in; } set { } }
		public void ResetIO() { }
		public override string ToString() { var strings = _out + "/" + _in; return strings; }
	}
}
