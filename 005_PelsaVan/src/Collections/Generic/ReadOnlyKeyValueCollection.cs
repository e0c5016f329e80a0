/*
 * Presents an IKeyValueCollection as a read-only IDictionary view. Reads go straight to the
 * wrapped collection: the count comes from its Dim, the keys from its Indexes, and the index mode
 * from its Type. SetItemCore always throws NotSupported, and IsReadOnly always reports true. Any
 * writes made directly to the wrapped collection show through this view, because it holds a
 * reference and copies nothing.
 */
namespace PelsaVan.Collections.Generic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PelsaVan.ComponentModel;
	using PelsaVan.Numerics;

	/// <summary>キーと値のコレクションを包み、読み取り専用のディクショナリとして公開する。</summary>
	/// <typeparam name="TKey">コレクション内のキーの型。</typeparam>
	/// <typeparam name="TValue">コレクション内の値の型。</typeparam>
	[Serializable]
	internal sealed class ReadOnlyKeyValueCollection<TKey, TValue> : VeiledKeyValueSizeFixedCollectionCore<TKey, TValue>, IDictionary<TKey, TValue>
	{
		#region Values
		/// <summary>
		/// The wrapped collection is also handed to the base constructor, so both layers refer to
		/// the same instance.
		/// </summary>
		internal readonly IKeyValueCollection<TKey, TValue> _collection;
		#endregion
		#region constructors
		internal ReadOnlyKeyValueCollection(IKeyValueCollection<TKey, TValue> collection) : base(collection)
		{
			// base(collection) runs before this check, so the base constructor receives the
			// argument before a null is rejected here.
			Checker.ArgumentNotNull(collection);
			_collection = collection;
		}
		#endregion

		/// <summary>このコレクションの内部要素数を取得する。</summary>
		/// <value>このコレクションに格納されている要素の数。</value>
		public sealed override int Dim => _collection.Dim;

		/// <summary>このコレクションが読み取り専用かを取得する。</summary>
		/// <value>常に <b>true</b>。</value>
		public sealed override bool IsReadOnly => true;

		#region Impl members

		/// <summary>このコレクションのインデックスモードを取得する。</summary>
		/// <returns>内部コレクションのインデックスモード。</returns>
		protected sealed override TensorTypes IndexModeImpl() => _collection.Type;

		/// <summary>このコレクションのすべてのキーを列挙するシーケンスを取得する。</summary>
		/// <returns>すべてのキーを列挙する <see cref="IEnumerable{T}"/>。</returns>
		protected sealed override IEnumerable<TKey> KeysEnumImpl() => _collection.Indexes.ToEnumerable();

		/// <summary>指定したキーに格納されている値を取得する。</summary>
		/// <param name="i">値を取得するキー。</param>
		/// <returns>変数。</returns>
		protected sealed override TValue GetItemCore(TKey i) => _collection[i];

		/// <summary>このコレクションは読み取り専用のため、常に例外をスローします。</summary>
		/// <param name="item">指定したキーに格納する値。</param>
		/// <param name="i">値を格納するキー。</param>
		protected sealed override void SetItemCore(TValue item, TKey i) => throw Checker.NotSupported(2);

		/// <summary>指定した要素が値に含まれているか判断する。</summary>
		/// <param name="item">値に含まれているか調べる要素。</param>
		/// <returns>含まれていたら <b>true</b>、それ以外は <b>false</b>。</returns>
		public sealed override bool Contains(TValue item) => _collection.Contains(item);

		#endregion
	}
}
