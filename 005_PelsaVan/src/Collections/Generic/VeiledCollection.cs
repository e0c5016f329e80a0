/*
 * Exposes an IList<T> through the keyed-collection base types, using integer positions as keys and
 * list elements as values. VeiledList forwards reads, writes, insertion and removal straight to
 * the wrapped list, so every change lands in the same list that its other holders see.
 * VeiledListArray derives from the fixed-size base and overrides only reads, overwrites and
 * lookups. VeiledListArrayOut narrows that further by reporting read-only and refusing writes.
 * Each wrapper keeps the list in one readonly field that is set once in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;

namespace PelsaVan.Collections.Generic
{
    // ***** VeiledList ******
    [Serializable]
    internal sealed class VeiledList<T> : VeiledKeyValueCollectionCore<int, T>, IIOList<T>
    {
        /// <summary>
        /// The wrapped list. The members below read and write it directly rather than keeping their
        /// own copy of the elements.
        /// </summary>
        internal readonly IList<T> _list;

        internal VeiledList(IList<T> list)
            : base(list, false)
        {
            // This check runs only after the base constructor has already been handed list, so the
            // base receives the argument before this check sees it.
            Checker.ArgumentNotNull(list, 1);

            this._list = list;
        }

        // ******** From IDimension ********
        public sealed override int Dim { get { return this._list.Count; } }

        public sealed override bool IsReadOnly { get { return this._list.IsReadOnly; } }

        protected sealed override bool IsSizeFixedImpl()
        {
            // Fixed-size status is asked of the wrapped list on each call rather than cached, so
            // it follows the list.
            return this._list.EditMode().IsFixedSize();
        }

        protected sealed override TensorTypes IndexModeImpl() { return this._list.IndexMode(); }

        protected sealed override IEnumerable<Int32> KeysEnumImpl() { return this.IndexesCore(); }

        /// <summary>
        /// Hands out the wrapped list itself as the value collection, so a change made through
        /// either view appears in the other.
        /// </summary>
        protected sealed override ICollection<T> ValuesCoreImpl() { return this._list; }

        // ******** From IKeyValueCollection ********
        protected sealed override T GetItemCore(Int32 i) { return this._list[i]; }

        // ******** From IKeyValueSetter ********
        protected sealed override void SetItemCore(T item, Int32 i)
        { this._list[i] = item; }

        public sealed override void Add(T item) { this._list.Add(item); }

        public sealed override void Insert(Int32 index, T item) { this._list.Insert(index, item); }

        /// <summary>
        /// Casting both sides to uint folds the negative-key test into one comparison. With Dim 3,
        /// key -1 becomes 4294967295 and fails, while keys 0 to 2 pass.
        /// </summary>
        public sealed override Boolean ContainsKey(Int32 key) { return (uint)key < (uint)this.Dim; }

        // ******** From ICollection ********
        public sealed override Boolean Contains(T item) { return this._list.Contains(item); }

        public sealed override Int32 IndexOf(T item) { return this._list.IndexOf(item); }

        public sealed override void CopyTo(T[] array, int arrayIndex)
        {
            this._list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes by value through the list. The int overload below removes by position and
        /// returns false for an out-of-range key without calling RemoveAt.
        /// </summary>
        public sealed override Boolean Remove(T item) { return this._list.Remove(item); }

        // ******** From IKeyValueSetter ********
        public sealed override bool Remove(int key) { if (this.ContainsKey(key)) { this._list.RemoveAt(key); return true; } else return false; }

        public sealed override void Clear() { this._list.Clear(); }

        // ******** From IComposite<IList<TSource>> ********
        IList<T> IComposite<IList<T>>.Base { get { return this._list; } }
    }

    // ***** VeiledListArray ******
    [Serializable]
    internal class VeiledListArray<T> : VeiledKeyValueSizeFixedCollectionCore<int, T>, IIOList<T>
    {
        internal readonly IList<T> _list;

        // ******** KeyValueCollectionをインスタンス化する ********
        internal VeiledListArray(IList<T> list)
            : base(list)
        {
            // As in VeiledList, the base constructor receives list before this check runs.
            Checker.ArgumentNotNull(list, 1);

            this._list = list;
        }

        // ******** From IDimension ********
        public sealed override int Dim { get { return this._list.Count; } }

        public override bool IsReadOnly { get { return this._list.IsReadOnly; } }

        protected sealed override TensorTypes IndexModeImpl() { return this._list.IndexMode(); }

        protected sealed override IEnumerable<Int32> KeysEnumImpl() { return this.IndexesCore(); }

        // ******** From IKeyValueCollection ********
        protected sealed override T GetItemCore(int i) { return this._list[i]; }

        /// <summary>
        /// Virtual so that VeiledListArrayOut can replace it with a throwing version. Here i is
        /// checked against Dim before the list is written.
        /// </summary>
        protected override void SetItemCore(T item, int i)
        {
            Checker.ArgumentInnerRange(this.Dim, i, 1);
            this._list[i] = item;
        }

        public sealed override Boolean ContainsKey(Int32 key) { return (uint)key < (uint)this.Dim; }

        // ******** From ICollection ********
        public sealed override Boolean Contains(T item) { return this._list.Contains(item); }

        public sealed override Int32 IndexOf(T item) { return this._list.IndexOf(item); }

        public sealed override void CopyTo(T[] array, int arrayIndex)
        {
            this._list.CopyTo(array, arrayIndex);
        }

        // ******** From IComposite<IList<TSource>> ********
        IList<T> IComposite<IList<T>>.Base { get { return this; } }
    }

    // ******** VeiledListArrayOut ********
    [Serializable]
    internal sealed class VeiledListArrayOut<T> : VeiledListArray<T>
    {
        // ******** ArrayOutをインスタンス化する ********
        internal VeiledListArrayOut(IList<T> array)
            : base(array)
        {
        }

        /// <summary>
        /// Reports read-only regardless of the wrapped list, which matches the SetItemCore override
        /// below that throws.
        /// </summary>
        public sealed override bool IsReadOnly { get { return true; } }

        protected sealed override void SetItemCore(T item, int i) { throw Checker.NotSupported(1); }
    }
}
