/*
 * Base for numeric types that are collections of T. Each constant is a single scalar of T, made by
 * the element's operation info and handed to the abstract Const. IsSameValue asks whether the
 * collection as a whole equals an integer, element by element.
 */
using PelsaVan;
using PelsaVan.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics;

namespace PelsaVan.ComponentModel
{
	public abstract class OperationInfoItems<TItems, T> : OperationInfoComparable<TItems>
		where TItems : class, IEnumerable<T>, INumeric<TItems>
	{
		public abstract TItems Const(T value);

		public sealed override TItems ConstInt(int value)
		{
			TItems ret = Const(OperationInfo.ConstInt<T>(value));
			return ret;
		}

		public sealed override TItems ConstReal(double value)
		{
			TItems ret = Const(OperationInfo.ConstReal<T>(value));
			return ret;
		}

		public sealed override TItems ConstInvalid()
		{
			TItems ret = Const(OperationInfo.ConstInvalid<T>());
			return ret;
		}

		/// <exception cref="ArgumentNullException"/>
		public sealed override bool IsSameValue(TItems value, int compareValue)
		{
			Checker.ArgumentNotNull(value, 1, null);
			var valueinfo = OperationInfo.Info<T>();
			// Holds only if every element matches, so an empty collection gives true.
			bool ret = value.All(v => valueinfo.IsSameValue(v, compareValue));
			return ret;
		}
	}
}
