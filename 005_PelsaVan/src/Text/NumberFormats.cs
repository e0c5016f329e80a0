/*
 * Builds common NumberFormat instances on the invariant culture. Create clones the invariant
 * symbols, sets the digit count and packs the alignment into the style, while each factory method
 * chooses the style bits. The four shared defaults are built once through those factories and
 * wrapped by ReadOnly, so their symbols cannot be changed in place. Callers who need changes use
 * ToEditableCopy, whose clone of NumberFormatInfo is writable.
 */
using System;
using System.Globalization;

namespace PelsaVan.Text
{
	/// <summary>よく使う数値書式。</summary>
	public static class NumberFormats
	{
		// 共有する既定の書式は記号も読み取り専用にし、書き換えは ToEditableCopy の写しで行わせる。
		private static readonly NumberFormat _default_int = ReadOnly(Create(ExtendedNumberStyles.Integer, 0));
		/// <summary>
		/// Built with Hex, so this default prints and parses hexadecimal.
		/// </summary>
		private static readonly NumberFormat _default_long = ReadOnly(Hex());
		/// <summary>
		/// Float style with Fixed, DecimalCrop and six digits: 1.25 prints as 1.250000 and is
		/// cropped to 1.25.
		/// </summary>
		private static readonly NumberFormat _default_float = ReadOnly(Real(DecimalPoint.PRE6, DecimalPoint.CROP, TextAlignment.Right, null));
		/// <summary>
		/// E16 output, so 1.5 prints as 1.5000000000000000E+000.
		/// </summary>
		private static readonly NumberFormat _default_double = ReadOnly(Exponent(16));

		/// <summary>10進の整数。</summary>
		public static NumberFormat DefaultInt { get { return _default_int; } }
		/// <summary>16進の整数。</summary>
		public static NumberFormat DefaultLong { get { return _default_long; } }
		/// <summary>小数点以下 6 桁までの固定小数点 (末尾の 0 は省く)。</summary>
		public static NumberFormat DefaultFloat { get { return _default_float; } }
		/// <summary>仮数部の小数点以下 16 桁 (double を再現できる 17 桁) の指数表記。</summary>
		public static NumberFormat DefaultDouble { get { return _default_double; } }

		/// <summary>小数点以下 <paramref name="digits"/> 桁の固定小数点。</summary>
		public static NumberFormatEditable Real(int digits, int length = -1, TextAlignment alignment = TextAlignment.Right)
		{
			return Create(ExtendedNumberStyles.Float | ExtendedNumberStyles.Fixed, digits, length, alignment);
		}

		/// <summary>
		/// 固定小数点。<paramref name="precision"/> は桁数 (PRE0～PRE16)、<paramref name="crop"/> が CROP なら末尾の 0 を省きます。
		/// <paramref name="negativeSign"/> が null でなければ負符号にします。
		/// </summary>
		public static NumberFormatEditable Real(DecimalPoint precision, DecimalPoint crop, TextAlignment alignment, string negativeSign)
		{
			var style = ExtendedNumberStyles.Float | ExtendedNumberStyles.Fixed;
			// Only CROP adds DecimalCrop; FIX or any other value keeps trailing zeros.
			if (crop == DecimalPoint.CROP)
				style |= ExtendedNumberStyles.DecimalCrop;
			// The enum value serves directly as the digit count, since PRE0 to PRE16 are 0 to 16.
			var result = Create(style, (int)precision, -1, alignment);
			// The sign is set on the clone owned by this result, so other formats keep theirs.
			if (negativeSign != null)
				result.EditableFormat.NegativeSign = negativeSign;
			return result;
		}

		/// <summary>仮数部の小数点以下 <paramref name="digits"/> 桁の指数表記。</summary>
		public static NumberFormatEditable Exponent(int digits, int length = -1, TextAlignment alignment = TextAlignment.Right)
		{
			return Create(ExtendedNumberStyles.Float | ExtendedNumberStyles.Exponent, digits, length, alignment);
		}

		/// <summary>16進の整数。</summary>
		public static NumberFormatEditable Hex(int length = -1, TextAlignment alignment = TextAlignment.Right)
		{
			return Create(ExtendedNumberStyles.HexNumber, 0, length, alignment);
		}

		private static NumberFormat ReadOnly(NumberFormat format)
		{
			// NumberFormatInfo.ReadOnly returns a read-only wrapper, so setting symbols on a
			// shared default throws InvalidOperationException.
			return new NumberFormat(NumberFormatInfo.ReadOnly(format.Format), format.Style, format.Length);
		}

		private static NumberFormatEditable Create(ExtendedNumberStyles style, int digits, int length = -1, TextAlignment alignment = TextAlignment.Right)
		{
			// Clone gives a writable copy of the read-only invariant info before the digits are
			// set; NumberFormatEditable then clones it again.
			var info = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			info.NumberDecimalDigits = digits;
			return new NumberFormatEditable(new NumberFormat(info, style.Alignment(alignment), length));
		}
	}
}
