/*
 * Turns an original text into a changed text, plus the changed ranges as pairs of old and new
 * ranges. ChangeOrigin infers one range by diffing two texts. The ReplaceOrigin overloads know
 * their ranges because they build the new text themselves. The search form expands the edit per
 * match, in text order, through one shared TagSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelsaVan.Text
{
	///<summary>概要: 変更の起点となる文字列。変更した結果を<see cref="StringChangedRanges"/>として作成します。</summary>
	public class StringSource
	{
		private readonly string _text;

		internal StringSource(string text)
		{
			_text = text;
		}

		///<summary>概要: 文字列(<see cref="StringChangedRanges"/>では変更後の文字列)。</summary>
		public string Text { get { return _text; } }

		public static StringSource FromOrigin(string origin)
		{
			return new StringSource(origin);
		}

		///<summary>概要: この文字列を<paramref name="text"/>に変更したときの変更範囲を求めます。変更範囲は前後の一致部分を除いた1つの範囲で、位置が定まらない場合は<paramref name="anchor"/>(変更後の選択開始位置)に寄せます。</summary>
		public StringChangedRanges ChangeOrigin(string text, int anchor)
		{
			var o = _text;
			var result = new StringChangedRanges(o, text);
			if (o == text) { return result; }
			var min = Math.Min(o.Length, text.Length);
			int cp = 0, cs = 0;
			while (cp < min && o[cp] == text[cp]) { cp++; }
			while (cs < min && o[o.Length - 1 - cs] == text[text.Length - 1 - cs]) { cs++; }
			// 変更後の範囲が anchor で終わるよう後方の一致部分を先に取る. 例: "aa" -> "aaa" は anchor=1 なら先頭への挿入.
			var s = Math.Min(cs, anchor >= 0 ? Math.Max(0, text.Length - anchor) : 0);
			// Capping by min keeps prefix plus suffix within the shorter text, so no range length
			// goes negative.
			var p = Math.Min(cp, min - s);
			s = Math.Min(cs, min - p);
			result.Add(new IndexRange(p, o.Length - s - p), new IndexRange(p, text.Length - s - p));
			return result;
		}

		///<summary>概要: 範囲<paramref name="range"/>を<paramref name="replacement"/>に置き換えます。</summary>
		public StringChangedRanges ReplaceOrigin(IndexRange range, string replacement)
		{
			var o = _text;
			var result = new StringChangedRanges(o, o.Substring(0, range.Start) + replacement + o.Substring(range.Next));
			result.Add(range, new IndexRange(range.Start, replacement.Length));
			return result;
		}

		///<summary>概要: 範囲<paramref name="range"/>(既定値は文字列全体)の中で<paramref name="search"/>に一致する部分を<paramref name="edit"/>で置き換えます。一致が無い場合、変更範囲は0個です。</summary>
		public StringChangedRanges ReplaceOrigin(StringSearchArgs search, StringEditArgs edit, IndexRange range)
		{
			var o = _text;
			if (range == default(IndexRange) || !range.IsValid) { range = IndexRange.FromLength(o.Length); }
			var inputs = search.Inputs(o, range, edit.Option.FromLineToLine());
			// Once means the first match of each input in search direction, which for backward
			// search is the last one in the text.
			if (edit.Option.ReplaceOnce()) { inputs = inputs.Select(input => input.Take(1)); }
			// Sorting by position lets the builder copy gaps forward, and the list makes each tag
			// expand once, in text order.
			var matches = inputs.SelectMany(input => input).OrderBy(match => match.Index).ToList();

			var source = new StringEditArgs.TagSource(o, range);
			// One CRLF anywhere makes every line break added by KeepLines a CRLF.
			var newLine = o.Contains("\r\n") ? "\r\n" : "\n";
			var builder = new StringBuilder(o.Length);
			var ranges = new List<IndexRange>();
			var last = 0;
			foreach (var match in matches)
			{
				source.Match = match;
				var replacement = edit.Expand(source, match);
				if (edit.Option.KeepNumberOfLine()) { replacement = KeepLines(match.Value, replacement, newLine); }
				// Count rises after expansion, so the first replacement sees 0.
				source.Count++;
				builder.Append(o, last, match.Index - last);
				// The new range starts at the builder's length, its position in the result; "x-x"
				// with "\@@" gives "1-2" and new ranges (0,1), (2,1).
				ranges.Add(new IndexRange(builder.Length, replacement.Length));
				builder.Append(replacement);
				last = match.Index + match.Length;
			}
			builder.Append(o, last, o.Length - last);
			var result = new StringChangedRanges(o, builder.ToString());
			for (int i = 0; i < matches.Count; i++) { result.Add(new IndexRange(matches[i].Index, matches[i].Length), ranges[i]); }
			return result;
		}

		///<summary>置換後の文字列の改行の数を置換前の<paramref name="origin"/>に合わせます。多い改行は末尾側から詰め、少ない分は末尾に足します。</summary>
		private static string KeepLines(string origin, string replacement, string newLine)
		{
			// Only '\n' is counted; origin "a\nb" and replacement "x\ny\nz" give excess 1, and
			// removing the last break yields "x\nyz".
			var excess = replacement.Count(c => c == '\n') - origin.Count(c => c == '\n');
			if (excess == 0) { return replacement; }
			var builder = new StringBuilder(replacement);
			for (; excess < 0; excess++) { builder.Append(newLine); }
			for (int i = builder.Length - 1; excess > 0; i--)
			{
				if (builder[i] != '\n') { continue; }
				// A '\r' right before the removed '\n' goes with it.
				var start = (i > 0 && builder[i - 1] == '\r') ? i - 1 : i;
				builder.Remove(start, i - start + 1);
				i = start;
				excess--;
			}
			return builder.ToString();
		}

		///<summary><paramref name="range"/>内の各行の範囲(改行文字を除く)を列挙します。</summary>
		internal static IEnumerable<IndexRange> Lines(string text, IndexRange range)
		{
			var start = range.Start;
			for (int i = range.Start; i < range.Next; i++)
			{
				if (text[i] != '\n') { continue; }
				var end = (i > start && text[i - 1] == '\r') ? i - 1 : i;
				yield return new IndexRange(start, end - start);
				start = i + 1;
			}
			// The part after the last '\n' is always yielded, so "a\n" gives (0,1) and an empty
			// (2,0).
			yield return new IndexRange(start, range.Next - start);
		}
	}
}
