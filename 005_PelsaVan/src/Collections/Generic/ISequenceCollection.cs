/*
 * Covariant collection contract combining IDimension and ISyncCollection with a GetRemoved member
 * returning T.
 */
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    public interface ISequenceCollection<out T> : IDimension<T>, ISyncCollection
    {
        T GetRemoved();
    }
}
