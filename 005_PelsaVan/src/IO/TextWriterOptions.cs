using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows.Forms;

namespace PelsaVan.IO
{
	/// <summary>
	/// テストstreamにテキスト形式で書き込むためのオプションです。</summary>
	[Flags]
	public enum TextWriterOptions
	{
		
		/// <summary>
		/// Zero is the absence of every flag, so a HasFlag(Null) test is true for any value and
		/// cannot detect this option.
		/// </summary>
		Null = 0,

		//書込機能の基本
		#region Simple
		/// コンソールに出力を行います。
		Console = 0b000000000000000000000000000001,
		/// コンソールのタイトルに出力を行います。
		ConsoleTitle = 0b000000000000000000000000000010,
		/// コンソールの代わりの出力先（第5引数に渡す<see cref="Action<IEnumerable<string[]>>"/)に出力を行います。
		ConsoleImitation = 0b000000000000000000000000000100,
		/// 出力ファイル（第5引数に渡す<see cref="Action<IEnumerable<string[]>>"/)に出力を行います。
		File = 0b000000000000000000000000001000,
		/// <see cref="MessageBox"/>に出力を行います。
		MessageBox = 0b000000000000000000000000010000,
		/// 出力<see cref="Exception"/>（第5引数に渡す<see cref="Action<IEnumerable<string[]>, Exception>"/)に出力を行います。
		ExceptionThrow = 0b000000000000000000000000100000,
		/// 出力<see cref="AssertionException"/>（第5引数に渡す<see cref="Action<IEnumerable<string[]>, AssertionException>"/)に出力を行います。
		ExceptionAssert = 0b000000000000000000000001000000,
		#endregion
		//書込機能
		#region Advanced
		/// 第5引数に他の機能を追加します。
		JoinedOther = 0b000000000000000000000010000000,
		#endregion

		//書式の種類 //同時に指定可能
		#region FormatKind
		/// 区切り文字を有効にします。
		Xsv = 0b000000000000000000000100000000,
		/// Xsvの区切り文字に空白を使用します。
		XsvSeparatorSpace = 0b000000000000000000001000000000,
		#endregion

		//予備
		#region Reserve0
		/// <summary>
		/// <see cref="DataFormatCatcher"/>で整形された文字列であることを示します。
		/// </summary>
		ValueCatcher = 0b000000000000000000010000000000,
		#endregion

		#region FormatValue
		/// 複数行値の整形を有効にします。
		ValueMultiLine = 0b000000000000000000100000000000,
		/// Csv形式フォーマットです。
		Csv = Xsv,
		/// Tsv形式フォーマットです。
		Tsv = Xsv | XsvSeparatorSpace,
		/// 空白で区切られた形式フォーマットです。
		Ssv = XsvSeparatorSpace,
		#endregion

		#region FormatValueMatrix
		/// <see cref="IEnumerable<IEnumerable<string[]>>"/>の<see cref="TableSetter"/>に変換を試みます。
		Matrix = 0b000000000000000000010000000000,
		#endregion

		#region FomatedNumber
		/// 表示値をフォーマットして出力します。
		FormatedNumber = 0b000000000000000001000000000000,
		/// 表示する値を16進数に変換します。
		FormatedNumberHex = 0b000000000000000010000000000000,
		/// 表示する値を指数表記にします。
		FormatedNumberExp = 0b000000000000000100000000000000,
		/// 最小値をnull扱いとします。最小値以下の場合は0値として出力します。
		FormatedNumberMinValueIsNull = 0b000000000000001000000000000000,
		#endregion

		#region FomatedTable
		/// 文字数に応じて整形を行います。
		ExpandTable = 0b000000000001000000000000000000 | 0,
		#endregion

		#region Reserve1
		/// 例外から、<see cref="Console"/>の型を出力します。
		ExceptionType = 0b000000000100000000000000000000,
		/// 例外から、<see cref="Console"/>のメッセージを出力します。
		ExceptionMessage = 0b000000001000000000000000000000,
		/// 例外から、<see cref="Console"/>の<see cref="System.Diagnostics.StackTrace"/>を出力します。
		ExceptionStackTrace = 0b000000010000000000000000000000,
		/// 例外から、<see cref="Console"/>の<see cref="Exception.InnerException"/>を出力します。
		ExceptionInner = 0b000000100000000000000000000000,
		#endregion

		#region Reserve2
		/// 出力ファイルに追記します。
		Append = 0b000000000000010000000000000000,
		/// 第5引数のメモリ上のストリームにも出力を行います。
		MemoryStream = JoinedOther,
		#endregion

		#region Compounds
		/// <summary>
		/// Combines console output with number formatting, min-value-as-null handling and
		/// width-based table expansion. The other CompoundConsoleExpand values build on it.
		/// </summary>
		CompoundConsoleFormated = Console | JoinedOther | FormatedNumber | FormatedNumberMinValueIsNull | ExpandTable,
		/// <summary>
		/// Matrix shares its bit with ValueCatcher, so this value also carries ValueCatcher, and a
		/// flag test for either one matches both.
		/// </summary>
		CompoundConsoleExpandMatrix = CompoundConsoleFormated | Matrix,
		/// <summary>
		/// Csv is only the Xsv bit, so this writes comma-style separated output without the
		/// space-separator bit.
		/// </summary>
		CompoundConsoleExpandCsv = CompoundConsoleFormated | Csv,
		/// <summary>
		/// Ssv is only XsvSeparatorSpace, without Xsv. Tsv is the one that sets both bits.
		/// </summary>
		CompoundConsoleExpandSsv = CompoundConsoleFormated | Ssv,
		/// <summary>
		/// Adds exponent notation on top of the space-separated formatted console output.
		/// </summary>
		CompoundConsoleExpandSsvExp = CompoundConsoleExpandSsv | FormatedNumberExp,

		/// <summary>
		/// Console output of exception type, message, stack trace and inner exception together.
		/// </summary>
		CompoundConsoleErrorInformer = Console | ExceptionType | ExceptionMessage | ExceptionStackTrace | ExceptionInner,

		/// <summary>
		/// The same four exception parts as CompoundConsoleErrorInformer, but with no output target
		/// bit set.
		/// </summary>
		CompoundAllException = ExceptionType | ExceptionMessage | ExceptionStackTrace | ExceptionInner,
		/// <summary>
		/// Joins the other writers and formats every part of an exception, as a log does.
		/// </summary>
		CompoundLoger = JoinedOther | CompoundAllException,
		/// <summary>
		/// The table writer made for a writer when no options are given: space-separated values
		/// written to that writer.
		/// </summary>
		DefaultTableWriter = JoinedOther | Ssv,
		/// <summary>
		/// Formatted console output that also writes to the other writers.
		/// </summary>
		Default = CompoundConsoleFormated,
		/// <summary>
		/// Values are laid out in the given length.
		/// </summary>
		VisibleInSpecLength = CompoundConsoleFormated,
		#endregion
	}
   
}
