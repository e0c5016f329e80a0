/*
 * Presents an IList<TOriginal> as a list of T by converting elements through an IValueConverter on
 * every read and write, without copying or caching converted values. Reads go through GetItemCore.
 * Writes, inserts and searches first convert T back to TOriginal and only then touch the wrapped
 * list. Size, read-only state and index mode all come from that wrapped list.
 */
using System;
using PelsaVan.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
    /// <summary>包含特殊规则的泛型类的实现。</summary>
    [Serializable]
    internal class VeiledConvertedList<T, TOriginal>
        : VeiledKeyValueCollectionCore<int, T>, IIOList<T>, IList<T>
    {
        private readonly IList<TOriginal> _list;
        private readonly IValueConverter<T, TOriginal> _converter;

        IList<T> IComposite<IList<T>>.Base { get { return this; } }

        #region Construction
        /// <summary>构造函数。</summary>
        internal VeiledConvertedList(IList<TOriginal> list, IValueConverter<T, TOriginal> converter)
            : base(list)
        {
            Checker.ArgumentNotNull(list, 1);
            Checker.ArgumentNotNull(converter, 1);
            this._list = list;
            this._converter = converter;
        }
        #endregion
        #region Override
        public sealed override int Dim { get { return this._list.Count; } }

        public override bool IsReadOnly
        {
            get
            {
                return this._list.IsReadOnly;
            }
        }

        protected override bool IsSizeFixedImpl()
        {
            return this._list.EditMode().IsFixedSize();
        }

        protected sealed override Numerics.TensorTypes IndexModeImpl()
        {
            return this._list.IndexMode();
        }

        protected sealed override IEnumerable<int> KeysEnumImpl()
        {
            return this.IndexesCore();
        }

        /// <summary>
        /// Converted afresh on each access, so a change made directly to the wrapped list shows up
        /// at the next read.
        /// </summary>
        protected override T GetItemCore(int i)
        {
            return _converter.Convert(this._list[i]);
        }

        protected override void SetItemCore(T item, int i)
        {
            // Writes overwrite in place; the inherited Add(int, T) also lands here, so it replaces
            // the element at that index instead of inserting.
            this._list[i] = _converter.Convert(item);
        }

        public override void Add(T item)
        {
            this._list.Add(_converter.Convert(item));
        }

        public override bool Remove(T item)
        {
            // The search happens in TOriginal terms, so whether it matches depends on the equality
            // of the converted value, not on that of T.
            return this._list.Remove(_converter.Convert(item));
        }

        public sealed override bool ContainsKey(int key)
        {
            // Keys are positions 0 to Dim - 1, checked by range instead of by scanning
            // KeysEnumImpl.
            return 0 <= key && key < this.Dim;
        }
        public override bool Remove(int key)
        {
            if (ContainsKey(key))
            {
                // Removing shifts the later elements down, so each later key now refers to the
                // element that followed it.
                _list.RemoveAt(key);
                return true;
            }
            return false;
        }
        public sealed override bool Contains(T item)
        {
            return this._list.Contains(_converter.Convert(item));
        }

        public sealed override int IndexOf(T item)
        {
            return this._list.IndexOf(this._converter.Convert(item));
        }

        protected sealed override System.Collections.Generic.ICollection<T> ValuesCoreImpl()
        {
            // The list itself serves as Values, so the base's ValueCollection is never built for
            // this type.
            return this;
        }

        public override void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// Unlike the inherited Insert, which only writes through SetItemCore, this inserts and
        /// shifts the later elements up.
        /// </summary>
        public override void Insert(int index, T item)
        {
            this._list.Insert(index, this._converter.Convert(item));
        }
        #endregion
    }
}
