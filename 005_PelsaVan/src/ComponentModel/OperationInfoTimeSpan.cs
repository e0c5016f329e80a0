/*
 * TimeSpan operations in which numeric constants mean seconds and TimeSpan.MinValue marks an
 * invalid value. Text is parsed with invariant-culture TimeSpan.TryParse. It is written as
 * [d.]hh:mm:ss with a leading minus for negatives, and passed through format.Align when a format
 * is given.
 */
using System;
using System.Globalization;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 時間の長さの情報。数値の定数は秒数で、文字列は秒未満を省いた [日.]時:分:秒 です。
	/// </summary>
	[Serializable]
	public class OperationInfoTimeSpan : OperationInfoComparable<TimeSpan>
	{
		public new static OperationInfoTimeSpan Info
		{
			get { return OperationInfo<TimeSpan>.Info as OperationInfoTimeSpan; }
		}

		public static string ToString(TimeSpan value)
		{
			// The custom format drops fractions and prints no sign, so the minus is added
			// separately; minus 90 seconds gives "-00:01:30".
			var text = value.ToString(value.Days != 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss", CultureInfo.InvariantCulture);
			return value < TimeSpan.Zero ? "-" + text : text;
		}

		public override TimeSpan ConstInt(int value)
		{
			return TimeSpan.FromSeconds(value);
		}

		public override TimeSpan ConstReal(double value)
		{
			// NaN maps to the invalid value, since FromSeconds throws on NaN.
			return double.IsNaN(value) ? ConstInvalid() : TimeSpan.FromSeconds(value);
		}

		public override TimeSpan ConstInvalid()
		{
			return TimeSpan.MinValue;
		}

		public override bool IsSameValue(TimeSpan value, int compareValue)
		{
			return value == TimeSpan.FromSeconds(compareValue);
		}

		public override bool IsValid(TimeSpan value)
		{
			// Only MinValue is invalid, so any other duration, negative ones included, counts as
			// valid.
			return value != TimeSpan.MinValue;
		}

		public override bool IsParseDefined
		{
			get { return true; }
		}

		public override bool TryParse(string s, NumberFormat format, out TimeSpan result)
		{
			// A null string stays null through ?. and fails the parse, which sets result to the
			// invalid value.
			if (TimeSpan.TryParse(s?.Trim(), CultureInfo.InvariantCulture, out result))
				return true;
			result = ConstInvalid();
			return false;
		}

		public override string ToString(TimeSpan value, NumberFormat format)
		{
			return null == format ? ToString(value) : format.Align(ToString(value));
		}
	}
}
