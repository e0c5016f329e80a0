/*
 * The writable counterpart of VectorFunction: reads, writes and the dimension all go through
 * caller-supplied delegates. The Fix flag is always cleared from its type.
 */
using PelsaVan.Collections.Generic;
using System;

namespace PelsaVan.Numerics
{
	internal sealed class VectorFunctionAssignable<T> : VectorAssignable<T>
	{
		private readonly Func<int> _dim;
		private readonly Func<int, T> _getter;
		private readonly Action<int, T> _setter;


		internal VectorFunctionAssignable(Func<int> dim, Func<int, T> getter, Action<int, T> setter, TensorTypes type)
			: base(type & ~TensorTypes.Fix)
		{
			Checker.ArgumentNotNull(dim, 2);
			Checker.ArgumentNotNull(getter, 2);
			Checker.ArgumentNotNull(setter, 2);
			_dim = dim;
			_getter = getter;
			_setter = setter;
		}




		public sealed override int Dim
		{
			get { return _dim(); }
		}

		protected sealed override T GetItemCore(int i)
		{
			return _getter(i);
		}

		protected sealed override void SetItemCore(T value, int i)
		{
			// The setter takes the index first and the value second, the reverse of SetItemCore's
			// parameter order.
			_setter(i, value);
		}
	}
}
