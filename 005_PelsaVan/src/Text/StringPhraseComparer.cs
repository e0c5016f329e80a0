/*
 * Compares phrases after folding both sides through Normalize, which handles each character in a
 * fixed order. Parenthesized text is dropped, width and circled forms are mapped, and dashes
 * become spaces. Then blanks, symbols and marks are skipped, katakana is folded to hiragana, and
 * case is lowered last. Compare, Equals and GetHashCode all go through Normalize, so strings equal
 * under Equals share a hash.
 */
using System;
using System.Globalization;
using System.Text;

namespace PelsaVan.Text
{
	/// <summary>
	/// 語句の比較子。<see cref="StringCompareOptions"/> に従って文字列を揃えて (<see cref="Normalize"/>) から、
	/// 序数で比べます。<see cref="StringCompareOptions.NumericValue"/> があれば数字の並びは数値として比べます。
	/// 比較が 0 になるのは揃えた文字列が等しいときだけです。
	/// </summary>
	[Serializable]
	public class StringPhraseComparer : StringComparer
	{
		private const string __opens = "([{（［｛【「『〔<＜";
		private const string __closes = ")]}）］｝】」』〕>＞";

		private readonly StringCompareOptions _options;

		public StringPhraseComparer(StringCompareOptions options)
		{
			_options = options;
		}

		public StringCompareOptions Options { get { return _options; } }

		/// <summary>比べる前の文字列の揃え。</summary>
		public string Normalize(string text)
		{
			if (text == null)
				return null;
			var o = _options;
			if ((o & StringCompareOptions.IgnoreWidth) != 0)
				text = ToWideKana(text);
			var sb = StaticStringBuilder.Take(text.Length);
			var depth = 0;
			foreach (var c0 in text)
			{
				var c = c0;
				if ((o & StringCompareOptions.SkipParenthesized) != 0)
				{
					// Openers and closers count without pairing: in "名前(旧)" the depth goes to 1
					// and back to 0, leaving "名前"; a stray closer at depth 0 is simply dropped.
					if (__opens.IndexOf(c) >= 0) { depth++; continue; }
					if (__closes.IndexOf(c) >= 0) { if (depth > 0) depth--; continue; }
					if (depth > 0) continue;
				}
				// Full-width ASCII U+FF01–FF5E moves down by 0xFEE0 onto '!'–'~', so 'Ａ' becomes
				// 'A'.
				if ((o & StringCompareOptions.IgnoreWidth) != 0)
				{
					if (c == '\u3000') c = ' ';
					else if ('\uFF01' <= c && c <= '\uFF5E') c = (char)(c - 0xFEE0);
				}
				if ((o & StringCompareOptions.IgnoreCircled) != 0)
				{
					// Circled 1 to 20 are written as their decimal number, "⑫" becoming "12", and
					// skip the remaining steps.
					if ('\u2460' <= c && c <= '\u2473') { sb.Append(c - '\u2460' + 1); continue; }
					if ('\u24B6' <= c && c <= '\u24CF') c = (char)('A' + c - '\u24B6');
					else if ('\u24D0' <= c && c <= '\u24E9') c = (char)('a' + c - '\u24D0');
					else if (c == '\u24EA') c = '0';
				}
				var category = char.GetUnicodeCategory(c);
				// A dash turned into a space is then removed too when blanks are ignored.
				if ((o & StringCompareOptions.ComplexComparisonWithHyphen) != 0 && category == UnicodeCategory.DashPunctuation)
					c = ' ';
				if ((o & (StringCompareOptions.IgnoreBlank | StringCompareOptions.SkipWhiteSpaceCodePoints)) != 0 && char.IsWhiteSpace(c))
					continue;
				if ((o & StringCompareOptions.IgnoreNonAlphanumeric) != 0 && !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c))
					continue;
				if ((o & StringCompareOptions.SkipDifferentWordExtensionCodePoints) != 0
					&& (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark || category == UnicodeCategory.EnclosingMark
						|| category == UnicodeCategory.ConnectorPunctuation || category == UnicodeCategory.ModifierLetter))
					continue;
				if ((o & StringCompareOptions.SkipDifferentSpecialCharactorCodePoints) != 0 && (char.IsPunctuation(c) || char.IsSymbol(c)))
					continue;
				// Katakana U+30A1–30F6 shift by 0x60 onto hiragana, e.g. 'カ' to 'か'.
				if ((o & StringCompareOptions.IgnoreKatakana) != 0 && '\u30A1' <= c && c <= '\u30F6')
					c = (char)(c - 0x60);
				if ((o & StringCompareOptions.IgnoreCase) != 0)
					c = char.ToLowerInvariant(c);
				sb.Append(c);
			}
			return StaticStringBuilder.ReturnString(sb);
		}

		/// <summary>半角カナを全角にします。濁点と半濁点は前の文字と合成します。</summary>
		private static string ToWideKana(string text)
		{
			var sb = StaticStringBuilder.Take(text.Length);
			var found = false;
			foreach (var c in text)
			{
				if ('\uFF61' <= c && c <= '\uFF9F')
				{
					// Each half-width character is decomposed on its own; the final FormC pass
					// joins voiced and semi-voiced marks to the kana before them, and runs only
					// when a half-width kana was seen.
					sb.Append(c.ToString().Normalize(NormalizationForm.FormKC));
					found = true;
				}
				else
					sb.Append(c);
			}
			var result = StaticStringBuilder.ReturnString(sb);
			return found ? result.Normalize(NormalizationForm.FormC) : result;
		}

		public override int Compare(string x, string y)
		{
			if (ReferenceEquals(x, y)) return 0;
			// Null sorts before any string; the same reference, including two nulls, is equal.
			if (x == null) return -1;
			if (y == null) return 1;
			x = Normalize(x);
			y = Normalize(y);
			if ((_options & StringCompareOptions.NumericValue) != 0)
			{
				var value = CompareNumeric(x, y);
				// Numeric equality falls through to the ordinal compare, so "007" and "7" still
				// differ and 0 keeps meaning equal normalized text.
				if (value != 0)
					return value;
			}
			return string.CompareOrdinal(x, y);
		}

		public override bool Equals(string x, string y)
		{
			return string.Equals(Normalize(x), Normalize(y), StringComparison.Ordinal);
		}

		public override int GetHashCode(string obj)
		{
			Checker.ArgumentNotNull(obj);
			return Normalize(obj).GetHashCode();
		}

		/// <summary>数字の並びを数値 (先頭の 0 を除いた桁数、次に各桁) で、それ以外を文字ごとに序数で比べます。</summary>
		private static int CompareNumeric(string x, string y)
		{
			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				if (IsDigit(x[i]) && IsDigit(y[j]))
				{
					int i0 = i, j0 = j;
					while (i < x.Length && IsDigit(x[i])) i++;
					while (j < y.Length && IsDigit(y[j])) j++;
					var a = x.Substring(i0, i - i0).TrimStart('0');
					var b = y.Substring(j0, j - j0).TrimStart('0');
					// Digit runs are compared as text, not parsed, so any length works: "a10" vs
					// "a9" gives runs "10" and "9", and the longer run sorts after.
					var value = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
					if (value != 0)
						return value;
				}
				else
				{
					if (x[i] != y[j])
						return x[i].CompareTo(y[j]);
					i++;
					j++;
				}
			}
			// When one side runs out, the one with fewer characters left comes first.
			return (x.Length - i).CompareTo(y.Length - j);
		}

		private static bool IsDigit(char c) => '0' <= c && c <= '9';
	}
}
