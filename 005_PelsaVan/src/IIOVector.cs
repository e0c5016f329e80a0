/*
 * Joins readable and writable integer-indexed vector contracts with a composite dictionary view.
 */
using System.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan
{
	public interface IIOVector<T> : IVector<T>, IVectorSetter<T>, IIOKeyValueCollection<int, T>, IComposite<IDictionary<int, T>>
	{
	}
}
