/*
 * Supplies operations for int, long, float, double and decimal by testing typeof(T) at run time.
 * Constants go through Convert.ChangeType, and the invalid value is read by reflection from the
 * NaN or MinValue field. Parsing and formatting pass to the NumberFormat overload for the concrete
 * type, and float is parsed as a double and then narrowed.
 */
using System;
using System.Globalization;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 基本の数値型 (int、long、float、double、decimal) の情報。整数と decimal の無効値は最小値、
	/// 浮動小数点数の無効値は NaN です。
	/// </summary>
	[Serializable]
	public class OperationInfoNumber<T> : OperationInfoComparable<T>
		where T : struct, IComparable<T>, IConvertible
	{
		/// <summary>
		/// True for double and float: it picks NaN over MinValue as the invalid value and lets real
		/// constants skip truncation.
		/// </summary>
		private static readonly bool __is_real = typeof(T) == typeof(double) || typeof(T) == typeof(float);
		// double と decimal は値を再現できる最短の表記です。
		private static readonly NumberFormat __exact = new NumberFormat(NumberFormatInfo.InvariantInfo, ExtendedNumberStyles.Float);

		public override T ConstInt(int value)
		{
			return (T)Convert.ChangeType(value, typeof(T));
		}

		public override T ConstReal(double value)
		{
			// 整数型は丸めずに切り捨てます。無限大と NaN は整数にならないので無効値です。
			if (__is_real)
				return (T)Convert.ChangeType(value, typeof(T));
			if (double.IsNaN(value) || double.IsInfinity(value))
				return ConstInvalid();
			// decimal keeps the fraction through a direct cast; the other integer types truncate
			// first, so 2.9 becomes 2 and -2.9 becomes -2.
			return typeof(T) == typeof(decimal) ? (T)(object)(decimal)value : (T)Convert.ChangeType(Math.Truncate(value), typeof(T));
		}

		public override T ConstInvalid()
		{
			// Reads T's public static NaN or MinValue field; decimal is not counted as real, so it
			// gets MinValue.
			return (T)typeof(T).GetField(__is_real ? "NaN" : "MinValue").GetValue(null);
		}

		public override bool IsSameValue(T value, int compareValue)
		{
			// The value is widened to double before the comparison, so 3.0 equals 3 for every
			// numeric T.
			return value.ToDouble(null) == compareValue;
		}

		public override bool IsValid(T value)
		{
			// Real types test for NaN, because NaN never equals itself; the other types compare
			// with MinValue.
			return __is_real ? !double.IsNaN(value.ToDouble(null)) : !value.Equals(ConstInvalid());
		}

		public override bool IsParseDefined
		{
			get { return true; }
		}

		public override bool TryParse(string s, NumberFormat format, out T result)
		{
			format = format ?? InputFormat;
			object value;
			bool ret;
			if (typeof(T) == typeof(int)) { ret = format.TryParse(s, out int v); value = v; }
			else if (typeof(T) == typeof(long)) { ret = format.TryParse(s, out long v); value = v; }
			else if (typeof(T) == typeof(decimal)) { ret = format.TryParse(s, out decimal v); value = v; }
			else { ret = format.TryParse(s, out double v); value = typeof(T) == typeof(float) ? (object)(float)v : v; }
			result = ret ? (T)value : ConstInvalid();
			return ret;
		}

		public override string ToString(T value, NumberFormat format)
		{
			format = format ?? OutputFormat;
			switch ((object)value)
			{
				case int v: return format.ToString(v);
				case long v: return format.ToString(v);
				case decimal v: return format.ToString(v);
				case float v: return format.ToString(v);
				// Of the listed types, only double is left, so the default case prints the value
				// as a double.
				default: return format.ToString(value.ToDouble(null));
			}
		}

		public override NumberFormat OutputFormat
		{
			get
			{
				if (typeof(T) == typeof(int) || typeof(T) == typeof(long)) return NumberFormats.DefaultInt;
				if (typeof(T) == typeof(float)) return NumberFormats.DefaultFloat;
				// double and decimal use the shared invariant Float format.
				return __exact;
			}
		}
	}
}
