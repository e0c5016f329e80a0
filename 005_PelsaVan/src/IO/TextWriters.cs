/*
 * Builds layered TextWriter and TableWriter pipelines from TextWriterOptions flags and also
 * provides the Xsv table writer, the exception writers and the column type checkers. Writer first
 * joins the chosen destinations into one writer, then picks a table layout from the explicit
 * formats or from formats derived from the flags. It then adds number formatting, an optional
 * switch to plain output and an outer exception layer. The error writers send written Exception
 * values to Inform and other values to a core writer. The column checkers count how many samples
 * parse as each candidate type, or infer an enum from word-like values, and use that to retype a
 * column head.
 */
#pragma warning disable 1591

namespace PelsaVan.IO
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using PelsaVan.ComponentModel;
	using PelsaVan.Data;
	using PelsaVan.Reflection;
	using PelsaVan.Text;
	using PelsaVan.Windows.Forms;

	using static PelsaVan.TypeInference;

	/// <summary>
	/// テキスト出力ストリームの予め定義された実装を定義する静的メソッドライブラリです。
	/// </summary>
	public static class TextWriters
	{
		#region Fields
		/// <summary>
		/// Setting any of these number flags, or passing either NumberFormat, makes
		/// WriterFormaterCore build number formats.
		/// </summary>
		const TextWriterOptions FormatMask
			= TextWriterOptions.FormatedNumber
			| TextWriterOptions.FormatedNumberHex
			| TextWriterOptions.FormatedNumberExp
			| TextWriterOptions.FormatedNumberMinValueIsNull;
		/// <summary>
		/// Groups the same four layout flags that ToXsvFormat and ToMatrixFormat mask with.
		/// </summary>
		const TextWriterOptions XsvMask
			= TextWriterOptions.Xsv
			| TextWriterOptions.XsvSeparatorSpace
			| TextWriterOptions.ValueCatcher
			| TextWriterOptions.ValueMultiLine;
		#endregion Fields

		/// <summary>
		/// Keeps the inherited static Equals and ReferenceEquals out of completion lists and
		/// behaves exactly as the object versions.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		new public static bool Equals(object objA, object objB) => object.Equals(objA, objB);
		[EditorBrowsable(EditorBrowsableState.Never)]
		new public static bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);

		#region Programable
		/// <summary>
		/// コンソールウィンドウの標題文字列へ出力するライターを取得します。
		/// </summary>
		public static TextWriter ConsoleTitle => TextWriterConsoleText.Item;
		/// <summary>
		/// TextWriter.WriteLine(System.Exception) メソッドで例外をそのままスローするライターを取得します。
		/// それ以外のデータは出力ストリームへ書き込みません。
		/// 主にログ作成出力ストリームの作成に使います。
		/// </summary>
		public static TextWriter ErrorThrow => TextWriterErrorThrow.Item;
		/// <summary>
		/// TextWriter.WriteLine(System.Exception) メソッドで何もしないライターを取得します。
		/// それ以外のデータは出力ストリームへ書き込みません。
		/// 主にログ作成出力ストリームの作成に使います。
		/// </summary>
		public static TextWriter ErrorAssert => TextWriterErrorAssert.Item;
		/// <summary>
		/// 空のストリームを表す TextWriter を取得します。
		/// </summary>
		public static TextWriter Null => TextWriter.Null;
		/// <summary>
		/// Windows プログラム標準のメッセージボックスに表示するライターを取得します。
		/// </summary>
		/// <param name="owner">親ウィンドウを表す省略可能な IWin32Window</param>
		public static TextWriter MessageBox(IWin32Window owner = null) { var result = TextWriterMessageBox.Item(owner); return result; }

		/// <summary>
		/// 複数の TextWriter のそれぞれに同一の文字データを書き込むための新しいライターを作成します。
		/// </summary>
		/// <param name="writers">書き込みを行う TextWriter の一覧</param>
		public static TextWriter BaseJointed(params TextWriter[] writers) { var result = TextWriterBaseJointed.FromEnum(writers); return result; }
		/// <summary>
		/// 複数の TextWriter のそれぞれに同一の文字データを書き込むための新しいライターを作成します。
		/// </summary>
		/// <param name="writers">書き込みを行う TextWriter の一覧</param>
		public static TextWriter BaseJointed(IEnumerable<TextWriter> writers) { var result = TextWriterBaseJointed.FromEnum(writers); return result; }

		/// <summary>
		/// Each call creates a new writer bound to the given control, and the ToolStripItem
		/// overload below does the same for its item.
		/// </summary>
		public static TextWriter ChangeText(Control control) { return new TextWriterControl(control); }
		public static TextWriter ChangeText(ToolStripItem control) { return new TextWriterStripItem(control); }

		/// <summary>
		/// With no builder passed, a new StringBuilder backs the writer, so the written text can be
		/// read back from the returned StringWriter.
		/// </summary>
		public static StringWriter Builder(StringBuilder builder = null) => new StringWriter(builder ?? new StringBuilder());
		#endregion Programable

		/// <summary>
		/// A non-empty separator yields a custom format that fills the three leading constructor
		/// arguments with it, and that format overrides every preset chosen below. Example:
		/// Xsv|ValueCatcher with ";" returns the ";" format with catchers, while the same flags
		/// with no separator return CsvExtended.
		/// </summary>
		private static XsvFormat? ToXsvFormat(this TextWriterOptions options, string separator)
		{
			XsvFormat? result = null;

			if (separator != null && separator.Length > 0)
			{
				result = new XsvFormat
				(
					separator,
					separator,
					separator,
					((options & (TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine)) != 0 ? Chars.ValueCatchers : null),
					(options & TextWriterOptions.ValueMultiLine) != 0,
					"\r\n"
				);
			}
			// Only the four layout flags select the case, so the output, file and exception flags
			// in options never affect the format chosen here.
			switch (options & (TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine))
			{
			case TextWriterOptions.Xsv: return result ?? XsvFormat.Csv;
			case TextWriterOptions.Xsv | TextWriterOptions.ValueCatcher: return result ?? XsvFormat.CsvExtended;
			case TextWriterOptions.Xsv | TextWriterOptions.ValueMultiLine: return result ?? XsvFormat.CsvMultiLine;
			case TextWriterOptions.Xsv | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine: return result ?? XsvFormat.CsvMultiLine;

			case TextWriterOptions.Tsv: return result ?? XsvFormat.Tsv;

			// Xsv with XsvSeparatorSpace plus a catcher flag builds a tab-separated format inline.
			// Only the cases that include ValueMultiLine keep line breaks.
			case TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher:
			{
				var tsv = result ?? new XsvFormat("TSV File (Tab Separated Value)", "txt", "\t", Chars.ValueCatchers, false, "\r\n");
				return tsv;
			}
			case TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueMultiLine:
			case TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine:
			{
				var tsv = result ?? new XsvFormat("TSV File (Multi Line Supported)", "txt", "\t", Chars.ValueCatchers, true, "\r\n");
				return tsv;
			}

			case TextWriterOptions.XsvSeparatorSpace: return result ?? XsvFormat.Ssv;
			case TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher: return result ?? XsvFormat.SsvExtended;
			case TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueMultiLine: return result ?? XsvFormat.SsvMultiLine;
			case TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine: return result ?? XsvFormat.SsvMultiLine;

			// A catcher flag without Xsv or XsvSeparatorSpace returns null even when a separator
			// is given, so WriterTableCore falls through to the matrix layout. Combinations with
			// no case return the custom result, or null without a separator.
			case TextWriterOptions.ValueCatcher:
			case TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine:
				return null;
			}
			return result;
		}
		/// <summary>
		/// Returns a format only for ValueCatcher alone or with ValueMultiLine, matching the two
		/// cases in which ToXsvFormat returns null.
		/// </summary>
		private static MatrixFormat? ToMatrixFormat(this TextWriterOptions options, int valueLength, TextAlignment? alignment, string separator)
		{
			switch (options & (TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine))
			{
			case TextWriterOptions.ValueCatcher:
			case TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine:
				var multiLine = default(IEnumerable<int>);
				// The multi-line widths are taken from the valueLength as passed, before a
				// non-positive length is replaced below, and the default -1 becomes 1 when
				// negated.
				if ((options & TextWriterOptions.ValueMultiLine) != 0)
				{
					var widtharr = LimitMin(-valueLength, 2).Cash();
					multiLine = widtharr.Repeat(1);
				}

				// Non-positive lengths, including the default -1, become a column width of 10.
				if (valueLength <= 0) { valueLength = 10; }
				var result = new MatrixFormat(valueLength, multiLine, alignment ?? TextAlignment.Right, separator ?? "", "\r\n");
				return result;
			}
			return null;
		}

		private static TextWriter WriterJoinedCore(TextWriterOptions options, FileInfo outputFile, Encoding encoding, IWin32Window owner, TextWriter[] baseWriter)
		{
			// Writers are appended in the order of the flag checks, so with Console and File both
			// set the console receives each write first. With no destination flag the result joins
			// an empty sequence.
			var chain = Enumerable.Empty<TextWriter>();

			#region Flags(Basic)
			if ((options & TextWriterOptions.Console) != 0)
			{
				chain = chain.ConcatItem(Consoles.Original.Out);
			}
			if ((options & TextWriterOptions.ConsoleTitle) != 0)
			{
				chain = chain.ConcatItem(TextWriters.ConsoleTitle);
			}
			if ((options & TextWriterOptions.ConsoleImitation) != 0)
			{
				// Each call creates a new imitation console window with the given owner.
				chain = chain.ConcatItem(WindowForms.ConsoleImitation(null, "\u3000>", null, owner, null, null).Out);
			}
			if ((options & TextWriterOptions.File) != 0)
			{
				// With no file given, the user is asked to pick one, and the file is opened with
				// the Backup option, or appended to with the Append option.
				var file = outputFile ?? Files.Any().GetFile(FileOpenOptions.Backup, null, "Select Text Writing File");
				chain = chain.ConcatItem(file.ToTextWriter(encoding, (options & TextWriterOptions.Append) != 0 ? FileOpenOptions.Add : FileOpenOptions.Backup));
			}
			if ((options & TextWriterOptions.MessageBox) != 0)
			{
				chain = chain.ConcatItem(TextWriters.MessageBox(owner));
			}
			if ((options & TextWriterOptions.ExceptionThrow) != 0)
			{
				chain = chain.ConcatItem(TextWriters.ErrorThrow);
			}
			if ((options & TextWriterOptions.ExceptionAssert) != 0)
			{
				chain = chain.ConcatItem(TextWriters.ErrorAssert);
			}
			#endregion Flags(Basic)

			// The writers passed in are ignored unless JoinedOther is set.
			if ((options & TextWriterOptions.JoinedOther) != 0 && baseWriter != null)
			{
				chain = chain.Concat(baseWriter.Where());
			}
			var result = BaseJointed(chain);
			return result;
		}
		/// <summary>
		/// The table writer comes from the first match in this order: a present and valid
		/// xsvFormat, a present matrixFormat, an xsv format derived from the flags, then a matrix
		/// format derived from them. Otherwise the result is null. An xsvFormat that is not IsValid
		/// is skipped without error. Example: the Xsv flag alone with no formats and no separator
		/// gives a Csv writer.
		/// </summary>
		private static TableWriter WriterTableCore(TextWriter core, TextWriterOptions options, int valueLength, TextAlignment? alignment, string separator, MatrixFormat? matrixFormat, XsvFormat? xsvFormat)
		{
			#region Table
			if (xsvFormat.HasValue && xsvFormat.Value.IsValid)
			{
				var xsv = Xsv(core, xsvFormat.Value);
				return xsv;
			}
			if (matrixFormat != null)
			{
				var matrix = Matrix(core, matrixFormat.Value);
				return matrix;
			}

			xsvFormat = options.ToXsvFormat(separator);
			if (xsvFormat != null)
			{
				var xsv = Xsv(core, xsvFormat.Value);
				return xsv;
			}
			matrixFormat = options.ToMatrixFormat(valueLength, alignment, separator);
			if (matrixFormat != null)
			{
				var matrix = Matrix(core, matrixFormat.Value);
				return matrix;
			}
			#endregion Table

			return null;
		}
		/// <summary>
		/// Returns true when any number format results, and the caller uses that result to decide
		/// whether to wrap its writers.
		/// </summary>
		private static bool WriterFormaterCore(ref NumberFormat intFormat, ref NumberFormat realFormat, TextWriterOptions options, int valueLength, TextAlignment? alignment)
		{
			#region Formater
			if ((options & FormatMask) != 0 || intFormat != null || realFormat != null)
			{
				// Without the Hex flag intFormat may take the realFormat passed in, and without the
				// Exp flag realFormat may take the intFormat passed in; else each has its default.
				var intFormatPassed = intFormat;
				intFormat = intFormat ?? ((options & TextWriterOptions.FormatedNumberHex) == 0 ? realFormat ?? NumberFormats.DefaultInt : NumberFormats.DefaultLong);
				realFormat = realFormat ?? ((options & TextWriterOptions.FormatedNumberExp) == 0 ? intFormatPassed ?? NumberFormats.DefaultFloat : NumberFormats.DefaultDouble);

				// Length and alignment are applied to the results of ToEditableCopy, which then
				// replace both formats. With neither given, the chosen formats are returned as
				// they are.
				if (valueLength > 0 || alignment != null)
				{
					var intFormat2 = intFormat.ToEditableCopy();
					var realFormat2 = realFormat.ToEditableCopy();

					if (valueLength > 0)
					{
						intFormat2.SetLength(valueLength);
						realFormat2.SetLength(valueLength);

						if ((options & TextWriterOptions.FormatedNumberExp) != 0)
						{
							realFormat2.SetStyle(realFormat2.Style | ExtendedNumberStyles.NearZeroEsuObmit | ExtendedNumberStyles.RadixFormatEmpty);
							// With the Exp flag, the digits are the length minus 8. Example:
							// valueLength 12 gives 12 - 8 = 4 digits, with LimitMin applied
							// against 0.
							realFormat2.EditableFormat.SetDigits(LimitMin(valueLength - /*符号含む指数18桁*/8, 0));
						}
						else
						{
							// Without Exp, about half the length after one place for the radix
							// point goes to digits. Example: valueLength 12 gives (12 - 1) / 2 =
							// 5, using integer division.
							realFormat2.EditableFormat.SetDigits(LimitMin((valueLength - /*小数点分*/1) / 2, 0));
						}
					}
					if (alignment != null)
					{
						intFormat2.SetStyle(intFormat2.Style.Alignment(alignment.Value));
						realFormat2.SetStyle(realFormat2.Style.Alignment(alignment.Value));
					}

					intFormat = intFormat2;
					realFormat = realFormat2;
				}
			}
			var result = intFormat != null || realFormat != null;
			return result;
			#endregion Formater
		}

		#region Writer
		/// <summary>
		/// オプションによって決められたストリームに文字データを書き込むための新しいライターを作成します。
		/// </summary>
		/// <param name="options">作成するライターの動作を細かく指定するオプション</param>
		/// <param name="valueLength">定数要素のフォーマット長 <n/> 省略される場合は 8(Xsv,Matrix,ConsoleTable)</param>
		/// <param name="alignment">定数要素のフォーマット長に満たない要素のパディング基準</param>
		/// <param name="separator">定数要素の間に挿入される区切り文字</param>
		/// <param name="intFormat">元データが整数の場合の書式形式</param>
		/// <param name="realFormat">元データが実数の場合の書式形式</param>
		/// <param name="matrixFormat">表形式データ出力する場合の出力内容</param>
		/// <param name="xsvFormat">xsv形式データ出力する場合の出力内容</param>
		/// <param name="outputFile">TextWriterOptions.File で指定された場合のファイル名</param>
		/// <param name="encoding">TextWriterOptions.File で指定された場合の文字エンコーディング</param>
		/// <param name="owner">メッセージを表示する場合は 親 Win32 ウィンドウ</param>
		/// <param name="baseWriter">TextWriterOptions.JoinedOther で指定された場合に、選択処理と共に使用できるライター</param>
		public static TextWriter Writer(TextWriterOptions options,
			int valueLength = -1, TextAlignment? alignment = null, string separator = null,
			NumberFormat intFormat = null, NumberFormat realFormat = null, MatrixFormat? matrixFormat = null, XsvFormat? xsvFormat = null,
			FileInfo outputFile = null, Encoding encoding = null, IWin32Window owner = null, params TextWriter[] baseWriter)
		{
			#region Writer
			// The table is built on the joined core before the core is wrapped with number
			// formatting, so TableWriterFormated wraps a table whose base is the unformatted core.
			var core = WriterJoinedCore(options, outputFile, encoding, owner, baseWriter);
			var table = WriterTableCore(core, options, valueLength, alignment, separator, matrixFormat, xsvFormat);
			// valueLength is passed by ref, so the matrix writer can change the length that
			// WriterFormaterCore then uses for number formats.
			if (table is TableWriterMatrix) { ((TableWriterMatrix)table).SetFormatLength(ref valueLength); }

			if (WriterFormaterCore(ref intFormat, ref realFormat, options, valueLength, alignment))
			{
				core = new TextWriterFormated(core, intFormat, realFormat);
				if (table != null)
				{
					table = new TableWriterFormated(table, intFormat, realFormat);
				}
			}
			// The switch is given the core as it stands after number formatting, so output that
			// bypasses the table still gets formatted numbers.
			if (table != null && (options & TextWriterOptions.ExpandTable) != 0)
			{
				table = new TableWriterSwitch(core, table);
			}
			// Returns the table writer when a layout was chosen, and otherwise the joined or
			// formatted plain writer.
			core = table ?? core;
			// This wrap is applied last, so written exceptions are handled before any table or
			// number formatting sees them.
			if ((options & TextWriterOptions.CompoundAllException) != 0)
			{
				core = new TextWriterErrorStack(options, core);
			}
			return core;
			#endregion Writer
		}
		/// <summary>
		/// オプションによって決められたストリームに文字データを書き込むための新しいライターを作成します。
		/// </summary>
		/// <param name="options">作成するライターの動作を細かく指定するオプション</param>
		/// <param name="valueLength">定数要素のフォーマット長 <n/> 省略される場合は 8(Xsv,Matrix,ConsoleTable)</param>
		/// <param name="alignment">定数要素のフォーマット長に満たない要素のパディング基準</param>
		/// <param name="separator">定数要素の間に挿入される区切り文字</param>
		/// <param name="intFormat">元データが整数の場合の書式形式</param>
		/// <param name="realFormat">元データが実数の場合の書式形式</param>
		/// <param name="matrixFormat">表形式データ出力する場合の出力内容</param>
		/// <param name="xsvFormat">xsv形式データ出力する場合の出力内容</param>
		/// <param name="baseWriter">TextWriterOptions.JoinedOther で指定された場合に、選択処理と共に使用できるライター</param>
		public static TableWriter TableWriter(TextWriterOptions options,
			int valueLength = -1, TextAlignment? alignment = null, string separator = null,
			NumberFormat intFormat = null, NumberFormat realFormat = null, MatrixFormat? matrixFormat = null, XsvFormat? xsvFormat = null,
			params TextWriter[] baseWriter)
		{
			#region Writer
			// No file, encoding or owner is passed, so the File flag always goes through file
			// selection and the message box has no owner.
			var core = WriterJoinedCore(options, null, null, null, baseWriter);
			// Unlike Writer, this method never returns null. When no table format results from the
			// arguments, it falls back to a matrix with right alignment and an empty separator,
			// 8 wide when valueLength is omitted.
			var table = WriterTableCore(core, options, valueLength, alignment, separator, matrixFormat, xsvFormat) ?? new TableWriterMatrix(core, new MatrixFormat(valueLength > 0 ? valueLength : 8, null, alignment ?? TextAlignment.Right, separator ?? "", "\r\n"));
			if (table is TableWriterMatrix) { ((TableWriterMatrix)table).SetFormatLength(ref valueLength); }

			if (WriterFormaterCore(ref intFormat, ref realFormat, options, valueLength, alignment))
			{
				core = new TextWriterFormated(core, intFormat, realFormat);
				// The table is never null here, so it is always wrapped when formats exist.
				table = new TableWriterFormated(table, intFormat, realFormat);
			}
			// Unlike Writer, no exception layer is added, even when CompoundAllException is set.
			if ((options & TextWriterOptions.ExpandTable) != 0)
			{
				table = new TableWriterSwitch(core, table);
			}
			return table;
			#endregion Writer
		}

		/// <summary>
		/// 表形式変換形式オプションで決められたストリームに文字データを書き込むための新しいライターを作成します。
		/// </summary>
		/// <param name="baseWriter">実際の文字データの書き込みを行う TextWriter</param>
		/// <param name="format">表形式の変換方法を指定するオプション</param>
		/// <param name="expand">表形式で文字列化できない場合でもそのまま出力ストリームに書き込む処理を追加する場合は true を指定します</param>
		public static TableWriter Matrix(this TextWriter baseWriter, MatrixFormat format, bool expand = false)
		{
			// The table writer is created first, and with expand it is wrapped together with the
			// same base writer, which also receives the plain output.
			TableWriter result = new TableWriterMatrix(baseWriter, format);
			if (expand) { result = new TableWriterSwitch(baseWriter, result); }
			return result;
		}
		/// <summary>
		/// xsv変換形式オプションで決められたストリームに文字データを書き込むための新しいライターを作成します。
		/// </summary>
		/// <param name="baseWriter">実際の文字データの書き込みを行う TextWriter</param>
		/// <param name="format">表形式の変換方法を指定するオプション</param>
		/// <param name="expand">表形式で文字列化できない場合でもそのまま出力ストリームに書き込む処理を追加する場合は true を指定します</param>
		public static TableWriter Xsv(this TextWriter baseWriter, XsvFormat format, bool expand = false)
		{
			TableWriter result = new TableWriterXsv(baseWriter, format);
			if (expand) { result = new TableWriterSwitch(baseWriter, result); }
			return result;
		}
		#endregion Writer

		#region Shortcut
		/// <summary>
		/// TextWriter に丸投げしてるだけですので存在価値ないです。ありません。没です。
		/// </summary>
		public static TextWriter ErrorInformer(TextWriterOptions options = TextWriterOptions.CompoundConsoleErrorInformer, params TextWriter[] baseWriter)
		{
			// CompoundLoger is always added to the given options, and all length, format, file and
			// owner arguments keep Writer's defaults.
			var result = Writer(options | TextWriterOptions.CompoundLoger, -1, null, null, null, null, null, null, null, null, null, baseWriter);
			return result;
		}
		#endregion Shortcut
	}

	/// <summary>
	/// Xsv形式へ変換して出力ストリームに書き込む TableWriter の 実装を定義します。
	/// この実装では例外として List , 配列 , INamed などのプレーン形式に変換できないデータに対してプロパティや引数を遡りながら再帰的な変換処理を実行します
	/// </summary>
	[Serializable]
	sealed class TableWriterXsv : TableWriter
	{
		/// <summary>
		/// The format is fixed for the writer's lifetime and is returned unchanged by GetFormat.
		/// </summary>
		readonly XsvFormat _format;
		/// <summary>
		/// True at the start of each row, so the separator is written only between values and never
		/// before the first one.
		/// </summary>
		bool _first_value = true;

		#region Constractor
		public TableWriterXsv(TextWriter baseWriter, XsvFormat format)
			: base(baseWriter)
		{
			// The constructor rejects a base writer that is itself a TableWriter.
			Checker.ArgumentTrue(!(baseWriter is TableWriter), 1, null);

			_format = format;
		}
		#endregion Constractor

		protected internal override sealed object GetFormat() { return _format; }
		public override sealed void Write(string text)
		{
			// Example: with separator ',' and a catchable format, writing "x,y" after another
			// value emits ',' and then the catcher, x,y and the catcher again.
			if (!_first_value && _format.Separator != null) { Core.Write(_format.Separator); }

			if (_format.IsCatchable)
			{
				var catche = false;

				if (_format.SupportsMultiLine)
				{
					catche |= text.Contains("\n");
					catche |= text.Contains("\r");
				}
				else { text = text.Replace('\n', ' ').Replace('\r', ' '); }
				// A value is quoted when it contains the separator or already starts with the
				// catcher. When multi-line is supported, a CR or LF also causes quoting; otherwise
				// line breaks become spaces, so the value stays on one line.
				catche |= text.IndexOf(_format.Separator) >= 0;
				catche |= text.StartsWith(_format.Catcher);

				// A catcher inside a quoted value is doubled, so the value reads back unchanged.
				if (catche) { text = _format.Catcher + text.Replace(_format.Catcher, _format.Catcher + _format.Catcher) + _format.Catcher; }
			}
			else
			{
				// Without catchers, line breaks become spaces and separators are removed, so a
				// value cannot split a row or a field.
				text = text.Replace('\n', ' ');
				text = text.Replace('\r', ' ');
				text = text.Replace(_format.Separator, "");
			}
			Core.Write(text);
			_first_value = false;
		}
		public override sealed void WriteLine()
		{
			// Resetting the flag means the next value in the new row starts without a separator.
			_first_value = true;
			Core.WriteLine();
		}
	}
}

namespace PelsaVan.IO
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Numerics;
	using System.Text;
	using PelsaVan.ComponentModel;
	using PelsaVan.Text;

	#region Informer
	/// <summary>
	/// 全ての書き込みを例外としてスローして文字列化されない形式で出力処理を依頼する
	/// TextWriter の実装を定義します。
	/// </summary>
	[Serializable]
	abstract class TextWriterErrorCore : TextWriter<TextWriter>
	{
		#region Cunstractor
		/// <summary>
		/// この TextWriterErrorCore クラスの新しいインスタンスを初期化します。
		/// </summary>
		protected TextWriterErrorCore() { }
		#endregion Cunstractor

		/// <summary>
		/// Receives each Exception that reaches Write(object), and each subclass decides whether to
		/// throw, ignore or print it.
		/// </summary>
		protected abstract void Inform(Exception e);
		/// <summary>
		/// Exceptions go to Inform and any other value goes to Core. The default Core is
		/// TextWriter.Null, so other values are dropped unless a subclass overrides Core.
		/// </summary>
		public override void Write(object value) => value.Cash().TypeSwitch().Case<Exception>(e => Inform(e)).Default(() => Core.Write(value));

		protected override TextWriter Core => TextWriter.Null;
	}
	/// <summary>
	/// 全ての書き込みを例外としてスローして文字列化されない形式で出力処理を依頼する
	/// TextWriter の実装を定義します。
	/// </summary>
	[Serializable]
	class TextWriterErrorThrow : TextWriterErrorCore
	{
		static TextWriter _item;
		/// <summary>
		/// The instance is created on first access and reused afterwards, and the private
		/// constructor keeps it as the only instance.
		/// </summary>
		new public static TextWriter Item { get { if (_item == null) _item = new TextWriterErrorThrow(); return _item; } }
		TextWriterErrorThrow() { }
		/// <summary>
		/// Rethrows the written exception at the caller of Write.
		/// </summary>
		protected override void Inform(Exception e) => throw e;
	}
	/// <summary>
	/// 全ての書き込みを例外としてスローして文字列化されない形式で出力処理を依頼する
	/// TextWriter の実装を定義します。
	/// </summary>
	[Serializable]
	class TextWriterErrorAssert : TextWriterErrorCore
	{
		static TextWriter _item;
		new public static TextWriter Item { get { if (_item == null) _item = new TextWriterErrorAssert(); return _item; } }
		TextWriterErrorAssert() { }
		/// <summary>
		/// Ignores the exception, so writing an exception to this writer has no effect.
		/// </summary>
		protected override void Inform(Exception e) { }
	}
	/// <summary>
	/// TextWriter.WriteLine(object) から二通りに処理が分岐します。
	/// メッセージを書くストリームに対しては子へ処理を移譲し、
	/// 例外の場合はフォーマットを加えて子の WriteLine(string) へ移譲します。
	/// </summary>
	[Serializable]
	class TextWriterErrorStack : TextWriterErrorCore, IComposite<TextWriter>
	{
		public TextWriterOptions _options;
		public TextWriter _base;

		#region IComposite
		TextWriter IComposite<TextWriter>.Base => _base;
		/// <summary>
		/// Non-exception values written to this writer pass through to the wrapped writer.
		/// </summary>
		protected sealed override TextWriter Core => _base;
		#endregion IComposite

		#region Constractor
		internal TextWriterErrorStack(TextWriterOptions options, TextWriter baseWriter) : base() { _options = options; _base = baseWriter; }
		#endregion Constractor

		/// <summary>
		/// Example: with ExceptionInner, an A wrapping B wrapping C prints lines for A, B and C.
		/// With ExceptionStackTrace it then writes a blank line, C's stack trace, another blank
		/// line and C's line again, because e now holds the innermost exception.
		/// </summary>
		protected override void Inform(Exception e)
		{
			if ((_options & TextWriterOptions.ExceptionInner) != 0)
			{
				while (e.InnerException != null)
				{
					InformMessage(e);
					e = e.InnerException;
				}
			}
			InformMessage(e);
			if ((_options & TextWriterOptions.ExceptionStackTrace) != 0)
			{
				Core.WriteLine();
				Core.WriteLine(e.StackTrace);
				Core.WriteLine();
				InformMessage(e);
			}
		}
		/// <summary>
		/// The separator " : " appears only when both the type and the message are printed. The
		/// line is always ended, so a blank line is written when neither flag is set.
		/// </summary>
		void InformMessage(Exception e)
		{
			if ((_options & TextWriterOptions.ExceptionType) != 0)
			{
				Core.Write(e.GetType().ToTypeString());
				if ((_options & TextWriterOptions.ExceptionMessage) != 0)
				{
					Core.Write(" : ");
				}
			}
			if ((_options & TextWriterOptions.ExceptionMessage) != 0)
			{
				Core.Write(e.Message);
			}
			Core.WriteLine();
		}
	}
	#endregion Informer
}

namespace PelsaVan.IO
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using System.Numerics;
	using System.Reflection;
	using PelsaVan.ComponentModel;
	using PelsaVan.Data;
	using PelsaVan.Numerics;
	using PelsaVan.Reflection;

	/// <summary>
	/// Counts the samples that OperationInfo.ParseOrDefault turns into a non-null value of one
	/// type, and keeps a failing sample as an example.
	/// </summary>
	class ColumnParsableChecker : PelsaVanCore.NonElement
	{
		readonly Func<string, bool> _checker;
		readonly Type _type;
		string _exception;
		int _valid = 0;
		public ColumnParsableChecker(Type type)
		{
			_type = type;
			_checker = value => OperationInfo.ParseOrDefault(value, type) != null;
		}
		/// <summary>
		/// The first failure is kept, and a later failure replaces it only when it is a longer
		/// non-null value, so the longest failure wins.
		/// </summary>
		public void Check(string value) { if (_checker(value)) { _valid++; } else if (_exception == null || value != null && (_exception.Length < value.Length)) { _exception = value; } }
		public Type Type => _type;
		public int ValidCount => _valid;
		public string Exception => _exception;
		public override string ToString() => _type.ToTypeString(TypeStringFormats.Default) + "Checker";
	}
	class ColumnsParsableChecker : PelsaVanCore.NonElement
	{
		readonly ColumnParsableChecker[] _check_list;
		readonly int _counter_key_max;
		int _total = 0;
		IDictionary<string, int> _value_counter = new Dictionary<string, int>();
		/// <summary>
		/// The caller's types come first, followed by eight built-in types with duplicates removed,
		/// and enumMax caps the number of distinct values tracked for enum inference.
		/// </summary>
		public ColumnsParsableChecker(IEnumerable<Type> other, int enumMax)
		{
			_counter_key_max = enumMax;

			var source = new Type[]
			{
				typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal), typeof(TimeSpan), typeof(DateTime), typeof(bool),
			};
			var raw = (other ?? other.ToEmpty()).Where().ConcatItem(source).Distinct();
			_check_list = raw.Select(t => new ColumnParsableChecker(t)).ToArray();
		}

		public void Check(string value)
		{
			Checker.ArgumentNotNull(value, 1, null);

			_total++;
			// Counting distinct values stops for good once there are more than _counter_key_max of
			// them. Example: with enumMax 3, the fourth distinct value sets the dictionary to
			// null, which turns off enum inference.
			if (_value_counter != null)
			{
				if (_value_counter.ContainsKey(value))
				{
					_value_counter[value] = _value_counter[value] + 1;
				}
				else
				{
					_value_counter[value] = 1;
					if (_value_counter.Keys.Count > _counter_key_max) { _value_counter = null; }
				}
			}

			_check_list.Eval(t => t.Check(value));
		}

		public IDataHead ChangeType(IDataHead from, double validRatio, Type owner)
		{
			// Only checkers whose ValidCount reaches _total * validRatio qualify. The column's
			// current type gets a bonus of _total, so it wins whenever it qualifies. Example: with
			// 10 samples, ratio 0.9 and int and double both 10 valid, a double column scores 20
			// and stays double.
			var parsable = _check_list.Where(check => check.ValidCount >= _total * validRatio).MaxBy(check => check.ValidCount + (check.Type == from.ValueType ? _total : 0)).FirstOrDefault();
			if (parsable != null)
			{
				var result = from.Name.ToDataHead(parsable.Type, DataHead.Keys.ExceptionText.Cash().WithValue(parsable.Exception));
				return result;
			}

			if (_value_counter != null)
			{
				// Word-like values start with a letter and contain only letters and digits.
				var nameAray = _value_counter.Where(pair => pair.Key.Any() && char.IsLetter(pair.Key[0]) && pair.Key.All(char.IsLetterOrDigit)).ToArray();
				if (nameAray.Length > _counter_key_max) { return from; }

				var totalValue = nameAray.Sum(pair => pair.Value);
				// The word-like values must make up at least validRatio of all samples, or the
				// head is returned unchanged.
				if (totalValue / (double)_total < validRatio) { return from; }

				var nameEnumer = nameAray.SelectKey();
				// Defines an int enum named after the column name plus "Option", with members
				// numbered in the order of nameAray.
				var type = ModuleInfo.DefineEnum<int>
				(
					typeof(OperationInfo).Namespace,
					DataSetExtensions.ToCodeWord(from.Name) + "Option",
					owner,
					nameEnumer.Indexed().Select(pair => pair.ToKeyValue()),
					false,
					TypeAttributes.Public
				);

				// The shortest value that is not an enum member is recorded as the head's
				// exception text.
				var counterRest = _value_counter.Keys.Except(nameEnumer).OrderBy(key => key.Length).FirstOrDefault();
				var exception = counterRest.Cash().WithKey(DataHead.Keys.ExceptionText);
				var result = from.Name.ToDataHead(type, exception);
				return result;
			}
			return from;
		}
		public override string ToString() => _check_list.Length + "Checkers";
	}
}
#pragma warning restore 1591
