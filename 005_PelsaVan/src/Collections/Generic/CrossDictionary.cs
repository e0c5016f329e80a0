using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 外側と内側の二つのキーで値を引く辞書です。無い組の値は既定値です。
	/// </summary>
	[Serializable]
	public class CrossDictionary<TOuterKey, TInnerKey, TValue>
	{
		readonly Dictionary<TOuterKey, Dictionary<TInnerKey, TValue>> _core = new Dictionary<TOuterKey, Dictionary<TInnerKey, TValue>>();

		public TValue this[TOuterKey outerKey, TInnerKey innerKey]
		{
			get
			{
				return _core.TryGetValue(outerKey, out var inner) && inner.TryGetValue(innerKey, out var value) ? value : default(TValue);
			}
			set
			{
				if (!_core.TryGetValue(outerKey, out var inner)) { _core[outerKey] = inner = new Dictionary<TInnerKey, TValue>(); }
				inner[innerKey] = value;
			}
		}

		/// <summary>外側のキーを追加された順に返します。</summary>
		public TOuterKey[] GetOuterKeys() => _core.Keys.ToArray();
		/// <summary>全ての内側のキーを重複なく最初に追加された順に返します。</summary>
		public TInnerKey[] GetInnerKeys() => _core.Values.SelectMany(inner => inner.Keys).Distinct().ToArray();
	}
}
