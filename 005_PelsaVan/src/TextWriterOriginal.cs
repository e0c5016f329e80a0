/*
 * One writer over the Console.Out read at type initialization, mirroring each written string into
 * a TextAppendingBuilder that observers can watch.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Text;
using System.Windows.Forms;

namespace PelsaVan
{
	internal sealed class TextWriterOriginal : PelsaVan.IO.TextWriter<global::System.IO.TextWriter>
	{
		/* Editor
		 * コンソール表示を監視できる
		 */
		private readonly TextAppendingBuilder _editor;
		public TextAppendingBuilder Editor { get { return _editor; } }
		private TextWriterOriginal()
		{
			_editor = new TextAppendingBuilder(this);
		}


		private static readonly TextWriterOriginal __single = new TextWriterOriginal();
		/// <summary>
		/// Read once, so later Console.SetOut calls, such as the one Consoles makes, do not change
		/// where this writer goes.
		/// </summary>
		private static readonly TextWriter __original = Console.Out;
		public static TextWriterOriginal Single { get { return __single; } }
		protected sealed override TextWriter Core { get { return __original; } }

		public sealed override void Write(string value)
		{
			base.Write(value);
			_editor.SetTextAndSelection(value, IndexRange.Invalid);
		}

		/// <summary>
		/// Core writes the newline first, then the editor text is reset.
		/// </summary>
		public sealed override void WriteLine()
		{
			base.WriteLine();
			_editor.ResetText();
		}
	}
}
