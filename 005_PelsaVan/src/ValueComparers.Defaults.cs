using System;
using System.Collections.Generic;

namespace PelsaVan
{
	public static partial class ValueComparers
	{
		/// <exception cref="ArgumentNullException"/>
		public static IComparer<T> Comparer<T, T1, T2>(IComparer<T1> comparer1, IComparer<T2> comparer2, Func<T, T1> selector1, Func<T, T2> selector2)
		{
			return Comparer<T, T1, T2>(comparer1, comparer2, comparisonSelector1: selector1, comparisonSelector2: selector2);
		}

		/// <summary>
		/// The default comparison of T, bound to a public static method so it can be serialized.
		/// </summary>
		public static Comparison<T> Comparison<T>()
		{
			return Defaults<T>.Compare;
		}

		/// <summary>
		/// The default equality of T, bound to a public static method so it can be serialized.
		/// </summary>
		public static EqualityComparison<T> EqualityComparison<T>()
		{
			return Defaults<T>.Equal;
		}

		public static class Defaults<T>
		{
			public static int Compare(T x, T y)
			{
				return System.Collections.Generic.Comparer<T>.Default.Compare(x, y);
			}

			public static bool Equal(T x, T y)
			{
				return System.Collections.Generic.EqualityComparer<T>.Default.Equals(x, y);
			}
		}
	}
}
