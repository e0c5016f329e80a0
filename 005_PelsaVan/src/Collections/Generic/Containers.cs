/*
 * Builds collection instances and lists of closed collection types for the generic collection
 * layer. Dictionary and Set fill in a missing comparer first from the explicit argument, then from
 * a sorted or hashed copy, then by converting the other kind of comparer, before handing off to
 * TypeInference. ToGridCollection tries its cases in order, so a flat sequence of strings becomes
 * one row before the nested-sequence cases are reached. Untyped sequences go through Casting to
 * become strings. The TypesFor methods chain into one another to list every container type closed
 * over the given type arguments.
 */
namespace PelsaVan.Collections.Generic
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.IO;
	using System.Linq;
	using PelsaVan;
	using PelsaVan.Data;
	using PelsaVan.IO;
	using PelsaVan.Numerics;
	using Enumerable = System.Linq.Enumerable;

	public static class Containers
	{
		/// <summary>
		/// Forwards to object.Equals; the attribute keeps this inherited-looking static out of
		/// IntelliSense member lists for Containers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool Equals(object objA, object objB) => object.Equals(objA, objB);

		/// <summary>
		/// Forwards to object.ReferenceEquals and is hidden from IntelliSense in the same way as
		/// Equals.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);

		/// <summary>
		/// Lists the single-element container types closed over T, then appends TypeInference's own
		/// list for T and the dictionary types keyed by int.
		/// </summary>
		public static IEnumerable<Type> TypesFor<T>() => TypeInference.Array(
				typeof(List<T>), typeof(Stack<T>), typeof(Queue<T>), typeof(LinkedList<T>), typeof(HashSet<T>), typeof(SortedSet<T>), typeof(SubList<T>),
				typeof(VeiledList<T>), typeof(VeiledListArray<T>), typeof(VeiledListArrayOut<T>), typeof(VectorArray<T>), typeof(MatrixArray<T>))
			.Concat(TypeInference.TypesFor<T>()).Concat(TypesFor<int, T>());

		/// <summary>
		/// Lists the dictionary-like types closed over the key and value pair.
		/// </summary>
		public static IEnumerable<Type> TypesFor<TKey, TValue>() => TypeInference.Array(
			typeof(SortedList<TKey, TValue>), typeof(SortedDictionary<TKey, TValue>), typeof(Dictionary<TKey, TValue>),
			typeof(VeiledDictionary<TKey, TValue>), typeof(VeiledDictionarySizeFixed<TKey, TValue>), typeof(ReadOnlyDictionary<TKey, TValue>), typeof(ReadOnlyKeyValueCollection<TKey, TValue>));

		/// <summary>
		/// Adds the converted-list types in both directions, then every type for T1 and for T2;
		/// Concat keeps duplicates, so the same types appear twice when T1 and T2 are the same.
		/// </summary>
		public static IEnumerable<Type> TypesForConvert<T1, T2>() => TypeInference.Array(
			typeof(VeiledConvertedList<T1, T2>), typeof(VeiledConvertedList<T2, T1>))
			.Concat(TypesFor<T1>()).Concat(TypesFor<T2>());
		#region static IIOList<T> IOList<T>(IEnumerable<T> = null, int = -1)
		/// <summary>
		/// A non-null copy wins and capacity is then ignored; otherwise only a positive capacity is
		/// used, so IOList&lt;int&gt;(null, 0) and the default -1 both create an empty SubList with
		/// its default capacity.
		/// </summary>
		public static IIOList<T> IOList<T>(IEnumerable<T> copy = null, int capacity = -1) =>
			copy != null ? new SubList<T>(copy) : capacity > 0 ? new SubList<T>(capacity) : new SubList<T>();
		#endregion
		#region static IDictionary<TKey, T> Dictionary<TKey, T>(TensorTypes, IComparer<TKey> = null, IEqualityComparer<TKey> = null, IDictionary<TKey, T> = null, int = -1)
		/// <summary><see cref="IDictionary{TKey,TValue}"/> オブジェクトを生成する。</summary>
		/// <typeparam name="TKey">キーの型。</typeparam>
		/// <typeparam name="T">値の型。</typeparam>
		/// <param name="indexMode">インデックスモード。</param>
		/// <param name="comparer">キーの比較器。</param>
		/// <param name="equalityComparer">キーの等値比較器。</param>
		/// <param name="copy">元からコレクションを複製する場合はそのコレクション。</param>
		/// <param name="capacity">最初に作る容量。</param>
		/// <returns>新しい <see cref="IDictionary{TKey,TValue}"/> オブジェクト。</returns>
		/// <exception cref="ArgumentException">引数が範囲外。</exception>
		public static IDictionary<TKey, T> Dictionary<TKey, T>(TensorTypes indexMode = TensorTypes.None, IComparer<TKey> comparer = null, IEqualityComparer<TKey> equalityComparer = null, IDictionary<TKey, T> copy = null, int capacity = -1)
		{
			// Resolves the key comparer in order: the argument, then the comparer of a copy that
			// is a SortedList or SortedDictionary, then one converted from equalityComparer.
			comparer = comparer ??
				copy.Cash().IfIs<SortedList<TKey, T>, IComparer<TKey>>(dict => dict.Comparer) ??
				copy.Cash().IfIs<SortedDictionary<TKey, T>, IComparer<TKey>>(dict => dict.Comparer) ??
				equalityComparer.Cash().IfNotNull(ValueConvertingExtensions.ToComparer);
			// Runs after comparer is resolved, so its last fallback can use a comparer that was
			// taken from a sorted copy.
			equalityComparer = equalityComparer ??
				copy.Cash().IfIs<Dictionary<TKey, T>, IEqualityComparer<TKey>>(dict => dict.Comparer) ??
				comparer.Cash().IfNotNull(ValueConvertingExtensions.ToEquality);
			// The factory is looked up by the value type T, and each branch below passes copy and
			// capacity through unchanged.
			var factory = TypeInference<T>.Factory;
			// Only the index-mode part of the flags picks the backing type; no index mode gives a
			// hash dictionary.
			switch (indexMode.IndexMode())
			{
				// The sorted-list branch receives only the resolved IComparer; the equality
				// comparer is not passed.
				case TensorTypes.Ordered: return factory.SortedList(comparer, copy, capacity);
				// The sorted-dictionary branch also receives only the IComparer.
				case TensorTypes.Sorted: return factory.SortedDictionary(comparer, copy, capacity);
				default: return factory.Dictionary(equalityComparer, copy, capacity);
			}
		}
		#endregion
		#region static ISet<T> Set<T>(TensorTypes = TensorTypes.Ordered, IComparer<T> = null, IEqualityComparer<T> = null, IEnumerable<T> = null)
		/// <summary><see cref="ISet{T}"/> オブジェクトを生成する。</summary>
		/// <typeparam name="T">項目の型。</typeparam>
		/// <param name="indexSortMode">インデックスソートモード。<see cref="TensorTypes.Ordered"/> を含む場合はソートされたセット、それ以外はハッシュセットを生成します。</param>
		/// <param name="comparer">コレクションに追加する要素の等値を決定するために、既定の等値比較子の代わりに使用する <see cref="IComparer{T}"/> 実装。</param>
		/// <param name="equalityComparer">コレクションに追加する要素の等値を決定するために、既定の等値比較子の代わりに使用する <see cref="IEqualityComparer{T}"/> 実装。</param>
		/// <param name="copy">新しい <see cref="ISet{T}"/>  にコピーする要素。</param>
		/// <returns>新しい <see cref="ISet{T}"/> オブジェクト。</returns>
		public static ISet<T> Set<T>(TensorTypes indexSortMode = TensorTypes.Ordered, IComparer<T> comparer = null, IEqualityComparer<T> equalityComparer = null, IEnumerable<T> copy = null)
		{
			var factory = TypeInference<T>.Factory;
			// Unlike Dictionary, this tests the Ordered bit directly, so any flag combination
			// containing it gives the IComparer overload. The default argument is Ordered, so a
			// call with no arguments takes this branch.
			if ((indexSortMode & TensorTypes.Ordered) != 0)
				return TypeInference.CreateSet(
					comparer ?? copy.Cash().IfIs<SortedSet<T>, IComparer<T>>(set => set.Comparer) ??
					equalityComparer.Cash().IfNotNull(ValueConvertingExtensions.ToComparer),
					copy);
			else
				return TypeInference.CreateSet(
					equalityComparer ?? copy.Cash().IfIs<HashSet<T>, IEqualityComparer<T>>(set => set.Comparer) ??
					comparer.Cash().IfNotNull(ValueConvertingExtensions.ToEquality),
					copy);
		}
		#endregion

		/// <summary>
		/// Turns each item into a string, with null becoming an empty string. When the source also
		/// implements IDataHead, the string sequence is passed to
		/// ExpandingList&lt;string&gt;.Create together with that head.
		/// </summary>
		private static IEnumerable<string> Casting(IEnumerable items) =>
			items.Cast<object>().Select(item => item is null ? "" : item.ToString())
				.BeginIf(items is IDataHead, list => ExpandingList<string>.Create(null, list, (IDataHead)items));
		#region static GridCollectionCore<string> ToGridCollection(object, bool)
		/// <summary>インスタンスを <see cref="GridCollectionCore{T}"/> に変換する。</summary>
		/// <param name="matrix">変換するインスタンス。</param>
		/// <param name="expand">サイズを自動的に拡大するかを指定する。</param>
		/// <returns><see cref="GridCollectionCore{T}"/> オブジェクト。</returns>
		public static GridCollectionCore<string> ToGridCollection(object matrix, bool expand) => TypeInference.TypeSwitch<object, GridCollectionCore<string>>(matrix.Cash(), null)
			.Case<GridCollectionCore<string>>(TypeInference.ReturnAs)
			.Case<DataTableCore>(table => table.ToGridCollection())
			.Case<TextTableCore>(table => table.ToGridCollection(expand))
			.Case<string[,]>(cast => new GridCollection<string>(cast.GetValues(), true, expand))
			.Case<IEnumerable<string>>(cast => new GridCollection<string>(cast.Cash().Repeat(1), false, expand))
			.Case<IEnumerable<IEnumerable<string>>>(cast => new GridCollection<string>(cast, true, expand))
			.Case<IEnumerable<IEnumerable>>(cast => new GridCollection<string>(cast.Select(Casting), true, expand))
			.Case<IEnumerable>(cast => new GridCollection<string>(Casting(cast).Cash().Repeat(1), false, expand))
			.Default(() => new GridCollection<string>(true));
		#endregion
	}
}
