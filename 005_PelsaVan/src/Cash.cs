using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PelsaVan
{
	/// <summary>
	/// Holds a value so that type-inferred helpers can be chained on it (<see cref="TypeInference.Cash{T}(T)"/>).
	/// The overloads taking a default getter live in <see cref="CashExtensions"/>, so that a null default stays unambiguous.
	/// </summary>
	public struct Cash<T> : IStrongBox
	{
		public T Value;

		public Cash(T value) { Value = value; }

		object IStrongBox.Value { get => Value; set => Value = (T)value; }

		public TResult IfIs<TCast, TResult>(Func<TCast, TResult> func, TResult defaultValue = default(TResult)) =>
			Value is TCast cast ? func(cast) : defaultValue;

		public TResult IfNotNull<TResult>(Func<T, TResult> func, TResult defaultValue = default(TResult)) =>
			Value != null ? func(Value) : defaultValue;

		/// <summary>The value <paramref name="count"/> times; without end if the count is negative.</summary>
		public IEnumerable<T> Repeat(int count)
		{
			for (int i = 0; count < 0 || i < count; i++) yield return Value;
		}

		/// <summary>The value without end.</summary>
		public IEnumerable<T> Repeat()
		{
			while (true) yield return Value;
		}

		/// <summary>The value, then each next one while <paramref name="condition"/> holds.</summary>
		public IEnumerable<T> For(Func<T, bool> condition, Func<T, T> next)
		{
			for (var item = Value; condition(item); item = next(item)) yield return item;
		}

		public KeyValuePair<TKey, T> WithKey<TKey>(TKey key) => new KeyValuePair<TKey, T>(key, Value);

		public KeyValuePair<T, TValue> WithValue<TValue>(TValue value) => new KeyValuePair<T, TValue>(Value, value);

		public TypeSwitch<T> TypeSwitch() => new TypeSwitch<T>(Value);

		public TypeSwitch<T, TResult> TypeSwitch<TResult>(TResult defaultResult = default(TResult)) => new TypeSwitch<T, TResult>(Value, defaultResult);

		public TypeSwitch<TValue, TResult> TypeSwitch<TValue, TResult>(TResult defaultResult) =>
			new TypeSwitch<TValue, TResult>(Value is TValue value ? value : default(TValue), defaultResult);
	}
}
