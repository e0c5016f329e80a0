using System;
using System.Collections.Generic;

namespace PelsaVan
{
	/// <summary>The extension forms of the <see cref="TypeInference"/> helpers.</summary>
	public static class TypeInferenceExtensions
	{
		public static T ReturnAs<T>(this T value) => value;

		public static KeyValuePair<TKey, T> WithKey<T, TKey>(this T value, TKey key) => new KeyValuePair<TKey, T>(key, value);

		/// <summary>The array itself (gives an array where a method group or chain needs one).</summary>
		public static T[] Array<T>(this T[] items) => items;

		/// <summary>The function, with each result kept for its argument after the first call (null arguments are not kept).</summary>
		public static Func<T, TResult> CashFirst<T, TResult>(this Func<T, TResult> func)
		{
			var results = new Dictionary<T, TResult>();
			return arg =>
			{
				if (arg == null) return func(arg);
				lock (results)
				{
					if (!results.TryGetValue(arg, out var result)) results.Add(arg, result = func(arg));
					return result;
				}
			};
		}

		public static T Limit<T>(this T value, T min, T max) => TypeInference.Limit(value, min, max);

		public static T LimitMin<T>(this T value, T min) => TypeInference.LimitMin(value, min);

		public static T LimitMax<T>(this T value, T max) => TypeInference.LimitMax(value, max);
	}
}
