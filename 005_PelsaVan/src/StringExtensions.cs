using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using PelsaVan.Text;

namespace PelsaVan
{
	/// <summary>
	/// General string helpers. They live in PelsaVan, because many of their callers do not import PelsaVan.Text.
	/// </summary>
	public static class StringExtensions
	{
		private static readonly string[] __line_separators = { "\r\n", "\n", "\r" };

		#region Join, Split, Repeat
		public static string Repeat(this char c, int count) => count > 0 ? new string(c, count) : "";

		/// <summary>The items' texts joined by <paramref name="separator"/>; null items are skipped.</summary>
		public static string ToSingleString<T>(this IEnumerable<T> items, string separator = "") => string.Join(separator, items.Where(item => item != null));

		public static string ToSingleStringLines<T>(this IEnumerable<T> items) => string.Join("\r\n", items);

		public static string[] SplitToLines(this string text) => text.Split(__line_separators, StringSplitOptions.None);

		public static string[] Split(this string text, string separator, StringSplitAdditionalOptions options = StringSplitAdditionalOptions.None) =>
			text.Split(new[] { separator }, options);

		/// <summary>
		/// Splits at any of <paramref name="separators"/>. With <see cref="StringSplitAdditionalOptions.TrimStartSpace"/>
		/// each separator stays at the head of the piece after it.
		/// </summary>
		public static string[] Split(this string text, IList<string> separators, StringSplitAdditionalOptions options = StringSplitAdditionalOptions.None)
		{
			string[] result;
			if ((options & StringSplitAdditionalOptions.TrimStartSpace) == 0)
				result = text.Split(separators.ToArray(), StringSplitOptions.None);
			else
			{
				var list = new List<string>();
				int start = 0;
				for (var range = text.FirstRangeOf(separators, 0); range.IsValid; range = text.FirstRangeOf(separators, range.Next))
				{
					if (range.Start == start) continue;
					list.Add(text.Substring(start, range.Start - start));
					start = range.Start;
				}
				list.Add(text.Substring(start));
				result = list.ToArray();
			}
			return (options & StringSplitAdditionalOptions.RemoveEmptyEntries) != 0 ? result.Where(item => item.Length > 0).ToArray() : result;
		}

		/// <summary>Replaces each of <paramref name="chars"/> with <paramref name="newChar"/>.</summary>
		public static string Replace(this string text, IEnumerable<char> chars, char newChar)
		{
			var builder = new StringBuilder(text);
			foreach (var c in chars) builder.Replace(c, newChar);
			return builder.ToString();
		}
		#endregion

		#region Regex
		public static Regex Regex(this string pattern, RegexOptions options = RegexOptions.None) => new Regex(pattern, options);

		public static Match MatchOf(this string text, string pattern, RegexOptions options = RegexOptions.None) => System.Text.RegularExpressions.Regex.Match(text, pattern, options);

		public static IEnumerable<Match> AllMatchOf(this string text, string pattern, RegexOptions options = RegexOptions.None) =>
			System.Text.RegularExpressions.Regex.Matches(text, pattern, options).Cast<Match>();

		/// <summary>Whether the whole text matches <paramref name="pattern"/>.</summary>
		public static bool JustMatchTo(this string text, string pattern, RegexOptions options = RegexOptions.None) =>
			System.Text.RegularExpressions.Regex.IsMatch(text, @"\A(?:" + pattern + @")\z", options);

		public static string ReplaceByRegex(this string text, string pattern, string replacement, RegexOptions options = RegexOptions.None) =>
			System.Text.RegularExpressions.Regex.Replace(text, pattern, replacement, options);

		public static string ReplaceByRegex(this string text, string pattern, MatchEvaluator evaluator, RegexOptions options = RegexOptions.None) =>
			System.Text.RegularExpressions.Regex.Replace(text, pattern, evaluator, options);

		/// <summary>Replaces the matches with <paramref name="replacement"/> taken as it is, without reading $ tags in it.</summary>
		public static string ReplaceByRegexWithoutTags(this string text, string pattern, string replacement, RegexOptions options = RegexOptions.None) =>
			System.Text.RegularExpressions.Regex.Replace(text, pattern, match => replacement, options);
		#endregion

		#region IndexRange
		public static string Substring(this string text, IndexRange range) => text.Substring(range.Start, range.Length);

		public static IndexRange FirstRangeOf(this string text, IList<string> values, int startIndex = 0)
		{
			var result = IndexRange.Invalid;
			foreach (var value in values)
			{
				var index = text.IndexOf(value, startIndex, StringComparison.Ordinal);
				if (index >= 0 && (!result.IsValid || index < result.Start)) result = new IndexRange(index, value.Length);
			}
			return result;
		}

		public static IndexRange LastRangeOf(this string text, string value)
		{
			var index = text.LastIndexOf(value, StringComparison.Ordinal);
			return index >= 0 ? new IndexRange(index, value.Length) : IndexRange.Invalid;
		}

		/// <summary>The last place of any of <paramref name="values"/>.</summary>
		public static IndexRange LastRangeOf(this string text, IList<string> values)
		{
			var result = IndexRange.Invalid;
			foreach (var value in values)
			{
				var range = text.LastRangeOf(value);
				if (range.IsValid && (!result.IsValid || range.Start > result.Start)) result = range;
			}
			return result;
		}

		/// <summary>Every place of <paramref name="value"/>, without overlaps.</summary>
		public static IEnumerable<IndexRange> AllRangeOf(this string text, string value)
		{
			for (var index = text.IndexOf(value, StringComparison.Ordinal); index >= 0; index = text.IndexOf(value, index + Math.Max(value.Length, 1), StringComparison.Ordinal))
				yield return new IndexRange(index, value.Length);
		}

		/// <summary>
		/// The text between the first <paramref name="begin"/> and the <paramref name="end"/> after it; with
		/// <see cref="StringSearchCatcherOptions.SearchOuter"/> the two marks are included.
		/// </summary>
		public static IndexRange RangeOf(this string text, string begin, string end, StringSearchCatcherOptions options = StringSearchCatcherOptions.None)
		{
			var first = text.IndexOf(begin, StringComparison.Ordinal);
			if (first < 0) return IndexRange.Invalid;
			var last = text.IndexOf(end, first + begin.Length, StringComparison.Ordinal);
			if (last < 0) return IndexRange.Invalid;
			return (options & StringSearchCatcherOptions.SearchOuter) != 0
				? new IndexRange(first, last + end.Length - first)
				: new IndexRange(first + begin.Length, last - first - begin.Length);
		}

		/// <summary><paramref name="func"/> of the first place of <paramref name="value"/>, or the text itself if it has none.</summary>
		public static string IfExists(this string text, string value, Func<IndexRange, string> func)
		{
			var index = text.IndexOf(value, StringComparison.Ordinal);
			return index >= 0 ? func(new IndexRange(index, value.Length)) : text;
		}

		/// <summary>The range that <paramref name="place"/> names in <paramref name="text"/>, seen from <paramref name="selection"/>: <see cref="StringSearchExtensions.ResolveRange"/>.</summary>
		public static IndexRange Range(StringSearchPlaces place, string text, IndexRange selection, StringSearchArgs search = null) => place.ResolveRange(text, selection, search);
		#endregion

		#region Words
		/// <summary>
		/// The item whose name is closest to <paramref name="text"/>, with its score; both names are compared after
		/// <see cref="StringPhraseComparer.Normalize"/>. The first of equal scores wins.
		/// </summary>
		public static KeyValuePair<StringMatchScore, T> BestMatch<T>(this IEnumerable<T> items, string text, Func<T, string> nameSelector, StringCompareOptions options)
		{
			var comparer = new StringPhraseComparer(options);
			var target = comparer.Normalize(text);
			var result = new KeyValuePair<StringMatchScore, T>();
			foreach (var item in items)
			{
				var score = StringMatchScore.Of(comparer.Normalize(nameSelector(item)), target);
				if (score.CompareTo(result.Key) > 0) result = new KeyValuePair<StringMatchScore, T>(score, item);
			}
			return result;
		}

		public static KeyValuePair<StringMatchScore, T> BestMatch<T>(this IEnumerable<T> items, string text, Func<T, string> nameSelector, StringCompareOptions2 options) =>
			items.BestMatch(text, nameSelector, (options & StringCompareOptions2.EditInvariantIgnoreCase) != 0 ? StringCompareOptions.IgnoreCase : StringCompareOptions.None);

		/// <summary>
		/// The words of the text joined in Pascal case. Blanks, and by <paramref name="options"/> hyphens
		/// (<see cref="StringCompareOptions.ComplexComparisonWithHyphen"/>) or any other character that is not a letter or a digit
		/// (<see cref="StringCompareOptions.IgnoreNonAlphanumeric"/>), part the words; width, katakana and circled characters
		/// are made even as in <see cref="StringPhraseComparer"/>; a capital after a small letter or a digit starts a word too, and
		/// <see cref="StringCompareOptions.IgnoreCase"/> lowers all but the head of each word.
		/// </summary>
		public static string ToPascalPhrase(this string text, StringCompareOptions options)
		{
			var even = new StringPhraseComparer(options & (StringCompareOptions.IgnoreWidth | StringCompareOptions.IgnoreKatakana | StringCompareOptions.IgnoreCircled));
			var words = System.Text.RegularExpressions.Regex.Replace(even.Normalize(text), @"(?<=[\p{Ll}\p{Nd}])(?=\p{Lu})", " ").Select(c =>
				char.IsWhiteSpace(c) || c == '_'
				|| ((options & StringCompareOptions.ComplexComparisonWithHyphen) != 0 && char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.DashPunctuation)
				|| ((options & StringCompareOptions.IgnoreNonAlphanumeric) != 0 && !char.IsLetterOrDigit(c)) ? ' ' : c);
			return new string(words.ToArray()).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(word => char.ToUpperInvariant(word[0]) + ((options & StringCompareOptions.IgnoreCase) != 0 ? word.Substring(1).ToLowerInvariant() : word.Substring(1)))
				.ToSingleString();
		}

		/// <summary>Splits a compound name into words: "_" and "-" become spaces, and a space goes before each capital after a small letter or digit.</summary>
		public static string ToSeparatedWords(this string text) =>
			System.Text.RegularExpressions.Regex.Replace(text.Replace('_', ' ').Replace('-', ' '), "([0-9a-z])([A-Z])", "$1 $2").Trim();

		/// <summary>A C# identifier from a name: each character that cannot be in one becomes "_", and a leading digit gets "_" before it.</summary>
		public static string ToCodeWord(this string text)
		{
			var result = new string(text.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
			return result.Length == 0 || char.IsDigit(result[0]) ? "_" + result : result;
		}
		#endregion

		#region Conversion
		/// <summary>The text read as a <typeparamref name="T"/>, or <paramref name="defaultValue"/> if it cannot be read.</summary>
		public static T To<T>(this string text, T defaultValue = default(T), NumberFormat format = null) => OperationInfoConverter.To(text, defaultValue, format);

		public static int ToInt(this decimal value) => decimal.ToInt32(value);

		public static decimal ToDecimal(this int value) => value;

		public static double ToDouble(this decimal value) => (double)value;

		public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);
		#endregion
	}
}
