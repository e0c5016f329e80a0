/*
 * Fixes T once, so that lambdas and keyed collections of T can be written with their other types
 * inferred. The Func and Action helpers return their argument unchanged, now typed with T. Zero,
 * One and IsValid pass the work to OperationInfo<T>.Info. The nested factory is reached only
 * through the single Factory instance.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan
{
	/// <summary>Type-inference helpers for values of <typeparamref name="T"/>.</summary>
	public static class TypeInference<T>
	{
		/// <summary>Factories for <typeparamref name="T"/>; more hang on it as extensions.</summary>
		public sealed class TypeFactory
		{
			/// <summary>
			/// Only this assembly can create a factory, so callers use
			/// TypeInference&lt;T&gt;.Factory.
			/// </summary>
			internal TypeFactory() { }

			public T Zero() => OperationInfo<T>.Info.ConstInt(0);

			public T One() => OperationInfo<T>.Info.ConstInt(1);

			/// <summary>
			/// Passing a lambda here fixes its argument type to T, so var can hold it while TResult
			/// comes from the lambda body.
			/// </summary>
			public Func<T, TResult> Func<TResult>(Func<T, TResult> func) => func;

			public Func<T, T, TResult> Func<TResult>(Func<T, T, TResult> func) => func;

			/// <summary>A copy takes precedence over the capacity; a capacity of zero or less is the default one.</summary>
			public IDictionary<TKey, T> SortedList<TKey>(IComparer<TKey> comparer, IDictionary<TKey, T> copy, int capacity) =>
				copy != null ? new SortedList<TKey, T>(copy, comparer) :
				capacity > 0 ? new SortedList<TKey, T>(capacity, comparer) : new SortedList<TKey, T>(comparer);

			/// <summary>
			/// Takes the same arguments as the other two factories but never reads capacity. A copy
			/// still takes precedence over an empty dictionary.
			/// </summary>
			public IDictionary<TKey, T> SortedDictionary<TKey>(IComparer<TKey> comparer, IDictionary<TKey, T> copy, int capacity) =>
				copy != null ? new SortedDictionary<TKey, T>(copy, comparer) : new SortedDictionary<TKey, T>(comparer);

			public IDictionary<TKey, T> Dictionary<TKey>(IEqualityComparer<TKey> comparer, IDictionary<TKey, T> copy, int capacity) =>
				copy != null ? new Dictionary<TKey, T>(copy, comparer) :
				capacity > 0 ? new Dictionary<TKey, T>(capacity, comparer) : new Dictionary<TKey, T>(comparer);
		}

		public static TypeFactory Factory { get; } = new TypeFactory();

		public static Func<T, TResult> Func<TResult>(Func<T, TResult> func) => func;

		public static Func<T, T, TResult> Func<TResult>(Func<T, T, TResult> func) => func;

		public static Action<T> Action(Action<T> action) => action;

		public static bool IsValid(T value) => OperationInfo<T>.Info.IsValid(value);
	}
}
