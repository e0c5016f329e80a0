/*
 * Double operations: constants convert directly, Info casts the shared double instance to this
 * class, and MayEquals compares within an absolute or relative tolerance.
 */
using System;

namespace PelsaVan.ComponentModel
{
	[Serializable]
	public class OperationInfoDouble : OperationInfoNumber<double>
	{
		public new static OperationInfoDouble Info
		{
			get { return OperationInfo<double>.Info as OperationInfoDouble; }
		}

		public override double ConstInt(int value)
		{
			return value;
		}

		public override double ConstReal(double value)
		{
			return value;
		}

		/// <summary>
		/// 差が tolerance 以下、または大きい方の絶対値に対する差が tolerance 以下なら等しいとみなします。
		/// </summary>
		public bool MayEquals(double a, double b, double tolerance = 1e-10)
		{
			var diff = Math.Abs(a - b);
			// With the default tolerance, 1e6 and 1e6+1e-5 match through the relative test,
			// because 1e-10 times 1e6 is 1e-4.
			return a == b || diff <= tolerance || diff <= tolerance * Math.Max(Math.Abs(a), Math.Abs(b));
		}
	}
}
