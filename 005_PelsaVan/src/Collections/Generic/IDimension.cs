/*
 * Joins the numeric dimension interface with enumeration of its items as T.
 */
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	public interface IDimension<out T> : PelsaVan.Numerics.IDimension, IEnumerable<T>
	{
	}
}
