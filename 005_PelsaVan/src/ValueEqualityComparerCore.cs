/*
 * Builds an equality comparer that also orders, from one EqualityComparison supplied by
 * subclasses: Equals calls it directly, Compare goes through its Compare extension, and the
 * untyped IComparer member casts both arguments to T.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace PelsaVan
{
	[Serializable]
	internal abstract class ValueEqualityComparerCore<T> : EqualityComparer<T>, IComparer, IComparer<T> {
		protected abstract EqualityComparison<T> ComparisonCore { get; }
		[EditorBrowsable(EditorBrowsableState.Never)] public static new bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		[EditorBrowsable(EditorBrowsableState.Never)] public static new bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }
		/// <summary>
		/// Sealed, so subclasses cannot redefine equality or hashing of the comparer object itself.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)] public sealed override bool Equals(object obj) { return base.Equals(obj); }
		[EditorBrowsable(EditorBrowsableState.Never)] public sealed override int GetHashCode() { return base.GetHashCode(); }
		internal EqualityComparison<T> Comparison { get { return ComparisonCore; } }
		public sealed override bool Equals(T x, T y) { return ComparisonCore(x, y); }
		/// <summary>
		/// A null obj of a reference type makes this throw NullReferenceException; subclasses may
		/// override it.
		/// </summary>
		public override int GetHashCode(T obj) { return obj.GetHashCode(); }
		public virtual int Compare(T x, T y) { return ComparisonCore.Compare(x, y); }
	/*** Interface Methods ***/
		int IComparer.Compare(object x, object y) { return Compare((T)x, (T)y); }
	}
}
