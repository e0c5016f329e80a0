/*
 * Wraps a long and converts between integers and little-endian bytes. ToByteArray writes the
 * wrapped value without its redundant high sign bytes. The static helpers rebuild char, int, long,
 * float, double and decimal values from smaller parts, and where parts are passed one by one the
 * first gives the lowest bits.
 */
using System;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 整数とバイト列の相互変換。バイト列は下位のバイトから並べます。
	/// </summary>
	[Serializable]
	public struct ExtendedInteger
	{
		private readonly long _value;

		private ExtendedInteger(long value)
		{
			_value = value;
		}

		public static ExtendedInteger ToExInt(int value)
		{
			return new ExtendedInteger(value);
		}

		/// <summary>
		/// 値を表すのに必要なバイトのみを、下位から返します(符号のためのバイトは付けません)。
		/// </summary>
		public byte[] ToByteArray()
		{
			var bytes = BitConverter.GetBytes(_value);
			if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
			int length = bytes.Length;
			// Top bytes equal to the sign fill are dropped, but one byte is kept: 0x1234 gives
			// {0x34, 0x12}, -1 gives {0xFF} and 0 gives {0x00}.
			var fill = (byte)(_value < 0 ? 0xFF : 0x00);
			while (length > 1 && bytes[length - 1] == fill) length--;
			Array.Resize(ref bytes, length);
			return bytes;
		}

		public static char ToChar(byte a, byte b)
		{
			return (char)(a | b << 8);
		}

		public static int ToInt(byte a, byte b, byte c, byte d)
		{
			return a | b << 8 | c << 16 | d << 24;
		}

		public static long ToLong(int a, int b)
		{
			// The uint cast stops a negative low half from sign-extending, so ToLong(-1, 0) is
			// 4294967295, not -1.
			return (uint)a | (long)b << 32;
		}

		public static float ToFloat(int a)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(a), 0);
		}

		public static double ToDouble(int a, int b)
		{
			return BitConverter.Int64BitsToDouble(ToLong(a, b));
		}

		/// <summary>
		/// <see cref="decimal.GetBits"/>の4要素から値を作ります。要素数が違うときは<paramref name="defaultValue"/>を返します。
		/// </summary>
		public static decimal ToDecimal(int[] bits, decimal defaultValue)
		{
			return bits != null && bits.Length == 4 ? new decimal(bits) : defaultValue;
		}
	}
}
