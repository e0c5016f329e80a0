namespace PelsaVan.Collections.Generic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PelsaVan.Numerics;

	/// <summary>ディクショナリを包み、サイズ固定のキーと値のコレクションとして公開する。</summary>
	/// <typeparam name="TKey">コレクション内のキーの型。</typeparam>
	/// <typeparam name="TValue">コレクション内の値の型。</typeparam>
	[Serializable]
	internal sealed class VeiledDictionarySizeFixed<TKey, TValue> : VeiledKeyValueSizeFixedCollectionCore<TKey, TValue>
	{
		#region Values
		/// <summary>
		/// Wrapped dictionary; the view allows replacing values but no member here adds or removes
		/// keys.
		/// </summary>
		internal readonly IDictionary<TKey, TValue> _dict;
		#endregion
		#region constructors
		/// <summary>指定したディクショナリを包む <see cref="VeiledDictionarySizeFixed{TKey,TValue}"/> クラスの新しいインスタンスを初期化します。</summary>
		/// <param name="dict">包む <see cref="IDictionary{TKey, TValue}"/>。</param>
		/// <exception cref="ArgumentNullException"><paramref name="dict"/> が <b>null</b> 参照である。</exception>
		internal VeiledDictionarySizeFixed(IDictionary<TKey, TValue> dict) : base(dict)
		{
			// Checked after the base constructor has already been given the dictionary.
			Checker.ArgumentNotNull(dict);
			_dict = dict;
		}
		#endregion

		/// <summary>このコレクションの内部要素数を取得する。</summary>
		/// <value>このコレクションに格納されている要素の数。</value>
		public sealed override int Dim => _dict.Count;

		/// <summary>このコレクションが読み取り専用かを取得する。</summary>
		/// <value>読み取り専用なら <b>true</b>、それ以外は <b>false</b>。</value>
		public override bool IsReadOnly => _dict.IsReadOnly;

		#region Impl members

		/// <summary>このコレクションのインデックスモードを取得する。</summary>
		/// <returns>内部ディクショナリのインデックスモード。</returns>
		protected sealed override TensorTypes IndexModeImpl() => _dict.IndexMode();

		/// <summary>このコレクションのすべてのキーを列挙するシーケンスを取得する。</summary>
		/// <returns>すべてのキーを列挙する <see cref="IEnumerable{T}"/>。</returns>
		protected sealed override IEnumerable<TKey> KeysEnumImpl() => _dict.Keys;

		/// <summary>指定したキーに格納されている値を取得する。</summary>
		/// <param name="i">値を取得するキー。</param>
		/// <returns>変数。</returns>
		protected sealed override TValue GetItemCore(TKey i) => _dict[i];

		/// <summary>既存のキーに指定した値を格納します。</summary>
		/// <param name="item">指定したキーに格納する値。</param>
		/// <param name="i">値を格納するキー。</param>
		protected override void SetItemCore(TValue item, TKey i)
		{
			// Assigning through the indexer would add an unknown key and change the size, so only
			// existing keys may be set.
			Checker.StateTrue(_dict.ContainsKey(i));
			_dict[i] = item;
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

		#endregion
	}
}
