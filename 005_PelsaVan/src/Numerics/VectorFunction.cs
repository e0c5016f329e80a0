/*
 * A read-only vector whose size and elements come from delegates on each access. The Fix flag is
 * always added to its type.
 */
using PelsaVan.Collections.Generic;
using System;

namespace PelsaVan.Numerics
{
	internal class VectorFunction<T> : Vector<T>
	{
		private readonly Func<int> _dim;
		private readonly Func<int, T> _getter;


		internal VectorFunction(Func<int> dim, Func<int, T> getter, TensorTypes type)
			: base(type | TensorTypes.Fix)
		{
			Checker.ArgumentNotNull(dim, 2);
			Checker.ArgumentNotNull(getter, 2);
			_dim = dim;
			_getter = getter;
		}




		public sealed override int Dim
		{
			// The dimension is evaluated again on each read, so it follows whatever the delegate
			// reports.
			get { return _dim(); }
		}

		protected sealed override T GetItemCore(int i)
		{
			return _getter(i);
		}
	}
}
