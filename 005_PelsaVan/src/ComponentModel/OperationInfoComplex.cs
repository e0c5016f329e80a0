/*
 * Provides the numeric operations for complex types by sending each one to the operation info of
 * the component type T. The static constructor looks up that info once and stores it. Constants
 * are built by converting a scalar through T's info and passing it to the abstract two-part
 * ConstComplex. The closed subclass implements ConstComplex with the Complex<T> constructor.
 * Parsing and formatting go to static helpers on the non-generic OperationInfoComplex.
 */
using PelsaVan;
using PelsaVan.ComponentModel;
using System;
using PelsaVan.Numerics;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	public abstract class OperationInfoComplex<TComplex, T> : OperationInfoComparable<TComplex>
		where TComplex : Complex<TComplex, T>
		where T : IComparable<T>, IEquatable<T>
	{
		/// <exception cref="ArgumentNullException"/>
		static OperationInfoComplex()
		{
			// If no info is registered for T, the check throws inside a static constructor, so the
			// first use of this type fails with a TypeInitializationException.
			__base_operation = OperationInfo.Info<T>();
			Checker.NotNull(__base_operation, 1, null);
		}

		static OperationInfo<T> __base_operation;

		public static OperationInfo<T> BaseOperation { get { return __base_operation; } }

		/// <summary>
		/// Returns null when the info registered for TComplex is some other kind, because of the
		/// as-cast.
		/// </summary>
		public static OperationInfoComplex<TComplex, T> ComplexInfo { get { return OperationInfo<TComplex>.Info as OperationInfoComplex<TComplex, T>; } }

		#region Type Describe

		public abstract TComplex ConstComplex(T real, T image);

		public TComplex ConstComplex(T real)
		{
			// The imaginary part is T's own zero, taken from the base info's ConstReal(0).
			return ConstComplex(real, BaseOperation.ConstReal(0));
		}

		public override TComplex ConstInt(int value)
		{
			return ConstComplex(BaseOperation.ConstInt(value));
		}

		public override TComplex ConstReal(double value)
		{
			return ConstComplex(BaseOperation.ConstReal(value));
		}

		public override TComplex ConstInvalid()
		{
			// Both parts are set invalid, so IsValid rejects the result whichever part is checked.
			return ConstComplex(BaseOperation.ConstInvalid(), BaseOperation.ConstInvalid());
		}

		public override bool IsSameValue(TComplex value, int compareValue)
		{
			// Matches only a purely real value: 3+0i against 3 gives true, while 3+1i gives false
			// because the imaginary part must equal 0.
			bool ret = BaseOperation.IsSameValue(value.Real, compareValue) && BaseOperation.IsSameValue(value.Imaginary, 0);
			return ret;
		}

		public override bool IsValid(TComplex value)
		{
			// A complex value is valid only when both its real and imaginary parts pass T's own
			// check.
			bool ret = BaseOperation.IsValid(value.Real) && BaseOperation.IsValid(value.Imaginary);
			return ret;
		}

		public override bool IsParseDefined
		{
			get { return OperationInfo.IsParseDefined<T>(); }
		}

		public override bool TryParse(string s, NumberFormat format, out TComplex result)
		{
			var baseInfo = OperationInfo.Info<T>();
			T real, image;
			// On success the parsed parts become a new complex value; on failure the out result is
			// default(TComplex).
			if (OperationInfoComplex.TryParse(s, format, baseInfo, out real, out image))
			{
				result = ConstComplex(real, image);
				return true;
			}
			result = default(TComplex);
			return false;
		}

		public override string ToString(TComplex value, NumberFormat format)
		{
			var baseInfo = OperationInfo.Info<T>();
			return OperationInfoComplex.ToString(value.Real, value.Imaginary, format, baseInfo);
		}

		#endregion
	}

	/// <exception cref="ArgumentNullException"/>
	public class OperationInfoComplex<T> : OperationInfoComplex<Complex<T>, T> where T : IComparable<T>, IEquatable<T>
	{
		/// <exception cref="ArgumentNullException"/>
		public new static void InformationItemSet()
		{
			// Replaces whatever info is stored for Complex<T> with a new instance of this class.
			StaticInstance<OperationInfo<Complex<T>>>.ItemCore = new OperationInfoComplex<T>();
		}

		public override Complex<T> ConstComplex(T real, T image)
		{
			return new Complex<T>(real, image);
		}
	}
}
