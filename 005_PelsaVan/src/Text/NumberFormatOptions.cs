/*
 * Extension helpers around NumberFormat: making writable copies, setting digits, and packing a
 * TextAlignment into bits 20 to 23 of ExtendedNumberStyles and reading it back. It also has small
 * string helpers for column labels, bracketing and joining, plus ToString overloads that send each
 * numeric type to the matching NumberFormat method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelsaVan.Text
{
	/// <summary>数値書式とその周りの文字列化の補助。</summary>
	public static class NumberFormatOptions
	{
		/// <summary>
		/// Matches the position of AlignmentMask (0xF00000), so the four alignment bits map to
		/// TextAlignment values 0 to 15.
		/// </summary>
		private const int __alignment_shift = 20;

		/// <summary>書き換えのできる写しを作ります。元の書式は変わりません。</summary>
		public static NumberFormatEditable ToEditableCopy(this NumberFormat format)
		{
			return new NumberFormatEditable(format);
		}

		/// <summary>小数点以下の桁数を設定します。</summary>
		public static NumberFormatInfo SetDigits(this NumberFormatInfo format, int digits)
		{
			// Changes the object in place and returns it for chaining. On a read-only
			// NumberFormatInfo the setter throws InvalidOperationException.
			format.NumberDecimalDigits = digits;
			return format;
		}

		/// <summary>書式の配置を返します。</summary>
		public static TextAlignment Alignment(this ExtendedNumberStyles style)
		{
			return (TextAlignment)((int)(style & ExtendedNumberStyles.AlignmentMask) >> __alignment_shift);
		}

		/// <summary>配置を置き換えた書式を返します。</summary>
		public static ExtendedNumberStyles Alignment(this ExtendedNumberStyles style, TextAlignment alignment)
		{
			// The old alignment bits are cleared, then the new value is shifted left by 20 and
			// masked, so higher bits cannot reach other flags. Here & binds tighter than |.
			return (style & ~ExtendedNumberStyles.AlignmentMask) | (ExtendedNumberStyles)((int)alignment << __alignment_shift) & ExtendedNumberStyles.AlignmentMask;
		}

		/// <summary>0 から数えた列番号を表計算ソフトの列名 (0 → A、25 → Z、26 → AA) にします。</summary>
		public static string ToExcelColumnLabel(this int index)
		{
			var label = "";
			// Works as bijective base 26: after each letter the index is divided by 26 and reduced
			// by one. So 27 gives B, then 0 gives A, for AB; a negative index gives an empty
			// string.
			for (var i = index; i >= 0; i = i / 26 - 1)
				label = (char)('A' + i % 26) + label;
			return label;
		}

		/// <summary>文字列を括弧で囲みます。<paramref name="brackets"/> の最初の文字が開き、最後の文字が閉じ括弧です ("[]" → "[text]")。</summary>
		public static string ToCatched(string text, string brackets)
		{
			// A one-character bracket string puts that character on both sides; an empty string
			// throws IndexOutOfRangeException.
			return brackets[0] + text + brackets[brackets.Length - 1];
		}

		/// <summary>有効なら項目を空白区切りでつなぎ、無効なら "(invalid)" を返します。</summary>
		public static string ToStringValid(bool valid, IEnumerable<string> items)
		{
			return valid ? string.Join(" ", items) : "(invalid)";
		}

		#region ToString(NumberFormat)
		public static string ToString(this bool value, NumberFormat format) => format.ToString(value);
		public static string ToString(this decimal value, NumberFormat format) => format.ToString(value);
		public static string ToString(this double value, NumberFormat format) => format.ToString(value);
		public static string ToString(this float value, NumberFormat format) => format.ToString(value);
		public static string ToString(this int value, NumberFormat format) => format.ToString(value);
		public static string ToString(this long value, NumberFormat format) => format.ToString(value);
		/// <summary>
		/// A uint always fits in a long, so it shares the long formatting path.
		/// </summary>
		public static string ToString(this uint value, NumberFormat format) => format.ToString((long)value);
		public static string ToString(this ulong value, NumberFormat format) => format.ToString(value);
		public static string ToString<T>(this T value, NumberFormat format) => OperationInfoConverter.ToString(value, format);
		#endregion
	}
}
