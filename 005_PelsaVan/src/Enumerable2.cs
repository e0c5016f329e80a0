using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelsaVan
{
	/// <summary>
	/// Sequence helpers. Each overload differs in its parameters from those of <see cref="Enumerable"/>, since these are
	/// found first from every file in the PelsaVan namespaces.
	/// </summary>
	public static class Enumerable2
	{
		#region Where, Concat, Eval
		/// <summary>The items that are not null.</summary>
		public static IEnumerable<T> Where<T>(this IEnumerable<T> items) => items.Where(item => item != null);

		/// <summary>The items, then <paramref name="tail"/>; a null array stands for one null item.</summary>
		public static IEnumerable<T> ConcatItem<T>(this IEnumerable<T> items, params T[] tail) => items.Concat(tail ?? new T[1]);

		/// <summary><paramref name="head"/>, then the items; a null array stands for one null item.</summary>
		public static IEnumerable<T> ConcatInFirst<T>(this IEnumerable<T> items, params T[] head) => (head ?? new T[1]).Concat(items);

		public static IEnumerable<T> BeginIf<T>(this IEnumerable<T> items, bool condition, Func<IEnumerable<T>, IEnumerable<T>> func) =>
			condition ? func(items) : items;

		public static void Eval<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items) action(item);
		}

		/// <summary>Adds the items to <paramref name="list"/>.</summary>
		public static void CopyTo<T>(this IEnumerable<T> items, IList<T> list)
		{
			foreach (var item in items) list.Add(item);
		}

		/// <summary>Runs through the items, for the side effects of making them.</summary>
		public static void Eval<T>(this IEnumerable<T> items)
		{
			using (var enumerator = items.GetEnumerator())
				while (enumerator.MoveNext()) { }
		}

		/// <summary>The first item of each key.</summary>
		public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
		{
			var keys = new HashSet<TKey>();
			return items.Where(item => keys.Add(keySelector(item)));
		}

		public static IEnumerable<T> ToEnumerable<T>(this IEnumerable<T> items) => items.Select(item => item);

		/// <summary>The items as a sequence of their own (hides the array).</summary>
		public static IEnumerable<T> Enumerate<T>(this T[] items) => items.Select(item => item);

		/// <summary>The sequence over and over, without end.</summary>
		public static IEnumerable<IEnumerable<T>> Repeat<T>(this IEnumerable<T> items)
		{
			while (true) yield return items;
		}

		public static T[] ToArrayCast<T>(this IEnumerable<T> items) => items as T[] ?? items.ToArray();

		/// <summary>The items as strings; null becomes "".</summary>
		public static IEnumerable<string> ToStrings(this IEnumerable items) => items.Cast<object>().Select(item => item?.ToString() ?? "");

		public static string ToSingle(this IEnumerable<string> items, string separator) => items.ToSingleString(separator);

		/// <summary>The value as a string; a null value is written as <paramref name="exceptionValue"/>, and a null one of those as "".</summary>
		public static string ToString<T>(this T value, T exceptionValue) => (value == null ? exceptionValue : value)?.ToString() ?? "";

		public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IList<T> items) => new ReadOnlyCollection<T>(items);

		public static ReadOnlyObservableCollection<T> ToReadOnlyObservable<T>(this ObservableCollection<T> items) => new ReadOnlyObservableCollection<T>(items);
		#endregion

		#region Elements
		/// <summary>Whether every item is true.</summary>
		public static bool All(this IEnumerable<bool> items) => items.All(item => item);

		public static T FirstOrDefault<T>(this IEnumerable<T> items, T defaultValue)
		{
			foreach (var item in items) return item;
			return defaultValue;
		}

		public static T LastOrDefault<T>(this IEnumerable<T> items, T defaultValue)
		{
			var result = defaultValue;
			foreach (var item in items) result = item;
			return result;
		}

		/// <summary>The value of <paramref name="key"/>, or <paramref name="defaultValue"/> if there is none.</summary>
		public static TValue ElementAtOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, TValue defaultValue = default(TValue)) =>
			items.TryGetValue(key, out var value) ? value : defaultValue;

		/// <summary>All the items with the greatest key.</summary>
		public static IEnumerable<T> MaxBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> selector) => ExtremesBy(items, selector, 1);

		/// <summary>All the items with the least key.</summary>
		public static IEnumerable<T> MinBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> selector) => ExtremesBy(items, selector, -1);

		private static IEnumerable<T> ExtremesBy<T, TKey>(IEnumerable<T> items, Func<T, TKey> selector, int sign)
		{
			var comparer = Comparer<TKey>.Default;
			var result = new List<T>();
			var best = default(TKey);
			foreach (var item in items)
			{
				var key = selector(item);
				var compare = result.Count == 0 ? 1 : sign * comparer.Compare(key, best);
				if (compare > 0) { result.Clear(); best = key; }
				if (compare >= 0) result.Add(item);
			}
			return result;
		}

		public static T Sum<T>(IEnumerable<T> items) => items.Aggregate(OperationInfo<T>.Info.ConstInt(0), OperationInfo<T>.Info.Add);

		public static T Product<T>(IEnumerable<T> items) => items.Aggregate(OperationInfo<T>.Info.ConstInt(1), OperationInfo<T>.Info.Multiply);

		/// <summary>
		/// One accumulated value for each key: it starts from <paramref name="seed"/> and takes each item of the key in
		/// turn as <c>func(accumulated, item, key)</c>.
		/// </summary>
		public static Dictionary<TKey, TAccumulate> AggregateGroup<T, TKey, TAccumulate>(this IEnumerable<T> items, Func<T, TKey> keySelector,
			Func<TAccumulate> seed, Func<TAccumulate, T, TKey, TAccumulate> func, IEqualityComparer<TKey> comparer = null)
		{
			var result = new Dictionary<TKey, TAccumulate>(comparer);
			foreach (var item in items)
			{
				var key = keySelector(item);
				result[key] = func(result.TryGetValue(key, out var accumulated) ? accumulated : seed(), item, key);
			}
			return result;
		}
		#endregion

		#region LinkedList
		public static LinkedListNode<T> AddAfter<T>(this LinkedListNode<T> node, T value) => node.List.AddAfter(node, value);

		public static void Remove<T>(this LinkedListNode<T> node) => node.List.Remove(node);

		/// <summary>Removes every node after <paramref name="node"/>.</summary>
		public static void RemoveAfterAll<T>(this LinkedListNode<T> node)
		{
			while (node.Next != null) node.List.Remove(node.Next);
		}
		#endregion

		#region Indexed
		public static IEnumerable<Indexed<T>> Indexed<T>(this IEnumerable<T> items) => items.Select((item, index) => new Indexed<T>(index, item));

		public static IEnumerable<int> SelectIndex<T>(this IEnumerable<Indexed<T>> items) => items.Select(item => item.Index);

		public static KeyValuePair<int, T> ToKeyValue<T>(this Indexed<T> item) => new KeyValuePair<int, T>(item.Index, item.Element);
		#endregion

		#region KeyValuePair
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKey<TKey, TValue>(this IEnumerable<TValue> values, Func<TValue, TKey> keySelector) =>
			values.Select(value => new KeyValuePair<TKey, TValue>(keySelector(value), value));

		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKey<TKey, TValue>(this IEnumerable<TValue> values, IEnumerable<TKey> keys) =>
			keys.Zip(values, (key, value) => new KeyValuePair<TKey, TValue>(key, value));

		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKey<TKey, TValue>(this IEnumerable<TValue> values, Func<TValue, int, TKey> keySelector) =>
			values.Select((value, index) => new KeyValuePair<TKey, TValue>(keySelector(value, index), value));

		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipValue<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, TValue> valueSelector) =>
			keys.Select(key => new KeyValuePair<TKey, TValue>(key, valueSelector(key)));

		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipValue<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, int, TValue> valueSelector) =>
			keys.Select((key, index) => new KeyValuePair<TKey, TValue>(key, valueSelector(key, index)));

		public static IEnumerable<TKey> SelectKey<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs) => pairs.Select(pair => pair.Key);

		public static IEnumerable<TValue> SelectValue<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs) => pairs.Select(pair => pair.Value);

		public static IEnumerable<KeyValuePair<TResult, TValue>> SelectKeys<TKey, TValue, TResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TResult> selector) =>
			pairs.Select(pair => new KeyValuePair<TResult, TValue>(selector(pair.Key), pair.Value));

		public static IEnumerable<KeyValuePair<TKey, TResult>> SelectValues<TKey, TValue, TResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValue, TResult> selector) =>
			pairs.Select(pair => new KeyValuePair<TKey, TResult>(pair.Key, selector(pair.Value)));

		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs) =>
			pairs.ToDictionary(pair => pair.Key, pair => pair.Value);

		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, IEqualityComparer<TKey> comparer) =>
			pairs.ToDictionary(pair => pair.Key, pair => pair.Value, comparer);
		#endregion

		#region Zip
		/// <summary>One result for each pair of items, the earlier item first.</summary>
		public static IEnumerable<TResult> ZipPairs<T, TResult>(this IEnumerable<T> items, Func<T, T, TResult> selector)
		{
			var list = items.ToList();
			for (int i = 0; i < list.Count; i++)
				for (int j = i + 1; j < list.Count; j++)
					yield return selector(list[i], list[j]);
		}

		/// <summary>One result for each item of <paramref name="first"/> with each item of <paramref name="second"/>.</summary>
		public static IEnumerable<TResult> ZipCross<T1, T2, TResult>(this IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, TResult> selector)
		{
			var list = second.ToList();
			return first.SelectMany(item1 => list.Select(item2 => selector(item1, item2)));
		}

		/// <summary>For each position, the items at the given offsets from it, as long as all of them exist.</summary>
		public static IEnumerable<T[]> ZipOffset<T>(this IEnumerable<T> items, IEnumerable<int> offsets)
		{
			var list = items.ToList();
			var offset_array = offsets.ToArray();
			for (int i = -offset_array.Min(); i + offset_array.Max() < list.Count; i++)
				yield return offset_array.Select(offset => list[i + offset]).ToArray();
		}

		public static IEnumerable<TResult> Zip<T1, T2, T3, TResult>(this IEnumerable<T1> first, IEnumerable<T2> second, IEnumerable<T3> third, Func<T1, T2, T3, TResult> selector)
		{
			using (var e1 = first.GetEnumerator())
			using (var e2 = second.GetEnumerator())
			using (var e3 = third.GetEnumerator())
				while (e1.MoveNext() && e2.MoveNext() && e3.MoveNext())
					yield return selector(e1.Current, e2.Current, e3.Current);
		}

		/// <summary>The columns of the rows, as long as every row has an item.</summary>
		public static IEnumerable<IEnumerable<T>> Zip<T>(this IEnumerable<IEnumerable<T>> rows)
		{
			var enumerators = rows.Select(row => row.GetEnumerator()).ToList();
			try
			{
				while (enumerators.Count > 0 && enumerators.All(e => e.MoveNext()))
					yield return enumerators.Select(e => e.Current).ToArray();
			}
			finally
			{
				foreach (var e in enumerators) e.Dispose();
			}
		}

		/// <summary>One result for each column of the rows.</summary>
		public static IEnumerable<TResult> Zip<T, TResult>(this IEnumerable<IEnumerable<T>> rows, Func<IEnumerable<T>, TResult> selector) =>
			rows.Zip().Select(selector);
		#endregion

		#region Many
		public static IEnumerable<T> SelectMany<T>(this IEnumerable<IEnumerable<T>> items) => items.SelectMany(item => item);

		/// <summary>The items and, after each one, all its descendants found through <paramref name="children"/>.</summary>
		public static IEnumerable<T> SelectAll<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
		{
			foreach (var item in items)
			{
				yield return item;
				var sub = children(item);
				if (sub != null)
					foreach (var child in sub.SelectAll(children)) yield return child;
			}
		}
		#endregion
	}
}
