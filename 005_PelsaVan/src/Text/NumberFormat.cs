/*
 * Converts numbers to text and parses them back under one set of options. The NumberFormatInfo
 * supplies symbols and the digit count. The ExtendedNumberStyles flags choose hex, fixed, exponent
 * or round-trip output, plus cropping and alignment, and the length sets the padded width. The
 * double and decimal overloads format the value, pass the text through Shorten and finish with
 * Align; the long and ulong overloads format plain or hex integers directly, or fall back to the
 * decimal overload when Fixed or Exponent is set. Every TryParse trims its input, then parses with
 * the low ten style bits or as hex.
 */
using System;
using System.Globalization;

namespace PelsaVan.Text
{
	/// <summary>
	/// 数値の文字列への変換と解析の書式。記号と小数点以下の桁数は <see cref="Format"/> から、出力の形式、
	/// 解析の許容、配置は <see cref="Style"/> から、幅は <see cref="Length"/> から取ります。
	/// </summary>
	[Serializable]
	public class NumberFormat
	{
		/// <summary>
		/// Stored by reference, not copied, so a NumberFormat built on a writable NumberFormatInfo
		/// changes whenever that object is changed.
		/// </summary>
		protected NumberFormatInfo _format;
		/// <summary>
		/// The low bits feed NumberStyles parsing; the higher bits select the output form, cropping
		/// and alignment.
		/// </summary>
		protected ExtendedNumberStyles _style;
		protected int _length;

		public NumberFormat(NumberFormatInfo format, ExtendedNumberStyles style, int length = -1)
		{
			Checker.ArgumentNotNull(format);
			_format = format;
			_style = style;
			_length = length;
		}

		#region Properties
		/// <summary>記号と小数点以下の桁数 (NumberDecimalDigits)。</summary>
		public NumberFormatInfo Format { get { return _format; } }
		public ExtendedNumberStyles Style { get { return _style; } }
		/// <summary>出力の幅。0 以下なら揃えません。</summary>
		public int Length { get { return _length; } }
		/// <summary>
		/// Used as the precision of both F and E output; with Exponent it counts mantissa digits
		/// after the point, so 16 gives 17 significant digits.
		/// </summary>
		public int Digits { get { return _format.NumberDecimalDigits; } }
		/// <summary>
		/// Decoded from bits 20 to 23 of the style.
		/// </summary>
		public TextAlignment Alignment { get { return _style.Alignment(); } }
		public bool IsHex { get { return (_style & ExtendedNumberStyles.AllowHexSpecifier) != 0; } }
		/// <summary>
		/// Keeps only the low ten bits (0x3FF), so output, crop and alignment flags never reach the
		/// framework parser.
		/// </summary>
		public NumberStyles ParseStyles { get { return (NumberStyles)(_style & ExtendedNumberStyles.ParseMask); } }
		#endregion

		#region ToString
		public string ToString(double value)
		{
			string text;
			// NaN and infinities take the format's own symbols before any other style is checked.
			// Hex output first rounds to the nearest long, so 10.6 becomes 11 and prints as B.
			if (double.IsNaN(value))
				text = _format.NaNSymbol;
			else if (double.IsInfinity(value))
				text = value > 0 ? _format.PositiveInfinitySymbol : _format.NegativeInfinitySymbol;
			else if (IsHex)
				text = ToHex((long)Math.Round(value));
			else
			{
				// Fixed gives F with Digits places (2.5 with Digits 3 → 2.500), Exponent gives E
				// (Digits 2 → 2.50E+000), and neither gives R. Setting both bits matches no case
				// and also falls to R.
				switch (_style & ExtendedNumberStyles.KindMask)
				{
					case ExtendedNumberStyles.Fixed: text = value.ToString("F" + Digits, _format); break;
					case ExtendedNumberStyles.Exponent: text = value.ToString("E" + Digits, _format); break;
					default: text = value.ToString("R", _format); break;
				}
			}
			return Align(Shorten(text));
		}
		public string ToString(decimal value)
		{
			string text;
			if (IsHex)
				text = ToHex((long)Math.Round(value));
			else
			{
				switch (_style & ExtendedNumberStyles.KindMask)
				{
					case ExtendedNumberStyles.Fixed: text = value.ToString("F" + Digits, _format); break;
					case ExtendedNumberStyles.Exponent: text = value.ToString("E" + Digits, _format); break;
					// Without Fixed or Exponent a decimal keeps its own scale, so 1.50m prints as
					// 1.50 unless DecimalCrop is set.
					default: text = value.ToString(_format); break;
				}
			}
			return Align(Shorten(text));
		}
		public string ToString(long value)
		{
			if (IsHex)
				return Align(ToHex(value));
			// Plain integers print with D and no fraction, so Digits and the crop flags are
			// ignored. With Fixed or Exponent the value goes through the decimal overload, so 5
			// with Fixed and Digits 2 gives 5.00.
			if ((_style & ExtendedNumberStyles.KindMask) == 0)
				return Align(value.ToString("D", _format));
			return ToString((decimal)value);
		}
		public string ToString(ulong value)
		{
			// A ulong has no sign, so hex formats it directly.
			if (IsHex)
				return Align(value.ToString("X", _format));
			if ((_style & ExtendedNumberStyles.KindMask) == 0)
				return Align(value.ToString("D", _format));
			return ToString((decimal)value);
		}
		public string ToString(int value) { return ToString((long)value); }
		public string ToString(float value) { return ToString((double)value); }
		public string ToString(bool value) { return Align(value.ToString()); }

		/// <summary>文字列を <see cref="Length"/> と <see cref="Alignment"/> に従って揃えます。</summary>
		public string Align(string text)
		{
			return Alignment.AlignText(text, _length);
		}

		private string ToHex(long value)
		{
			// Negative values print as the sign followed by the magnitude, so -255 gives -FF, not
			// a two's-complement pattern.
			return value < 0 ? _format.NegativeSign + (-value).ToString("X") : value.ToString("X");
		}

		/// <summary>DecimalCrop、RadixFormatEmpty、NearZeroEsuObmit に従って小数部と指数部を省きます。</summary>
		private string Shorten(string text)
		{
			// With none of the three flags set, the text is returned unchanged.
			if ((_style & (ExtendedNumberStyles.DecimalCrop | ExtendedNumberStyles.RadixFormatEmpty | ExtendedNumberStyles.NearZeroEsuObmit)) == 0)
				return text;
			// Splits at the first E or e so the fraction and the exponent are handled separately;
			// text without one gets an empty exponent.
			var e = text.IndexOfAny(new[] { 'E', 'e' });
			var mantissa = e < 0 ? text : text.Substring(0, e);
			var exponent = e < 0 ? "" : text.Substring(e);
			var point = mantissa.IndexOf(_format.NumberDecimalSeparator, StringComparison.Ordinal);
			if (point >= 0)
			{
				var fraction = mantissa.Substring(point + _format.NumberDecimalSeparator.Length);
				var cropped = fraction.TrimEnd('0');
				// An all-zero fraction is removed together with its separator under either
				// DecimalCrop or RadixFormatEmpty (3.000 → 3). Otherwise only DecimalCrop trims
				// trailing zeros (3.140 → 3.14).
				if (cropped.Length == 0 && (_style & (ExtendedNumberStyles.DecimalCrop | ExtendedNumberStyles.RadixFormatEmpty)) != 0)
					mantissa = mantissa.Substring(0, point);
				else if ((_style & ExtendedNumberStyles.DecimalCrop) != 0)
					mantissa = mantissa.Substring(0, point + _format.NumberDecimalSeparator.Length) + cropped;
			}
			// The exponent is dropped only when all its digits are zero. E+000 becomes +000, then
			// 000, then empty, so 2.5E+000 becomes 2.5, while E-005 stays.
			if (exponent.Length > 0 && (_style & ExtendedNumberStyles.NearZeroEsuObmit) != 0 && exponent.Substring(1).TrimStart('+', '-').TrimStart('0').Length == 0)
				exponent = "";
			return mantissa + exponent;
		}
		#endregion

		#region TryParse
		public bool TryParse(string s, out double result)
		{
			// A null input fails with NaN as the result.
			if (s == null) { result = double.NaN; return false; }
			s = s.Trim();
			// The symbols are compared exactly after trimming and accepted before the style is
			// consulted.
			if (s == _format.NaNSymbol) { result = double.NaN; return true; }
			if (s == _format.PositiveInfinitySymbol) { result = double.PositiveInfinity; return true; }
			if (s == _format.NegativeInfinitySymbol) { result = double.NegativeInfinity; return true; }
			if (IsHex)
			{
				// Hex input is parsed as a long and widened to double; on failure the result is
				// NaN.
				var ok = TryParse(s, out long value);
				result = ok ? value : double.NaN;
				return ok;
			}
			return double.TryParse(s, ParseStyles, _format, out result);
		}
		public bool TryParse(string s, out decimal result)
		{
			if (IsHex)
			{
				// On failure the long overload yields 0, so the decimal result is 0.
				var ok = TryParse(s, out long value);
				result = value;
				return ok;
			}
			return decimal.TryParse(s?.Trim(), ParseStyles, _format, out result);
		}
		public bool TryParse(string s, out long result)
		{
			s = s?.Trim();
			// NumberStyles.HexNumber takes no sign, so a leading negative sign is stripped before
			// parsing and applied afterward, mirroring ToHex: -FF reads as -255.
			if (IsHex && s != null && s.StartsWith(_format.NegativeSign, StringComparison.Ordinal))
			{
				var ok = long.TryParse(s.Substring(_format.NegativeSign.Length), NumberStyles.HexNumber, _format, out result);
				result = -result;
				return ok;
			}
			return long.TryParse(s, IsHex ? NumberStyles.HexNumber : ParseStyles, _format, out result);
		}
		public bool TryParse(string s, out ulong result)
		{
			return ulong.TryParse(s?.Trim(), IsHex ? NumberStyles.HexNumber : ParseStyles, _format, out result);
		}
		public bool TryParse(string s, out int result)
		{
			// Values outside the int range fail with result 0 instead of wrapping.
			var ok = TryParse(s, out long value) && int.MinValue <= value && value <= int.MaxValue;
			result = ok ? (int)value : 0;
			return ok;
		}
		#endregion
	}
}
