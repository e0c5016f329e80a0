/*
 * Holds a replacement pattern and its tag options, and expands the pattern once per regex match.
 * StringSource.ReplaceOrigin makes one TagSource per replacement, sets its Match, calls Expand,
 * then raises Count, so tag functions see the current match, its serial number and its line. The
 * two delegate fields are not serialized. A deserialized instance therefore drops \#n tags and
 * falls back to default \@ numbering until the functions are set again. TagSource counts lines
 * forward from the last position it reached, so queries in text order cost one pass over the text.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace PelsaVan.Text
{
	///<summary>概要: 置換文字列とその解釈の方法。</summary>
	[Serializable]
	public class StringEditArgs
	{
		private readonly string _pattern;
		private readonly StringEditOptions _option;
		[NonSerialized]
		private TagGetter _text_tag;
		[NonSerialized]
		private TagGetter _number_tag;

		private StringEditArgs(string pattern, StringEditOptions option, TagGetter textTag)
		{
			_pattern = pattern;
			_option = option;
			_text_tag = textTag;
		}

		///<summary>概要: 置換文字列(タグを含むことがあります)。</summary>
		public string Pattern { get { return _pattern; } }
		///<summary>概要: 置換文字列の解釈の方法。</summary>
		public StringEditOptions Option { get { return _option; } }
		///<summary>概要: 置換文字列が設定されているか否か。空文字列は削除を表し有効です。</summary>
		public bool IsValid { get { return _pattern != null; } }
		///<summary>概要: \#n タグを展開する関数。</summary>
		public TagGetter TextTagFunction { get { return _text_tag; } set { _text_tag = value; } }
		///<summary>概要: \@@ \@n タグを展開する関数。未設定の場合は n に置換の通し番号(0から)を加えた値となります(\@@ の n は1)。</summary>
		public TagGetter NumberTagFunction { get { return _number_tag; } set { _number_tag = value; } }

		public static StringEditArgs FromPattern(string pattern, StringEditOptions option, TagGetter textTag = null)
		{
			return new StringEditArgs(pattern, option, textTag);
		}

		///<summary>概要: タグの番号と一致部分の行番号(0から)から文字列を得る\#n タグの関数を作成します。</summary>
		public static TagGetter TextTag(Func<int, int, string> byIndexAndLine)
		{
			// The line is that of the match start in the whole text, not within the replaced
			// range.
			return (source, match, index) => byIndexAndLine(index, source.Line);
		}

		///<summary>概要: 数式(通し値 i, 行番号 line, タグの番号 num)から番号を得る\@ タグの関数を作成します。通し値は<paramref name="start"/>の値から始まり、タグを展開するたびに<paramref name="step"/>ずつ進みます。</summary>
		public static TagGetter NumberTagSeries(IIOValue<int> start, Func<int, int, int, object> formula, int step)
		{
			// start is shared and advanced on every expansion, so the series continues across
			// replacements and across calls; with start 10, step 5 and formula (i, line, num) =>
			// i, three tags yield "10", "15", "20".
			return (source, match, index) =>
			{
				var value = formula(start.Value, source.Line, index);
				start.Value += step;
				return Convert.ToString(value, CultureInfo.CurrentCulture);
			};
		}

		///<summary>概要: 一致部分<paramref name="match"/>に対する置換後の文字列を取得します。</summary>
		internal string Expand(TagSource source, Match match)
		{
			// With no tag flag the pattern is returned as it is, so even "\\" stays two
			// characters. Otherwise an unknown escape, or a backslash at the very end, is copied
			// literally, and the next character is copied on the next pass.
			if (!_option.UseAnyTag()) { return _pattern; }
			var p = _pattern;
			var b = new StringBuilder(p.Length);
			for (int k = 0; k < p.Length; k++)
			{
				var c = p[k];
				if (c != '\\' || k + 1 >= p.Length) { b.Append(c); continue; }
				var d = p[k + 1];
				if (d == '\\') { b.Append('\\'); k++; continue; }
				if (_option.UseTagRegex() && (d == 't' || d == 'r' || d == 'n'))
				{
					b.Append(d == 't' ? '\t' : d == 'r' ? '\r' : '\n');
					k++;
					continue;
				}
				if (_option.UseTagSearch() && IsDigit(d))
				{
					// A single digit selects the group, so "\12" is group 1 followed by the text
					// "2".
					var value = match.Groups[d - '0'].Value;
					k++;
					// \2U, \3L: 大文字化、小文字化.
					if (_option.UseTagUpperLower() && k + 1 < p.Length && (p[k + 1] == 'U' || p[k + 1] == 'L'))
					{
						value = p[k + 1] == 'U' ? value.ToUpper() : value.ToLower();
						k++;
					}
					b.Append(value);
					continue;
				}
				if (_option.UseTagText() && d == '#' && k + 2 < p.Length && IsDigit(p[k + 2]))
				{
					// The number may have several digits: "\#12" asks for tag 12; when no text
					// function is set the tag produces nothing.
					var index = ReadNumber(p, ref k, k + 2);
					if (_text_tag != null) { b.Append(_text_tag(source, match, index)); }
					continue;
				}
				if (_option.UseTagNumber() && d == '@' && k + 2 < p.Length && (p[k + 2] == '@' || IsDigit(p[k + 2])))
				{
					int index = 1;
					// For "\@@" the index stays 1 and any further '@' characters are swallowed, so
					// "\@@@" still expands once.
					if (p[k + 2] == '@') { for (k += 2; k + 1 < p.Length && p[k + 1] == '@'; k++) { } }
					else { index = ReadNumber(p, ref k, k + 2); }
					// Without a number function the result is index plus the serial number: "\@5"
					// on the third replacement (Count 2) gives "7".
					b.Append(_number_tag != null ? _number_tag(source, match, index) : (index + source.Count).ToString(CultureInfo.CurrentCulture));
					continue;
				}
				b.Append(c);
			}
			return b.ToString();
		}

		private static bool IsDigit(char c) { return '0' <= c && c <= '9'; }

		///<summary>位置<paramref name="begin"/>からの数字列を読み、<paramref name="k"/>をその最後の文字に進めます。</summary>
		private static int ReadNumber(string p, ref int k, int begin)
		{
			var n = 0;
			// k ends on the last digit, so the caller's loop increment steps past the number.
			for (k = begin; ; k++)
			{
				n = n * 10 + (p[k] - '0');
				if (k + 1 >= p.Length || !IsDigit(p[k + 1])) { return n; }
			}
		}

		///<summary>概要: タグの展開中に、置換中の文字列と一致部分の位置の情報を提供します。</summary>
		public sealed class TagSource
		{
			private readonly string _text;
			private readonly IndexRange _limited;
			private readonly int _limited_line;
			private int _counted_index;
			private int _counted_lines;

			internal TagSource(string text, IndexRange limited)
			{
				_text = text;
				_limited = limited;
				// This also advances the line cache up to the range start.
				_limited_line = LineAt(limited.Start);
			}

			///<summary>現在の一致部分。</summary>
			internal Match Match { get; set; }
			///<summary>現在の一致部分の置換の通し番号(0から)。</summary>
			internal int Count { get; set; }
			///<summary>現在の一致部分の先頭の、文字列全体での行番号(0から)。</summary>
			internal int Line { get { return LineAt(Match.Index); } }

			///<summary>概要: 置換の対象範囲内での現在の一致部分の範囲。</summary>
			public IndexRange InnerRangeInLimited { get { return new IndexRange(Match.Index - _limited.Start, Match.Length); } }

			///<summary>概要: 置換の対象範囲内の位置<paramref name="index"/>が、対象範囲の何行目(0から)かを取得します。</summary>
			public int LineInLimitedRange(int index)
			{
				return LineAt(_limited.Start + index) - _limited_line;
			}

			private int LineAt(int index)
			{
				// 一致部分は概ね前から順に問い合わせられるので、前回の位置から数え足します.
				if (index < _counted_index) { _counted_index = 0; _counted_lines = 0; }
				// Only '\n' is counted, so a lone '\r' does not start a line; Line needs Match set
				// before it is read.
				for (; _counted_index < index; _counted_index++)
				{
					if (_text[_counted_index] == '\n') { _counted_lines++; }
				}
				return _counted_lines;
			}
		}
	}
}
