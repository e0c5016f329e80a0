/*
 * Read-only key lookup over a dimension that also enumerates its TValue items.
 */
namespace PelsaVan.ComponentModel
{
	public interface IKeyValueCollection<TKey, out TValue> : IKeyCollection<TKey>, PelsaVan.Collections.Generic.IDimension<TValue>
	{
		TValue this[TKey index] { get; }
	}
}
