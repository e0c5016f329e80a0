/*
 * A dimension whose keys can be listed through Indexes as a sequence of TKey.
 */
using System.Collections.Generic;

namespace PelsaVan.ComponentModel
{
	public interface IKeyCollection<TKey> : PelsaVan.Numerics.IDimension
	{
		IEnumerable<TKey> Indexes { get; }
	}
}
