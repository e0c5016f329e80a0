/*
 * Reads and writes complex numbers as text and leaves each part to an OperationInfo<T>. TryParse
 * strips spaces, finds the sign that splits the two parts, and parses each one. ToString formats
 * both parts and joins them with a sign and a trailing i.
 */
using System;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 実部と虚部の組を "1+2i"、"-0.5-3i"、"2i" の形で書き、読みます。
	/// </summary>
	public static class OperationInfoComplex
	{
		/// <summary>
		/// 末尾が i (または j) なら虚部を持ちます。実部と虚部の境は先頭以外の最後の符号で、指数の符号は除きます。
		/// 虚部の数がなければ 1 です ("1-i")。
		/// </summary>
		public static bool TryParse<T>(string s, NumberFormat format, OperationInfo<T> info, out T real, out T image)
		{
			Checker.ArgumentNotNull(info, 2, null);
			// Both outputs start invalid, so the early false return for a null string leaves them
			// invalid.
			real = image = info.ConstInvalid();
			if (null == s)
				return false;
			format = format ?? info.InputFormat;
			var text = s.Replace(" ", "");
			// Without a trailing i or j, the whole text is the real part and the imaginary part is
			// zero.
			if (!text.EndsWith("i") && !text.EndsWith("j"))
			{
				image = info.ConstInt(0);
				return info.TryParse(text, format, out real);
			}
			text = text.Substring(0, text.Length - 1);
			var split = text.Length - 1;
			// Walks left to the last + or - that is past index 0 and not after E or e; for
			// "1e-5+2" it stops on the +.
			while (0 < split && !((text[split] == '+' || text[split] == '-') && char.ToUpperInvariant(text[split - 1]) != 'E'))
				split--;
			var re = text.Substring(0, split);
			var im = text.Substring(split).TrimStart('+');
			// A bare sign means a unit coefficient: "1-i" leaves "-", which becomes "-1".
			if (im == "" || im == "-")
				im += "1";
			// An empty real part, as in "2i", is zero.
			if (re == "")
				real = info.ConstInt(0);
			else if (!info.TryParse(re, format, out real))
				return false;
			return info.TryParse(im, format, out image);
		}

		public static string ToString<T>(T real, T image, NumberFormat format, OperationInfo<T> info)
		{
			Checker.ArgumentNotNull(info, 2, null);
			format = format ?? info.OutputFormat;
			var re = info.ToString(real, format).Trim();
			var im = info.ToString(image, format).Trim();
			// A + is added only when the imaginary text has no leading minus, giving "1+2i" or
			// "1-3i".
			return re + (im.StartsWith("-") ? "" : "+") + im + "i";
		}
	}
}
