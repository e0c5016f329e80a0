/*
 * Builds the Regex for a search pattern once and caches it. It runs that regex over a text range
 * in the search direction, either as one input or line by line. ReplaceOrigin uses Inputs and
 * ResolveRange uses Matches; matches are produced lazily through NextMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelsaVan.Text
{
	///<summary>概要: 検索パターンとその検索方法。</summary>
	[Serializable]
	public class StringSearchArgs
	{
		private string _pattern;
		private StringSearchOptions _option;
		[NonSerialized]
		private Regex _regex;

		private StringSearchArgs(string pattern, StringSearchOptions option)
		{
			_pattern = pattern;
			_option = option;
		}

		///<summary>概要: 検索パターン。</summary>
		public string Pattern { get { return _pattern; } }
		///<summary>概要: 検索方法。</summary>
		public StringSearchOptions Option { get { return _option; } }
		///<summary>概要: パターンが空でなく、正規表現として構築できるか否か。</summary>
		public bool IsValid
		{
			get
			{
				if (string.IsNullOrEmpty(_pattern)) { return false; }
				// A pattern that does not parse as a regex makes the Regex constructor throw
				// ArgumentException.
				try { ToRegex(); return true; }
				catch (ArgumentException) { return false; }
			}
		}

		public static StringSearchArgs FromPattern(string pattern, StringSearchOptions option)
		{
			return new StringSearchArgs(pattern, option);
		}

		///<summary>概要: 指定された引数の内容をこのインスタンスに複写します。</summary>
		public void CopyFrom(StringSearchArgs args)
		{
			_pattern = args._pattern;
			_option = args._option;
			// The cached regex is shared along with the copied pattern and option, so it still
			// matches them.
			_regex = args._regex;
		}

		///<summary>概要: 検索に用いる正規表現を取得します。正規表現でないパターンはエスケープされます。</summary>
		internal Regex ToRegex()
		{
			// The regex is not serialized, so after deserialization it is rebuilt here on first
			// use.
			if (_regex != null) { return _regex; }
			var pattern = _pattern;
			if (!_option.UseRegex())
			{
				// For a literal pattern, whitespace is removed before escaping; a regex pattern
				// keeps it and relies on RegexOptions.IgnorePatternWhitespace instead.
				if (_option.IgnorePatternWhitespace()) { pattern = new string(pattern.Where(c => !char.IsWhiteSpace(c)).ToArray()); }
				pattern = Regex.Escape(pattern);
			}
			// The lookarounds demand no word character right before or after, so "cat" misses the
			// end of "concat".
			if (_option.AsWord()) { pattern = @"(?<!\w)(?:" + pattern + @")(?!\w)"; }
			return _regex = new Regex(pattern, _option.RegexOption());
		}

		///<summary>概要: <paramref name="text"/>の<paramref name="range"/>(既定値は文字列全体)内で一致した部分を検索方向の順に列挙します。範囲はそれ自体が入力全体として扱われ、行ごとの検索では各行が入力となります。</summary>
		public IEnumerable<Match> Matches(string text, IndexRange range = default(IndexRange))
		{
			if (range == default(IndexRange) || !range.IsValid) { range = IndexRange.FromLength(text.Length); }
			return Inputs(text, range, false).SelectMany(input => input);
		}

		///<summary>入力(範囲全体、または行ごとの検索では各行)ごとの一致部分を列挙します。</summary>
		internal IEnumerable<IEnumerable<Match>> Inputs(string text, IndexRange range, bool eachLine)
		{
			var regex = ToRegex();
			var lines = (eachLine || _option.EachLine()) ? StringSource.Lines(text, range) : new[] { range };
			// Backward search reverses the line order, and the regex itself runs RightToLeft, so
			// matches come out last-first.
			if (_option.RightToLeft()) { lines = lines.Reverse(); }
			return lines.Select(line => ToEnumerable(regex.Match(text, line.Start, line.Length)));
		}

		private static IEnumerable<Match> ToEnumerable(Match match)
		{
			for (; match.Success; match = match.NextMatch()) { yield return match; }
		}
	}
}
