/*
 * Groups static helpers that other code can pass as method groups: getters for KeyValuePair and
 * Tuple members, decimal conversions, and string parsing and formatting. To tries the parser of
 * OperationInfo<T>.Info first, then enum parsing, then ParseCore. ToString hands everything to
 * ToStringCore. FundamentalUnaryFunctions values map to the Ln and Exp delegates of that same
 * OperationInfo<T>.Info.
 */
using System;
using System.Collections.Generic;
using PelsaVan.Text;

namespace PelsaVan
{
	/// <summary>
	/// <see cref="OperationInfo{T}"/> による文字列との変換と、直列化できる静的な取り出しメソッド。
	/// </summary>
	public static class OperationInfoConverter
	{
		#region Getter
		/// <summary>
		/// Each getter is a plain static method, so it can be handed to code that wants a delegate,
		/// for example Select(KeyGetter) over a dictionary's pairs.
		/// </summary>
		public static TKey KeyGetter<TKey, TValue>(KeyValuePair<TKey, TValue> pair) { return pair.Key; }
		public static TValue ValueGetter<TKey, TValue>(KeyValuePair<TKey, TValue> pair) { return pair.Value; }
		public static T1 Item1Getter<T1, T2>(Tuple<T1, T2> tuple) { return tuple.Item1; }
		public static T2 Item2Getter<T1, T2>(Tuple<T1, T2> tuple) { return tuple.Item2; }
		public static T1 Item1Getter<T1, T2, T3>(Tuple<T1, T2, T3> tuple) { return tuple.Item1; }
		public static T2 Item2Getter<T1, T2, T3>(Tuple<T1, T2, T3> tuple) { return tuple.Item2; }
		public static T3 Item3Getter<T1, T2, T3>(Tuple<T1, T2, T3> tuple) { return tuple.Item3; }
		public static T1 Item1Getter<T1, T2, T3, T4>(Tuple<T1, T2, T3, T4> tuple) { return tuple.Item1; }
		public static T2 Item2Getter<T1, T2, T3, T4>(Tuple<T1, T2, T3, T4> tuple) { return tuple.Item2; }
		public static T3 Item3Getter<T1, T2, T3, T4>(Tuple<T1, T2, T3, T4> tuple) { return tuple.Item3; }
		public static T4 Item4Getter<T1, T2, T3, T4>(Tuple<T1, T2, T3, T4> tuple) { return tuple.Item4; }
		#endregion

		#region Number
		/// <summary>
		/// 最も近い整数に丸めます (中間は偶数)。
		/// </summary>
		public static int ToInt(decimal value) { return Convert.ToInt32(value); }
		/// <summary>
		/// The explicit cast keeps only what a double can hold, so decimals with more than about 15
		/// to 17 significant digits lose their last digits.
		/// </summary>
		public static double ToDouble(decimal value) { return (double)value; }
		#endregion

		#region Function
		/// <summary>
		/// 関数の委譲。恒等関数 (Plus) は null です。
		/// </summary>
		public static Func<T, T> ToDelegate<T>(this FundamentalUnaryFunctions function)
		{
			// Only the Logarithmic bit is tested. Any value with that bit set yields Ln, and every
			// other value, Plus included, yields null.
			return (function & FundamentalUnaryFunctions.Logarithmic) != 0 ? OperationInfo<T>.Info.Ln : null;
		}

		public static Func<T, T> ToInverseDelegate<T>(this FundamentalUnaryFunctions function)
		{
			return (function & FundamentalUnaryFunctions.Logarithmic) != 0 ? OperationInfo<T>.Info.Exp : null;
		}
		#endregion

		#region String
		/// <summary>
		/// 型の情報で解析します。情報のない型は列挙型の名前、文字列そのもの、型の TypeConverter の順に試します。
		/// 解析できなければ @default です。
		/// </summary>
		public static T To<T>(string text, T @default = default(T), NumberFormat format = null)
		{
			// A null text on the enum path raises ArgumentNullException, which derives from
			// ArgumentException, so the handler below turns it into @default as well.
			var info = OperationInfo<T>.Info;
			if (null != info && info.IsParseDefined)
				return info.ToValue(text, @default, format);
			if (typeof(T).IsEnum)
			{
				try { return (T)Enum.Parse(typeof(T), text, true); }
				catch (ArgumentException) { return @default; }
				catch (OverflowException) { return @default; }
			}
			return (T)OperationInfo.ParseCore<T>(text, @default);
		}

		public static bool TryParse<T>(string text, out T result)
		{
			var info = OperationInfo<T>.Info;
			// Unlike To, this does not try enums or other types without parse info; they report
			// false with default(T).
			if (null != info && info.IsParseDefined)
				return info.TryParse(text, info.InputFormat, out result);
			result = default(T);
			return false;
		}

		/// <summary>
		/// format が null なら型の出力書式です。情報のない型は ToString() (null は空文字列) です。
		/// </summary>
		public static string ToString<T>(T value, NumberFormat format)
		{
			return OperationInfo.ToStringCore(value, format);
		}

		/// <summary>
		/// 情報のある型だけを文字列にし、ほかは null です。
		/// </summary>
		public static string ToStringOrNull<T>(T value)
		{
			var info = OperationInfo<T>.Info;
			return null == info ? null : info.ToString(value, info.OutputFormat);
		}

		/// <summary>
		/// 文字列を幅 length に配置で揃えます。長すぎる文字列は切り詰めて末尾を overflowMark にします。
		/// </summary>
		public static string ToString(string text, int length, TextAlignment alignment, string overflowMark)
		{
			return alignment.AlignText(text, length, overflowMark);
		}
		#endregion
	}
}
