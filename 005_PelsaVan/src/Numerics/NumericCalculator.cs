/*
 * Does complex addition, multiplication, negation and reciprocal part by part. It takes the
 * arithmetic on T from OperationInfoComplex's BaseOperation and builds each result with its
 * ComplexInfo.ConstComplex.
 */
using System;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 数値型に共通する計算を行います。
	/// </summary>
	public static class NumericCalculator
	{
		/// <summary>
		/// 複素数の四則演算。
		/// </summary>
		public static class ForComplex<TComplex, T>
			where TComplex : Complex<TComplex, T>
			where T : IComparable<T>, IEquatable<T>
		{
			public static TComplex Add(TComplex a, TComplex b)
			{
				var info = OperationInfoComplex<TComplex, T>.BaseOperation;
				return OperationInfoComplex<TComplex, T>.ComplexInfo.ConstComplex(info.Add(a.Real, b.Real), info.Add(a.Imaginary, b.Imaginary));
			}

			// (a+bi)(c+di) = (ac-bd) + (ad+bc)i
			public static TComplex Multiply(TComplex a, TComplex b)
			{
				var info = OperationInfoComplex<TComplex, T>.BaseOperation;
				var add = info.Add;
				var mul = info.Multiply;
				// For (1+2i)(3+4i) the real part is 1·3 − 2·4 = −5 and the imaginary part is 1·4 +
				// 2·3 = 10, with the subtraction done as adding a negation.
				var real = add(mul(a.Real, b.Real), info.Negate(mul(a.Imaginary, b.Imaginary)));
				var image = add(mul(a.Real, b.Imaginary), mul(a.Imaginary, b.Real));
				return OperationInfoComplex<TComplex, T>.ComplexInfo.ConstComplex(real, image);
			}

			public static TComplex Negate(TComplex a)
			{
				var info = OperationInfoComplex<TComplex, T>.BaseOperation;
				return OperationInfoComplex<TComplex, T>.ComplexInfo.ConstComplex(info.Negate(a.Real), info.Negate(a.Imaginary));
			}

			// 1/(a+bi) = (a-bi)/(a^2+b^2)
			public static TComplex Reciprocal(TComplex a)
			{
				var info = OperationInfoComplex<TComplex, T>.BaseOperation;
				var mul = info.Multiply;
				// The norm is a²+b², so for 3+4i it is 25 and the result is 3/25 − 4/25 i. The
				// input must not be zero.
				var norm = info.Add(mul(a.Real, a.Real), mul(a.Imaginary, a.Imaginary));
				return OperationInfoComplex<TComplex, T>.ComplexInfo.ConstComplex(info.Divide(a.Real, norm), info.Negate(info.Divide(a.Imaginary, norm)));
			}
		}
	}
}
