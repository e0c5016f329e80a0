/*
 * Combines a list, an IIOVector and a synchronization root, and exposes an underlying list as
 * Base.
 */
using System.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
	public interface IIOList<T> : IList<T>, IIOVector<T>, IComposite<IList<T>>, ISyncCollection
	{
	}
}
