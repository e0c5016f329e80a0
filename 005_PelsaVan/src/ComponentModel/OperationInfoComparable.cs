/*
 * Orders values of T with Comparer<T>.Default, so T's own IComparable<T> or IComparable
 * implementation decides Compare.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 値の順序を型の既定の比較 (IComparable) で決める情報。
	/// </summary>
	[Serializable]
	public abstract class OperationInfoComparable<T> : OperationInfo<T>
	{
		public override int Compare(T x, T y)
		{
			return Comparer<T>.Default.Compare(x, y);
		}
	}
}
