/*
 * A key-indexed collection that is both readable and writable; its new indexer joins both base
 * indexers into one.
 */
namespace PelsaVan.ComponentModel
{
	public interface IIOKeyValueCollection<TKey, TValue> : IKeyValueCollection<TKey, TValue>, IKeyValueSetter<TKey, TValue>
	{
		new TValue this[TKey index] { get; set; }
	}
}
