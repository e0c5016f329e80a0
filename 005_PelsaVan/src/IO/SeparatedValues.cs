/*
 * Splits text lines into rows of string values in two ways. The XsvFormat reader is a
 * character-level state machine over a separator and a quote string, and it can keep a quoted
 * value open across lines. The MatrixFormat reader groups a set number of physical lines into each
 * row and cuts every physical line into cells with SplitFixed. It then joins the pieces of each
 * column with the format's line break. Both are lazy iterators that yield one array per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelsaVan.IO
{
	/// <summary>
	/// テキストの行を値の配列に分割する <see cref="XsvFormat"/> と <see cref="MatrixFormat"/> の読込処理です。
	/// </summary>
	public static class SeparatedValues
	{
		/// <summary>
		/// 区切り文字で値に分割します。囲み文字で囲まれた値は区切り文字を含むことができ、囲み文字の二重は一文字になります。
		/// 複数行に対応する書式では、閉じられていない値は次の行へ続きます。
		/// </summary>
		public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, XsvFormat format)
		{
			var separator = format.Separator;
			var catcher = format.IsCatchable ? format.Catcher : null;
			var values = new List<string>();
			var value = new StringBuilder();
			var started = false;
			// catched means the current value is inside quotes. started means the value already
			// has content or an opening quote, so a quote only opens a value at its very start.
			var catched = false;

			foreach (var line in lines)
			{
				if (catched) { value.Append(format.NewLine); }
				for (var i = 0; i < line.Length;)
				{
					if (catched)
					{
						if (string.CompareOrdinal(line, i, catcher, 0, catcher.Length) == 0)
						{
							i += catcher.Length;
							// A doubled quote is a literal quote and a single one closes the
							// value. Example: a,"b,""c""",d gives a, then b,"c", then d.
							if (string.CompareOrdinal(line, i, catcher, 0, catcher.Length) == 0) { value.Append(catcher); i += catcher.Length; }
							else { catched = false; }
						}
						else { value.Append(line[i++]); }
					}
					else if (string.CompareOrdinal(line, i, separator, 0, separator.Length) == 0)
					{
						values.Add(value.ToString());
						value.Clear();
						started = false;
						i += separator.Length;
					}
					else if (catcher != null && !started && string.CompareOrdinal(line, i, catcher, 0, catcher.Length) == 0)
					{
						catched = started = true;
						i += catcher.Length;
					}
					else
					{
						value.Append(line[i++]);
						started = true;
					}
				}
				// In a multi-line format an unclosed quote carries over: no row is emitted yet,
				// and the next line starts by appending the format's line break.
				if (catched && format.SupportsMultiLine) { continue; }

				catched = started = false;
				values.Add(value.ToString());
				value.Clear();
				yield return values.ToArray();
				values.Clear();
			}
			if (catched)
			{
				values.Add(value.ToString());
				yield return values.ToArray();
			}
		}

		/// <summary>
		/// 固定幅の値に分割します。各行は <see cref="MatrixFormat.LineLength(int)"/> 個の物理行からなり、
		/// 値の物理行は空白を除いて <see cref="MatrixFormat.NewLine"/> で繋げられます。
		/// </summary>
		public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, MatrixFormat format)
		{
			using (var e = lines.GetEnumerator())
			{
				for (var row = 0; ; row++)
				{
					var cells = new List<List<string>>();
					var count = 0;
					for (; count < format.LineLength(row) && e.MoveNext(); count++)
					{
						var j = 0;
						foreach (var part in SplitFixed(e.Current, format))
						{
							if (cells.Count <= j) { cells.Add(new List<string>()); }
							if (part.Length > 0) { cells[j].Add(part); }
							j++;
						}
					}
					// An empty physical line still counts toward the row; only running out of
					// input ends the rows.
					if (count == 0) { yield break; }
					yield return cells.Select(cell => string.Join(format.NewLine, cell)).ToArray();
				}
			}
		}
		static IEnumerable<string> SplitFixed(string line, MatrixFormat format)
		{
			var separator = format.Separator;
			for (int column = 0, start = 0; start < line.Length; column++)
			{
				var width = format.StringLength(column);
				// 幅を揃えない書式では区切り文字 (無ければ行末) までを値とします。
				var next = width > 0 || separator.Length == 0 ? -1 : line.IndexOf(separator, start, StringComparison.Ordinal);
				var end = width > 0 ? Math.Min(start + width, line.Length) : next >= 0 ? next : line.Length;
				yield return line.Substring(start, end - start).Trim();
				start = end + separator.Length;
			}
		}
	}
}
