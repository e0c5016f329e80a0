/*
 * Describes the fixed-width table text that SeparatedValues reads. It holds one cell width shared
 * by every column; zero or less means cells end at the separator instead. It also holds a count of
 * physical lines per logical row, an alignment, a separator and the line break used inside
 * multi-line cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Text;

namespace PelsaVan.IO
{
	/// <summary>
	/// 値を一定の幅に揃えて並べる表形式テキストの書式です。
	/// </summary>
	[Serializable]
	public struct MatrixFormat
	{
		readonly int _value_length;
		readonly int[] _line_counts;
		readonly TextAlignment _alignment;
		readonly string _separator;
		readonly string _new_line;

		/// <param name="valueLength">値の文字幅 <n/> 0 以下なら幅を揃えません</param>
		/// <param name="lineCounts">各行の物理行数 <n/> null なら一行 <n/> 足りない行は最後の値を使います</param>
		/// <param name="alignment">値の配置</param>
		/// <param name="separator">値の間に挿入される文字列</param>
		/// <param name="newLine">値の中の改行文字</param>
		public MatrixFormat(int valueLength, IEnumerable<int> lineCounts, TextAlignment alignment, string separator, string newLine)
		{
			_value_length = valueLength;
			_line_counts = lineCounts?.ToArray();
			_alignment = alignment;
			_separator = separator;
			_new_line = newLine;
		}

		public TextAlignment Alignment => _alignment;
		public string Separator => _separator ?? "";
		public string NewLine => _new_line ?? Environment.NewLine;

		public int GetMaxLength() => _value_length;
		public int StringLength(int column) => _value_length;
		/// <summary>
		/// A null or empty list gives one physical line, and rows past its end reuse the last
		/// count, so counts {2, 1} give 2, 1, 1, 1 and so on.
		/// </summary>
		public int LineLength(int row) => _line_counts == null || _line_counts.Length == 0 ? 1 : _line_counts[Math.Min(row, _line_counts.Length - 1)];

		public override string ToString() => "Matrix(" + _value_length + ")";
	}
}
