/*
 * Supplies operation info for Formula<T>. Each constant is made by asking T's registered info for
 * a scalar and wrapping it with Formulation.Value. A formula equals an integer only when its
 * expression is a ConstantExpression whose value T's info accepts as that integer.
 */
using PelsaVan;
using PelsaVan.ComponentModel;
using System;
using System.Linq.Expressions;
using PelsaVan.Numerics;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoFormula<T> : OperationInfoComparable<Formula<T>>
	{
		/// <summary>
		/// Runs InformationItemSet on every read before returning the registered info.
		/// </summary>
		public new static OperationInfoFormula<T> Info { get { InformationItemSet(); return OperationInfo<Formula<T>>.Info as OperationInfoFormula<T>; } }

		public new static void InformationItemSet()
		{
			OperationInfo<Formula<T>>.InformationItemSet<OperationInfoFormula<T>>();
		}

		Formula<T> Const(Func<OperationInfo<T>, T> value)
		{
			// IfNotNull is given null as its fallback, so with no info for T every constant is
			// null.
			var ret = OperationInfo<T>.Info.Cash().IfNotNull(info => Formulation.Value(value.Invoke(info)), null);
			return ret;
		}

		public sealed override Formula<T> ConstInt(int value)
		{
			return Const(info => info.ConstInt(value));
		}

		public sealed override Formula<T> ConstReal(double value)
		{
			return Const(info => info.ConstReal(value));
		}

		public sealed override Formula<T> ConstInvalid()
		{
			return Const(info => info.ConstInvalid());
		}

		public sealed override bool IsSameValue(Formula<T> value, int compareValue)
		{
			// A formula whose expression is not a constant, or a missing info for T, gives false.
			var ret = OperationInfo<T>.Info.Cash().IfNotNull(
				info => (value.Expression as ConstantExpression).Cash().IfNotNull(
					const_ex => info.IsSameValue((T)const_ex.Value, compareValue), false), false);
			return ret;
		}

		public sealed override bool IsValid(Formula<T> value)
		{
			// Every non-null formula counts as valid; the object cast makes the null test ignore
			// any overloaded operator.
			var ret = null != (object)value;
			return ret;
		}
	}
}
