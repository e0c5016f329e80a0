/*
 * Contravariant write-side contract that accepts items of T through Add and also extends
 * ISyncCollection.
 */
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    public interface ISequenceSetter<in T> : ISyncCollection
    {
        //endに挿入
        void Add(T item);
    }
}
