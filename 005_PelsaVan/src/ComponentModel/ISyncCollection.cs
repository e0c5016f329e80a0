/*
 * Exposes the synchronization flag and lock object, the same two members ICollection declares.
 */
namespace PelsaVan.ComponentModel
{
	public interface ISyncCollection
	{
		bool IsSynchronized { get; }
		object SyncRoot { get; }
	}
}
