/*
 * Flag tests for the search, edit and place options, plus the mapping of search options onto
 * RegexOptions. ResolveRange picks a range from the text, the selection and the place flags. The
 * Replace extensions wrap StringSource and return its changed text.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace PelsaVan.Text
{
	///<summary>概要: 文字列の検索と置換の引数、オプション、範囲指定の拡張メソッド。</summary>
	public static class StringSearchExtensions
	{
		private const StringEditOptions __tags = StringEditOptions.UseRegexTag | StringEditOptions.UseMatchTag | StringEditOptions.UseCaseTag | StringEditOptions.UseTextTag | StringEditOptions.UseNumberTag;
		/// <summary>
		/// ReplaceOnce and FromLineToLine carry tag bits too, so masking those off leaves 0x40 and
		/// 0x80; an edit option with only UseMatchTag set is not treated as replace-once.
		/// </summary>
		private const StringEditOptions __once = StringEditOptions.ReplaceOnce & ~__tags;
		private const StringEditOptions __line_to_line = StringEditOptions.FromLineToLine & ~__tags;

		#region StringSearchOptions

		public static bool IgnoreCase(this StringSearchOptions option) { return (option & StringSearchOptions.IgnoreCase) != 0; }
		public static bool EachLine(this StringSearchOptions option) { return (option & StringSearchOptions.EachLine) != 0; }
		public static bool AsWord(this StringSearchOptions option) { return (option & StringSearchOptions.AsWord) != 0; }
		public static bool Multiline(this StringSearchOptions option) { return (option & StringSearchOptions.Multiline) != 0; }
		public static bool IgnorePatternWhitespace(this StringSearchOptions option) { return (option & StringSearchOptions.IgnorePatternWhitespace) != 0; }
		public static bool UseRegex(this StringSearchOptions option) { return (option & StringSearchOptions.UseRegex) != 0; }
		public static bool Singleline(this StringSearchOptions option) { return (option & StringSearchOptions.Singleline) != 0; }
		public static bool Forward(this StringSearchOptions option) { return (option & StringSearchOptions.BackwardSearch) == 0; }
		public static bool RightToLeft(this StringSearchOptions option) { return (option & StringSearchOptions.BackwardSearch) != 0; }

		///<summary>概要: 検索方法に対応する正規表現のオプションを取得します。</summary>
		public static RegexOptions RegexOption(this StringSearchOptions option)
		{
			// EachLine, AsWord and UseRegex have no RegexOptions counterpart; StringSearchArgs
			// handles them by splitting lines, wrapping the pattern and escaping.
			return (option.IgnoreCase() ? RegexOptions.IgnoreCase : 0)
				| (option.Multiline() ? RegexOptions.Multiline : 0)
				| (option.Singleline() ? RegexOptions.Singleline : 0)
				| (option.IgnorePatternWhitespace() ? RegexOptions.IgnorePatternWhitespace : 0)
				| (option.RightToLeft() ? RegexOptions.RightToLeft : 0);
		}

		#endregion

		#region StringEditOptions

		public static bool UseTagRegex(this StringEditOptions option) { return (option & StringEditOptions.UseRegexTag) != 0; }
		public static bool UseTagSearch(this StringEditOptions option) { return (option & StringEditOptions.UseMatchTag) != 0; }
		public static bool UseTagUpperLower(this StringEditOptions option) { return (option & StringEditOptions.UseCaseTag) != 0; }
		public static bool UseTagText(this StringEditOptions option) { return (option & StringEditOptions.UseTextTag) != 0; }
		public static bool UseTagNumber(this StringEditOptions option) { return (option & StringEditOptions.UseNumberTag) != 0; }
		public static bool KeepNumberOfLine(this StringEditOptions option) { return (option & StringEditOptions.KeepSameNumberOfLines) != 0; }
		internal static bool UseAnyTag(this StringEditOptions option) { return (option & __tags) != 0; }
		internal static bool ReplaceOnce(this StringEditOptions option) { return (option & __once) != 0; }
		internal static bool FromLineToLine(this StringEditOptions option) { return (option & __line_to_line) != 0; }

		#endregion

		#region StringSearchPlaces

		public static bool Files(this StringSearchPlaces place) { return (place & StringSearchPlaces.Files) != 0; }
		public static bool Folder(this StringSearchPlaces place) { return (place & StringSearchPlaces.Folder) != 0; }
		public static bool MultiText(this StringSearchPlaces place) { return (place & StringSearchPlaces.MultiText) != 0; }

		///<summary>概要: 文字列<paramref name="text"/>と選択範囲<paramref name="selection"/>から、<paramref name="place"/>が指す範囲を求めます。一致を探す指定で一致が無い場合(<paramref name="search"/>がnullの場合を含む)は<see cref="IndexRange.Invalid"/>を返します。その他の指定では文字列全体です。</summary>
		public static IndexRange ResolveRange(this StringSearchPlaces place, string text, IndexRange selection, StringSearchArgs search)
		{
			var whole = IndexRange.FromLength(text.Length);
			// Any invalid selection becomes Invalid, so later checks only test IsValid.
			if (!selection.IsValid) { selection = IndexRange.Invalid; }
			var skip = (place & StringSearchPlaces.CurrentOrAfterSkip) != 0;
			if (skip || (place & StringSearchPlaces.CurrentOrAfter) != 0)
			{
				// The search flags take precedence over the range flags below; matches are sought
				// over the whole text, not within the selection.
				if (search == null) { return IndexRange.Invalid; }
				var position = selection.IsValid ? selection.Start : 0;
				var matches = search.Matches(text).Select(match => new IndexRange(match.Index, match.Length));
				if (search.Option.RightToLeft())
				{
					// Backward: the match starting closest before the position, or at the position
					// too unless skipping.
					var before = matches.Where(r => skip ? r.Start < position : r.Start <= position);
					return before.Any() ? before.OrderBy(r => r.Start).Last() : IndexRange.Invalid;
				}
				// Forward skip starts after the selection, or one past an empty caret, so the
				// selected match is not found again; a selection (5, 3) leaves matches from 8.
				if (skip && selection.IsValid) { position = selection.Length > 0 ? selection.Next : selection.Start + 1; }
				var after = matches.Where(r => r.Start >= position);
				// Without skip a match at the position itself is returned, so repeating the search
				// stays on the same match.
				return after.Any() ? after.OrderBy(r => r.Start).First() : IndexRange.Invalid;
			}
			// The remaining flags are tested in order Current, BeginCurretLineEmptyChar, Limited;
			// an invalid selection or any other flag gives the whole text.
			if (!selection.IsValid) { return whole; }
			if ((place & StringSearchPlaces.Current) != 0) { return selection.In(whole, true); }
			if ((place & StringSearchPlaces.BeginCurretLineEmptyChar) != 0)
			{
				// An empty range at the selection start, expanded to its line, yields the line
				// start; the range then runs to the end of the text.
				var begin = IndexRange.FromStartEmpty(selection.In(whole, true).Start).ExpandToLines(text).Start;
				return new IndexRange(begin, text.Length - begin);
			}
			if ((place & StringSearchPlaces.Limited) != 0) { return selection.In(whole, true).ExpandToLines(text); }
			return whole;
		}

		#endregion

		#region string

		///<summary>概要: 範囲<paramref name="range"/>(既定値は文字列全体)の中で<paramref name="search"/>に一致する部分を<paramref name="edit"/>で置き換えた文字列を取得します。</summary>
		public static string Replace(this string text, StringSearchArgs search, StringEditArgs edit, IndexRange range = default(IndexRange))
		{
			// Only the replaced text is returned; the change ranges are discarded.
			return StringSource.FromOrigin(text).ReplaceOrigin(search, edit, range).Text;
		}

		///<summary>概要: 範囲<paramref name="range"/>を<paramref name="replacement"/>に置き換えた文字列を取得します。</summary>
		public static string Replace(this string text, IndexRange range, string replacement)
		{
			return StringSource.FromOrigin(text).ReplaceOrigin(range, replacement).Text;
		}

		#endregion
	}
}
