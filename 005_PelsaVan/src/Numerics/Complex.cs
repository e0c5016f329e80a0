/*
 * Defines an immutable complex number whose real and imaginary parts are of a generic numeric type
 * T. All arithmetic on T goes through the OperationInfo<T> object returned by GetBaseInfo. New
 * TComplex values are built by the OperationInfoComplex factory returned by GetInfo. Add,
 * Multiply, negation and reciprocal go to NumericCalculator.ForComplex. Ln, Exp, Sin, Acos and Pow
 * are computed here from the polar form (Phase, Magnitude) or from the rectangular parts. The
 * implicit operators turn plain numbers and T values into complex values through the same factory.
 */
using System;
using PelsaVan;
using PelsaVan.Numerics.TensorModel;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 注：TComplex型に整数型の変数を代入しないように
	/// </summary>
	[Serializable]
	public abstract class Complex<TComplex, T>
		: FunctionalCalculableOperator<TComplex>
		, IFormattable
		where TComplex : Complex<TComplex, T>
		where T : IComparable<T>, IEquatable<T>
	{
		#region プロパティ
		public static readonly TComplex Invalid = GetInfo().ConstInvalid();
		public static readonly TComplex I = GetInfo().ConstComplex(GetBaseInfo().ConstInt(0), GetBaseInfo().ConstInt(1));

		private readonly T _real;
		private readonly T _image;
		#endregion
		public Complex(T real, T image)
		{
			_real = real;
			_image = image;
		}

		#region static
		private static OperationInfo<T> GetBaseInfo()
		{
			return OperationInfoComplex<TComplex, T>.BaseOperation;
		}
		private static OperationInfoComplex<TComplex, T> GetInfo()
		{
			return OperationInfoComplex<TComplex, T>.ComplexInfo;
		}
		#endregion
		#region プロパティ
		public T Real
		{
			get { return _real; }
		}
		public T Imaginary
		{
			get { return _image; }
		}
		
		public T Phase
		{
			// The full angle in (-pi, pi]: the left half-plane is shifted by pi from atan.
			get
			{
				// Each part is compared with zero once, and the signs pick the branch. Dividing
				// Imaginary by Real only happens after the Real == 0 case has returned, so the
				// division never has a zero denominator.
				var info = GetBaseInfo();
				var zero = info.ConstInt(0);
				var real_sign = info.Compare(Real, zero);
				var image_sign = info.Compare(Imaginary, zero);
				// On the imaginary axis atan cannot be used, so the result is +pi/2 or -pi/2
				// directly. The origin 0 + 0i gives zero.
				if (real_sign == 0)
					return image_sign == 0 ? zero : info.ConstReal(image_sign > 0 ? Math.PI / 2 : -Math.PI / 2);
				var atan = info.Atan(info.Divide(Imaginary, Real));
				if (real_sign > 0)
					return atan;
				// For example, -1 + 1i gives atan(1 / -1) = -pi/4. Real is negative and Imaginary
				// is positive, so pi is added, which gives 3pi/4. On the negative real axis
				// Imaginary is 0, so pi is added and the result is pi.
				return info.Add(atan, info.ConstReal(image_sign < 0 ? -Math.PI : Math.PI));
			}
		}

		/// <summary>
		/// The result is sqrt(Real² + Imaginary²); for 3 + 4i this is sqrt(9 + 16) = 5.
		/// </summary>
		public T Magnitude
		{
            get
            {
                var multiply = GetBaseInfo().Multiply;
                return GetBaseInfo().Sqrt(GetBaseInfo().Add(multiply(Real, Real), multiply(Imaginary, Imaginary)));
            }
		}
		/// <summary>
		/// Uses the polar form: the angle is multiplied by power and the magnitude is raised to
		/// power. For example, i with power 2 has angle pi/2 * 2 = pi and magnitude 1^2 = 1, so
		/// FromArg gives cos pi + i sin pi = -1.
		/// </summary>
		public TComplex Pow(T power)
		{
			return FromArg(GetBaseInfo().Multiply(Phase, power), GetBaseInfo().Power(Magnitude, power));
		}
		#endregion


		#region static
		/// <summary>
		/// Builds a point on the unit circle: cos arg + i sin arg.
		/// </summary>
		public static TComplex FromArg(T arg)
		{
			return FromArg(arg, GetBaseInfo().ConstInt(1));
		}
		/// <summary>
		/// Converts polar to rectangular form: (abs·cos arg, abs·sin arg).
		/// </summary>
		public static TComplex FromArg(T arg, T abs)
		{
			var multiply = GetBaseInfo().Multiply;
			var answer = GetInfo().ConstComplex(multiply(GetBaseInfo().Cos(arg), abs), multiply(GetBaseInfo().Sin(arg), abs));

			return answer;
		}

		#region Object-Conatant
		/// <summary>
		/// Cast is this instance typed as TComplex; the component-wise work is done by
		/// NumericCalculator.ForComplex.
		/// </summary>
		public sealed override TComplex Add(TComplex value)
		{
			var answer = NumericCalculator.ForComplex<TComplex, T>.Add(Cast, value);


			return answer;
		}
		public sealed override TComplex Multiply(TComplex value)
		{
			var answer = NumericCalculator.ForComplex<TComplex, T>.Multiply(Cast, value);

			return answer;
		}
		public sealed override TComplex ToMinus()
		{
			var answer = NumericCalculator.ForComplex<TComplex, T>.Negate(Cast);

			return answer;
		}
		public sealed override TComplex ToInverse()
		{
			var answer = NumericCalculator.ForComplex<TComplex, T>.Reciprocal(Cast);

			return answer;
		}
		#endregion
		#endregion

		#region Object-Functional
		public sealed override TComplex Ln()
		{
			// ln z = ln|z| + i*phase (principal value).
			return GetInfo().ConstComplex(GetBaseInfo().Ln(Magnitude), Phase);
		}
		public sealed override TComplex Exp()
		{
			// e^(a+bi) = e^a (cos b + i sin b). The real factor e^a is turned into a complex value
			// by the implicit conversion from T, and then multiplied with the unit-circle value.
			return GetInfo().ConstComplex(GetBaseInfo().Cos(_image), GetBaseInfo().Sin(_image)) * (Complex<TComplex, T>)GetBaseInfo().Exp(_real);
		}
		public sealed override TComplex Sin()
		{
			// sin(a+bi) = sin a cosh b + i cos a sinh b
			var info = GetBaseInfo();
			return GetInfo().ConstComplex(info.Multiply(info.Sin(_real), info.Cosh(_image)), info.Multiply(info.Cos(_real), info.Sinh(_image)));
		}
		

		public sealed override TComplex Acos()
		{
			// acos z = -i ln(z + i sqrt(1 - z^2))
			var root = (GetInfo().ConstInt(1) - Cast * Cast).Pow(GetBaseInfo().ConstReal(0.5));
			var log = (Cast + I * root).Ln();
			// Multiplying log = x + yi by -i gives y - xi, so the real part is log.Imaginary and
			// the imaginary part is -log.Real.
			return GetInfo().ConstComplex(log.Imaginary, GetBaseInfo().Negate(log.Real));
		}
		#endregion

		#region Object

		public override int GetHashCode()
		{
			return _real.GetHashCode() ^ _image.GetHashCode();
		}

		public sealed override string ToString()
		{
			return ToString(NumberFormats.DefaultFloat);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			string answer;

			// A NumberFormat is looked up from the provider for typeof(TComplex). If the provider
			// is null, DefaultFloat is used. If the provider supplies something that is not a
			// NumberFormat, the as-cast yields null.
			answer = ToString(formatProvider == null ? NumberFormats.DefaultFloat : formatProvider.GetFormat(typeof(TComplex)) as NumberFormat, null, null);

			return answer;
		}

		public virtual string ToString(NumberFormat format)
		{
			// 数値を実数と虚数にフィルタリング(指数表示)する
			var answer = this.ToString(format, null, null);

			return answer;
		}
		#endregion

		#region 専用オペレータ
		/// <summary>
		/// A decimal is first converted to double, so digits beyond double precision are lost.
		/// </summary>
		public static implicit operator Complex<TComplex, T>(decimal value)
		{
			return (Complex<TComplex, T>)GetInfo().ConstReal(OperationInfoConverter.ToDouble(value));
		}
		public static implicit operator Complex<TComplex, T>(double value)
		{
			return (Complex<TComplex, T>)GetInfo().ConstReal(value);
		}
		public static implicit operator Complex<TComplex, T>(long value)
		{
			return (Complex<TComplex, T>)GetInfo().ConstReal(value);
		}
		/// <summary>
		/// A single T becomes the real part; the one-argument ConstComplex factory supplies the
		/// imaginary part.
		/// </summary>
		public static implicit operator Complex<TComplex, T>(T value)
		{
			return (Complex<TComplex, T>)GetInfo().ConstComplex(value);
		}
		#endregion
	}
}
