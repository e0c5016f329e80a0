/*
 * Builds an ordering and equality comparer from one Comparison supplied by subclasses: Compare
 * calls it directly, Equals goes through its CompareEquals extension, and the untyped
 * IEqualityComparer members cast to T and forward to the typed ones.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace PelsaVan
{
	[Serializable]
	internal abstract class ValueComparerCore<T> : Comparer<T>, IEqualityComparer, IEqualityComparer<T> {
		protected abstract Comparison<T> ComparisonCore { get; }
		[EditorBrowsable(EditorBrowsableState.Never)] public static new bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		[EditorBrowsable(EditorBrowsableState.Never)] public static new bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }
		/// <summary>
		/// Sealed, so subclasses cannot redefine equality or hashing of the comparer object itself.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)] public sealed override bool Equals(object obj) { return base.Equals(obj); }
		[EditorBrowsable(EditorBrowsableState.Never)] public sealed override int GetHashCode() { return base.GetHashCode(); }
		internal Comparison<T> Comparison { get { return ComparisonCore; } }
		public sealed override int Compare(T x, T y) { return ComparisonCore(x, y); }
		public virtual bool Equals(T x, T y) { return ComparisonCore.CompareEquals(x, y); }
		/// <summary>
		/// A null obj of a reference type makes this call throw NullReferenceException; subclasses
		/// may override it.
		/// </summary>
		public virtual int GetHashCode(T obj) { return obj.GetHashCode(); }
	/*** Interface Methods ***/
		bool IEqualityComparer.Equals(object x, object y) { return Equals((T)x, (T)y); }
		int IEqualityComparer.GetHashCode(object obj) { return GetHashCode((T)obj); }
	}
}
