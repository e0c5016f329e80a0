namespace PelsaVan.Collections.Generic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PelsaVan.Numerics;
	using Enumerable = System.Linq.Enumerable;

	/// <summary>ディクショナリを包み、キーと値のシーケンスコレクションとして公開する。</summary>
	/// <typeparam name="TKey">コレクション内のキーの型。</typeparam>
	/// <typeparam name="TValue">コレクション内の値の型。</typeparam>
	[Serializable]
	internal sealed class VeiledDictionary<TKey, TValue> : VeiledKeyValueCollectionCore<TKey, TValue>
	{
		#region Values
		/// <summary>
		/// The wrapped dictionary; every member reads and writes through to it, so changes made by
		/// other holders of it are visible here.
		/// </summary>
		internal readonly IDictionary<TKey, TValue> _dict;
		#endregion
		#region constructors
		/// <summary>指定したディクショナリを包む <see cref="VeiledDictionary{TKey,TValue}"/> クラスの新しいインスタンスを初期化します。</summary>
		/// <param name="dict">包む <see cref="IDictionary{TKey, TValue}"/>。</param>
		/// <exception cref="ArgumentNullException"><paramref name="dict"/> が <b>null</b> 参照である。</exception>
		internal VeiledDictionary(IDictionary<TKey, TValue> dict) : base(dict, false)
		{
			// Runs after the base constructor has already received the dictionary, so the base
			// must tolerate null reaching it before this check.
			Checker.ArgumentNotNull(dict);
			_dict = dict;
		}
		#endregion

		/// <summary>このコレクションの内部要素数を取得する。</summary>
		/// <value>このコレクションに格納されている要素の数。</value>
		public sealed override int Dim => _dict.Count;

		/// <summary>このコレクションが読み取り専用かを取得する。</summary>
		/// <value>読み取り専用なら <b>true</b>、それ以外は <b>false</b>。</value>
		public sealed override bool IsReadOnly => _dict.IsReadOnly;

		#region Impl members

		/// <summary>このコレクションのサイズが固定かを取得する。</summary>
		/// <returns>内部ディクショナリのサイズが固定なら <b>true</b>、それ以外は <b>false</b>。</returns>
		protected sealed override bool IsSizeFixedImpl() => _dict.EditMode().IsFixedSize();

		/// <summary>このコレクションのインデックスモードを取得する。</summary>
		/// <returns>内部ディクショナリのインデックスモード。</returns>
		protected sealed override TensorTypes IndexModeImpl() => _dict.IndexMode();

		/// <summary>このコレクションのすべてのキーを列挙するシーケンスを取得する。</summary>
		/// <returns>すべてのキーを列挙する <see cref="IEnumerable{T}"/>。</returns>
		protected sealed override IEnumerable<TKey> KeysEnumImpl() => _dict.Keys;

		/// <summary>
		/// Returns the live key and value collections of the wrapped dictionary, not snapshots.
		/// </summary>
		protected sealed override ICollection<TKey> KeysCoreImpl() => _dict.Keys;

		protected sealed override System.Collections.Generic.ICollection<TValue> ValuesCoreImpl() => _dict.Values;

		/// <summary>指定したキーに格納されている値を取得する。</summary>
		/// <param name="i">値を取得する要素のキー。</param>
		/// <returns>変数。</returns>
		protected sealed override TValue GetItemCore(TKey i) => _dict[i];

		/// <summary>指定したキーに指定された値を格納する。</summary>
		/// <param name="item">格納する値。</param>
		/// <param name="i">値を格納するキー。</param>
		protected sealed override void SetItemCore(TValue item, TKey i) => _dict[i] = item;

		/// <summary>指定したキーと値を追加します。</summary>
		/// <param name="index">追加するキー。</param>
		/// <param name="item">追加する値。</param>
		public sealed override void Insert(TKey index, TValue item) => _dict.Add(index, item);

		/// <summary>現在の要素数をキーとして、指定した値を追加します。</summary>
		/// <param name="item">追加する値。</param>
		public override void Add(TValue item)
		{
			// Uses the current count as the new key, for example the fourth item on keys 0, 1 and
			// 2 gets key 3; Add throws if that key already exists, as after a removal leaves a
			// gap.
			TKey key = OperationInfo.ConstInt<TKey>(Dim);
			_dict.Add(key, item);
		}

		/// <summary>指定したキーを持つ値が現在のインスタンスに含まれているかどうかを判断します。</summary>
		/// <param name="key">値を取り出すキー。</param>
		/// <param name="value">指定したキーが見つかった場合、取得される値。それ以外の場合は、<paramref name="value"/> 引数に、値の型の既定値を代入します。</param>
		/// <returns>指定したキーを持つ値がインスタンスに含まれている場合は <b>true</b>、それ以外は <b>false</b>。</returns>
		public sealed override bool TryGetValue(TKey key, out TValue value) => _dict.TryGetValue(key, out value);

		/// <summary>指定したキーが現在のインスタンスに含まれているかどうかを判断します。</summary>
		/// <param name="key">確認するキー。</param>
		/// <returns>キーが含まれている場合は <b>true</b>、それ以外は <b>false</b>。</returns>
		public sealed override bool ContainsKey(TKey key) => _dict.ContainsKey(key);

		/// <summary>指定した要素が値に含まれているか判断する。</summary>
		/// <param name="item">値に含まれているか調べる要素。</param>
		/// <returns>含まれていたら <b>true</b>、それ以外は <b>false</b>。</returns>
		public sealed override bool Contains(TValue item) => _dict.Values.Contains(item);

		/// <summary>指定したキーと値のペアが、現在のインスタンスに含まれているかどうかを確認します。</summary>
		/// <param name="item">値に含まれているか調べるキーと値のペア。</param>
		/// <returns>含まれていたら <b>true</b>、それ以外は <b>false</b>。</returns>
		public sealed override bool Contains(KeyValuePair<TKey, TValue> item) => _dict.Contains(item);

		/// <summary>指定したキーを持つ要素をこのコレクションから削除する。</summary>
		/// <param name="key">削除する要素のキー。</param>
		/// <returns>指定したキーを持つ値を現在のインスタンスから削除した場合は <b>true</b>、それ以外は <b>false</b>。</returns>
		public sealed override bool Remove(TKey key) => _dict.Remove(key);

		/// <summary>コレクション内の要素をすべて削除する。</summary>
		public sealed override void Clear() => _dict.Clear();

		#endregion
	}
}
