/*
 * Write-only key indexer over a collection whose keys are listed through Indexes.
 */
namespace PelsaVan.ComponentModel
{
	public interface IKeyValueSetter<TKey, in TValue> : IKeyCollection<TKey>
	{
		TValue this[TKey index] { set; }
	}
}
