/*
 * Gives self-typed numbers the +, -, *, / and unary minus operators, built only on Add, Multiply,
 * ToMinus and ToInverse. Subtraction adds the negation and division multiplies by the inverse.
 * Equality and ordering also come from these methods plus the registered OperationInfo.
 */
using System;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 四則演算の演算子を提供する数値の基本クラスです。
	/// </summary>
	/// <typeparam name="TNumeric">自身の型。</typeparam>
	[Serializable]
	public abstract class NumericOperator<TNumeric> : INumeric<TNumeric>, IComparable<TNumeric>, IEquatable<TNumeric>
		where TNumeric : NumericOperator<TNumeric>
	{
		public abstract TNumeric Cast { get; }
		public abstract TNumeric Add(TNumeric value);
		public abstract TNumeric Multiply(TNumeric value);
		public abstract TNumeric ToMinus();
		public abstract TNumeric ToInverse();

		/// <summary>
		/// 差が0とみなせるときに0を返します。大小の定義されない型では、文字列表現の順で並べます。
		/// </summary>
		public virtual int CompareTo(TNumeric other)
		{
			// A null other sorts below this value.
			if (other == null) return 1;
			// Two values count as equal when the registered info judges their difference to be
			// zero. Otherwise the order is the ordinal order of their ToString texts, so 10 sorts
			// before 9.
			if (OperationInfo<TNumeric>.Info.IsSameValue(Add(other.ToMinus()), 0)) return 0;
			return string.CompareOrdinal(ToString(), other.ToString());
		}

		public virtual bool Equals(TNumeric other)
		{
			return CompareTo(other) == 0;
		}

		public override bool Equals(object obj)
		{
			// Anything that is not a TNumeric, including null, is unequal.
			var other = obj as TNumeric;
			return other != null && Equals(other);
		}

		public static TNumeric operator +(NumericOperator<TNumeric> left, NumericOperator<TNumeric> right)
		{ return left.Add(right.Cast); }

		public static TNumeric operator -(NumericOperator<TNumeric> left, NumericOperator<TNumeric> right)
		{ return left.Add(right.ToMinus()); }

		public static TNumeric operator *(NumericOperator<TNumeric> left, NumericOperator<TNumeric> right)
		{ return left.Multiply(right.Cast); }

		public static TNumeric operator /(NumericOperator<TNumeric> left, NumericOperator<TNumeric> right)
		{ return left.Multiply(right.ToInverse()); }

		public static TNumeric operator -(NumericOperator<TNumeric> value)
		{ return value.ToMinus(); }
	}
}
