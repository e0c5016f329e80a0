using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;

namespace PelsaVan
{
	/// <summary>
	/// Helpers that let the compiler infer types. The extension forms of <see cref="ReturnAs{T}(T)"/> and the limits are in
	/// <see cref="TypeInferenceExtensions"/>, since <c>using static</c> does not bring extension methods in as simple names.
	/// </summary>
	public static class TypeInference
	{
		public static Cash<T> Cash<T>(this T value) => new Cash<T>(value);

		public static T ReturnAs<T>(T value) => value;

		public static TypeSwitch<T, TResult> TypeSwitch<T, TResult>(Cash<T> value, TResult defaultResult) => new TypeSwitch<T, TResult>(value.Value, defaultResult);

		public static TypeSwitch<T> TypeSwitch<T>(Cash<T> value) => new TypeSwitch<T>(value.Value);

		public static T[] Array<T>(params T[] items) => items;

		public static KeyValuePair<TKey, TValue> KeyValuePair<TKey, TValue>(TKey key, TValue value) => new KeyValuePair<TKey, TValue>(key, value);

		/// <summary>The plain types of <typeparamref name="T"/>: itself and its array.</summary>
		public static IEnumerable<Type> TypesFor<T>() => Array(typeof(T), typeof(T[]));

		public static ISet<T> CreateSet<T>(IComparer<T> comparer, IEnumerable<T> copy = null) =>
			copy == null ? new SortedSet<T>(comparer) : new SortedSet<T>(copy, comparer);

		public static ISet<T> CreateSet<T>(IEqualityComparer<T> comparer, IEnumerable<T> copy = null) =>
			copy == null ? new HashSet<T>(comparer) : new HashSet<T>(copy, comparer);

		public static T Limit<T>(T value, T min, T max) => LimitMax(LimitMin(value, min), max);

		public static T LimitMin<T>(T value, T min) => Comparer<T>.Default.Compare(value, min) < 0 ? min : value;

		public static T LimitMax<T>(T value, T max) => Comparer<T>.Default.Compare(value, max) > 0 ? max : value;

		public static void Swap<T>(ref T a, ref T b)
		{
			var temp = a;
			a = b;
			b = temp;
		}

		/// <summary>The items, or an empty sequence for null.</summary>
		public static IEnumerable<T> ToEmpty<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

		public static void SetNew<T>(out T value) where T : new() => value = new T();

		/// <summary>The innermost <see cref="IComposite{T}.Base"/> of the chain that starts at <paramref name="value"/>.</summary>
		public static T GetBase<T>(this T value)
		{
			while (value is IComposite<T> composite && composite.Base != null && !ReferenceEquals(composite.Base, value))
				value = composite.Base;
			return value;
		}

		/// <summary>The first item of the <see cref="IComposite{T}.Base"/> chain, the value included, that passes <paramref name="match"/>; default if none.</summary>
		public static T GetBase<T>(this T value, Func<T, bool> match)
		{
			while (value != null)
			{
				if (match(value)) return value;
				var composite = value as IComposite<T>;
				if (composite == null || ReferenceEquals(composite.Base, value)) break;
				value = composite.Base;
			}
			return default(T);
		}

		public static Action Action(Action action) => action;

		public static Action<T> Action<T>(Action<T> action) => action;

		public static Action<T1, T2> Action<T1, T2>(Action<T1, T2> action) => action;
	}
}
