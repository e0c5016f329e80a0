/*
 * Abstract base that builds dictionary-, list- and collection-style members out of a few derived
 * hooks: KeysEnumImpl gives the keys, GetItemCore and SetItemCore read and write by key, and Add,
 * Remove, IsReadOnly, IsSizeFixedImpl and IndexModeImpl describe or change the shape. Values,
 * pairs and key views are computed on demand from these hooks, so nothing here stores elements.
 * The Keys and Values views are created once and cached in nonserialized fields. SyncRoot is
 * borrowed from the wrapped items when they are a collection and is otherwise created lazily. The
 * size-fixed subclass forces the read-only Base view and rejects structural changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    /// <summary>提供Dictionary风格集合的通用实现。</summary>
    [Serializable]
    internal abstract class VeiledKeyValueCollectionCore<TKey, TValue>
        : PelsaVanCore.NonElement, IIOKeyValueCollection<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>>, ISyncCollection
    {
        /// <summary>由派生类提供键的枚举。</summary>
        protected abstract IEnumerable<TKey> KeysEnumImpl();
        /// <summary>获取集合中元素个数。</summary>
        public abstract int Dim { get; }

        /// <summary>获取集合元素。</summary>
        /// <param name="i">元素对象的键。</param>
        /// <returns>元素。</returns>
        protected abstract TValue GetItemCore(TKey i);

        /// <summary>设置集合元素。</summary>
        /// <param name="item">将写入的元素。</param>
        /// <param name="i">元素对象的键。</param>
        protected abstract void SetItemCore(TValue item, TKey i);

        /// <summary>将对象添加到末尾。</summary>
        /// <param name="item">对象。</param>
        public abstract void Add(TValue item);

        /// <summary>删除集合中与键值相关联的元素。</summary>
        public abstract bool Remove(TKey key);

        /// <summary>由派生类提供该集合是否元素数量固定。</summary>
        protected abstract bool IsSizeFixedImpl();
        /// <summary>由派生类提供该集合可索引性。</summary>
        protected abstract Numerics.TensorTypes IndexModeImpl();

        /// <summary>由派生类继承并提供集合对象的值的枚举集。</summary>
        /// <returns>对象的值的枚举集。</returns>
        protected virtual ICollection<TValue> ValuesCoreImpl()
        {
            // The default value view forwards every member to this owner; a derived class that is
            // itself an ICollection<TValue> can return this instead.
            return new ValueCollection(this);
        }

        /// <summary>由派生类继承并提供集合对象的键的枚举集。</summary>
        /// <returns>对象的键的枚举集。</returns>
        protected virtual ICollection<TKey> KeysCoreImpl()
        {
            // The default key view, which also forwards everything to this owner.
            return new KeyCollection(this);
        }

        [NonSerialized]
        private ICollection<TValue> _values;
        /// <summary>保存并返回由<see cref="ValuesCoreImpl"/>得到的值。</summary>
        private ICollection<TValue> ValuesCore()
        {
            // Reached only while _values is null, so ValuesCoreImpl runs once per instance, and
            // again only after deserialization has left the field null.
            _values = ValuesCoreImpl();
            return _values;
        }
        [NonSerialized]
        private ICollection<TKey> _keys;
        /// <summary>保存并返回由<see cref="KeysCoreImpl"/>得到的值。</summary>
        private ICollection<TKey> KeysCore()
        {
            // Same once-only caching as ValuesCore, applied to the key view.
            _keys = KeysCoreImpl();
            return _keys;
        }
        /// <summary>返回集合对象的值的枚举集。</summary>
        public ICollection<TValue> Values { get { return _values ?? ValuesCore(); } }
        /// <summary>返回集合对象的键的枚举集。</summary>
        public ICollection<TKey> Keys { get { return _keys ?? KeysCore(); } }

        /// <summary>
        /// The dictionary face returned by Base: either this object, when a derived class is itself
        /// an IDictionary, or a ReadOnlyKeyValueCollection wrapping it.
        /// </summary>
        private readonly IDictionary<TKey, TValue> __dict_base;

        /// <summary>
        /// <para>根据集合所属对象生成<see cref="__dict_base"/>。</para>
        /// <para>强制<see cref="__dict_base"/>只读时没有特别处理，因为<see cref="ReadOnlyKeyValueCollection{TKey, TValue}"/>已经回避了它。</para>
        /// </summary>
        protected VeiledKeyValueCollectionCore(object items, bool readonlyMode = false)
        {
            // A wrapped ISyncCollection or ICollection lends its SyncRoot, so locking this wrapper
            // and locking the source use the same object; other inputs leave _sync_root null for
            // the SyncRoot getter to fill.
            TypeInference.TypeSwitch(TypeInference.Cash(items))
                .Case<ISyncCollection>(cast => _sync_root = cast.SyncRoot)
                .Case<ICollection>(cast => _sync_root = cast.SyncRoot);
            // Types that do not implement IDictionary themselves get a ReadOnlyKeyValueCollection
            // over this object.
            __dict_base = this as IDictionary<TKey, TValue> ?? new ReadOnlyKeyValueCollection<TKey, TValue>(this);
            // readonlyMode only matters when this object is its own IDictionary and reports itself
            // writable; then it is replaced by a read-only wrapper. The size-fixed subclass always
            // passes true.
            if (readonlyMode && !__dict_base.IsReadOnly) __dict_base = new ReadOnlyKeyValueCollection<TKey, TValue>(this);
        }

        /// <summary>如果内容都为字符类型则返回所有元素字符的连结体字符串，否则返回元素个数的字符串表示形式。</summary>
        public override string ToString() { return this.ToOutString(); }

        /// <summary>返回可以判定当前类是哪种集合类型的枚举。</summary>
        /// <returns>可以判定当前类是哪种集合类型的枚举。</returns>
        public Numerics.TensorTypes Type
        {
            get
            {
                // The flags are combined with OR: always Vector, plus the index-mode flags from
                // IndexModeImpl, plus ReadOnly and SizeFixed when those checks hold; a writable,
                // growable collection gets neither of the last two.
                return CollectionExtensions.IndexMode(IndexModeImpl())
                    | Numerics.TensorTypes.Vector
                    | (IsReadOnly ? Numerics.TensorTypes.ReadOnly : Numerics.TensorTypes.Empty)
                    | (IsSizeFixedImpl() ? Numerics.TensorTypes.SizeFixed : Numerics.TensorTypes.Empty);
            }
        }

        /// <summary>表示访问/编辑时貌似具有索引器的东西。这是一种隐式实现方式。当从<see cref="IVector{T}"/>调用时，可能会为空引用异常。</summary>
        TValue IKeyValueCollection<TKey, TValue>.this[TKey index] { get { return this.GetItemCore(index); } }

        /// <summary>强制删除指定名称对应条目的方法。(直接调用<see cref="Remove(TKey)"/>)</summary>
        public void RemoveAt(TKey index) { this.Remove(index); }
        /// <summary>强制删除指定名称对应条目并返回其值的方法。(依次调用First/<see cref="Remove(TKey)"/>)</summary>
        public TValue GetRemoved()
        {
            // An empty collection fails here, before First() is called on the keys.
            Checker.StateTrue(this.Dim > 0, 1, "Count 0 List");
            // The first key follows KeysEnumImpl order; for a VeiledConvertedList that is index 0.
            var key = this.Indexes.First();
            // The value is read before Remove because removal may shift or drop what the key
            // refers to. For a converted list over [5, 6, 7] this returns 5 and leaves [6, 7]; on
            // the size-fixed subclass Remove throws NotSupported after the read.
            var result = this.GetItemCore(key);
            this.Remove(key);
            return result;
        }

        /// <summary>返回集合中已定义的所有键。</summary>
        public IEnumerable<TKey> Indexes { get { return this.KeysEnumImpl(); } }

        /// <summary>
        /// <para>访问/编辑时貌似具有索引器的东西。</para>
        /// </summary>
        public TValue this[TKey index]
        {
            get
            {
                return this.GetItemCore(index);
            }
            set
            {
                // Setting goes through SetItemCore, so whether it overwrites or does something
                // else is up to the derived class.
                this.SetItemCore(value, index);
            }
        }

        /// <summary>返回枚举对象的值的枚举器对象。</summary>
        public IEnumerator<TValue> GetEnumerator()
        {
            // Select is deferred, so each value is read through GetItemCore only when the
            // enumerator advances and reflects the state at that moment.
            var result = this.KeysEnumImpl().Select(i => this.GetItemCore(i)).GetEnumerator();
            return result;
        }

        /// <summary>返回循环访问集合的枚举数。</summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #region Redundant
        /// <summary>以集合基础对象的表现输出。</summary>
        public IDictionary<TKey, TValue> Base { get { return this.__dict_base; } }

        /// <summary>派生类可以重写这个方法，返回值以标示集合自身的访问是否同步。</summary>
        public virtual bool IsSynchronized { get { return false; } }

        /// <summary>
        /// Not serialized, so a deserialized instance gets a fresh object from SyncRoot rather than
        /// the source collection's root.
        /// </summary>
        [NonSerialized]
        private object _sync_root;
        /// <summary>获取可用于同步 对象的<see cref="Object"/>。</summary>
        public object SyncRoot
        {
            get
            {
                // The lock keeps two first callers from creating two different roots; once set,
                // the same object is always returned.
                lock (this) if (_sync_root == null) _sync_root = new object();
                return _sync_root;
            }
        }

        /// <summary>派生类可以重写该方法以确定集合是否包含指定的键。</summary>
        public virtual bool ContainsKey(TKey key) { return this.KeysEnumImpl().Contains(key); }

        /// <summary>派生类可以重写该方法以确定集合是否实现只读方式。</summary>
        public virtual bool IsReadOnly { get { return false; } }

        /// <summary>派生类可以重写该方法以确定如何移除集合中的全部元素。</summary>
        public virtual void Clear()
        {
            // The default clear removes each key yielded by Indexes through Remove(TKey);
            // VeiledConvertedList overrides this with a direct clear, and the size-fixed subclass
            // throws.
            foreach (var key in this.Indexes)
                this.Remove(key);
        }

        /// <summary>派生类可以重写该方法以确定如何返回指定键的对象。</summary>
        public virtual bool TryGetValue(TKey key, out TValue value)
        {
            // A missing key gives default(TValue) and false instead of an exception.
            if (this.ContainsKey(key))
            {
                value = this.GetItemCore(key);
                return true;
            }
            value = default(TValue);
            return false;
        }

        /// <summary>派生类可以重写该方法以确定如何判断集合中是否包含它。</summary>
        public virtual bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // A pair matches only when its key exists and object.Equals agrees on the value, so a
            // null value matches a stored null.
            var result = this.KeysEnumImpl().Contains(item.Key)
                && object.Equals(this.GetItemCore(item.Key), item.Value);
            return result;
        }

        /// <summary>返回集合的元素个数。</summary>
        public int Count { get { return this.Dim; } }

        /// <summary>将元素添加到指定的键。如果键不存在，会报错。</summary>
        public void Add(TKey key, TValue value) { this.SetItemCore(value, key); }
        /// <summary>将<see cref="KeyValuePair{TKey, TValue}"/>某元素添加到设计键。如果键不存在，会报错。</summary>
        public void Add(KeyValuePair<TKey, TValue> item) { this.SetItemCore(item.Value, item.Key); }

        /// <summary>将集合的元素转储到数组。</summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Pairs come out in KeysEnumImpl order and are copied starting at arrayIndex.
            this.GetPairs().CopyTo(array, arrayIndex);
        }

        /// <summary>从集合中移除键和对象指定的元素。</summary>
        /// <param name="item"><see cref="KeyValuePair{TKey, TValue}"/>对象。</param>
        /// <returns>如果成功移除则为true，否则为false。</returns>
        public bool Remove(KeyValuePair<TKey, TValue> item) { return this.Remove(item.Key); }

        /// <summary>返回枚举一个集合的枚举数。</summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            // Explicit, so the public GetEnumerator keeps yielding values; pairs are enumerated
            // only through this interface.
            return this.GetPairs().GetEnumerator();
        }

        /// <summary>返回<see cref="KeyValuePair{TKey, TValue}"/>的枚举集。</summary>
        /// <returns>由所有<see cref="KeyValuePair{TKey, TValue}"/>构成的枚举集。</returns>
        protected IEnumerable<KeyValuePair<TKey, TValue>> GetPairs()
        {
            // Pairs each key from KeysEnumImpl with the value GetItemCore returns for it, and is
            // rebuilt from the hooks on each call.
            var result = this.KeysEnumImpl().ZipValue(this.GetItemCore);
            return result;
        }
        #endregion Redundant
        #region NonDictionary
        /// <summary>
        /// A live key view that keeps only the owner reference and asks the owner for every answer.
        /// </summary>
        class KeyCollection
            : PelsaVanCore.NonElement, ICollection<TKey>
        {
            VeiledKeyValueCollectionCore<TKey, TValue> _owner;

            public KeyCollection(VeiledKeyValueCollectionCore<TKey, TValue> owner)
            {
                Checker.ArgumentNotNull(owner, 1);
                _owner = owner;
            }

            public void Add(TKey item)
            {
                // Stores default(TValue) under the key through the owner's Add(TKey, TValue),
                // which writes via SetItemCore instead of calling the abstract Add.
                _owner.Add(item, default(TValue));
            }

            public void Clear()
            {
                _owner.Clear();
            }

            public bool Contains(TKey item)
            {
                return _owner.ContainsKey(item);
            }

            public void CopyTo(TKey[] array, int arrayIndex)
            {
                // Copies the keys in KeysEnumImpl order, starting at arrayIndex.
                _owner.KeysEnumImpl().CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return _owner.Count; }
            }

            public bool IsReadOnly
            {
                get { return _owner.IsReadOnly; }
            }

            public bool Remove(TKey item)
            {
                // Removes the owner's whole entry for this key, value included.
                return _owner.Remove(item);
            }

            public IEnumerator<TKey> GetEnumerator()
            {
                return _owner.KeysEnumImpl().GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _owner.KeysEnumImpl().GetEnumerator();
            }

            public override string ToString()
            {
                // The text is the owner's type string followed by this view's own type string.
                var result = this._owner.GetType().ToTypeString() + this.ToTypeString();
                return result;
            }
        }

        /// <summary>
        /// A live value view that forwards each call to the owner's value-based members.
        /// </summary>
        class ValueCollection
            : PelsaVanCore.NonElement, ICollection<TValue>
        {
            VeiledKeyValueCollectionCore<TKey, TValue> _owner;

            public ValueCollection(VeiledKeyValueCollectionCore<TKey, TValue> owner)
            {
                Checker.ArgumentNotNull(owner, 1);
                _owner = owner;
            }

            public void Add(TValue item)
            {
                // Binds to the owner's Add(TValue), so on the size-fixed subclass adding through
                // Values throws as well.
                _owner.Add(item);
            }

            public void Clear()
            {
                _owner.Clear();
            }

            public bool Contains(TValue item)
            {
                // Binds to the owner's Contains(TValue), not to the pair overload.
                return _owner.Contains(item);
            }

            public void CopyTo(TValue[] array, int arrayIndex)
            {
                // Lands in the owner's CopyTo(TValue[]), which copies from Values through an
                // IEnumerable extension and so does not call back here.
                _owner.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return _owner.Count; }
            }

            public bool IsReadOnly
            {
                get { return _owner.IsReadOnly; }
            }

            public bool Remove(TValue item)
            {
                // Uses the owner's Remove(TValue), which removes at most one matching entry.
                return _owner.Remove(item);
            }

            public IEnumerator<TValue> GetEnumerator()
            {
                return _owner.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _owner.GetEnumerator();
            }

            public override string ToString()
            {
                var result = this._owner.GetType().ToTypeString() + this.ToTypeString();
                return result;
            }
        }
        #endregion NonDictionary
        #region List
        /// <summary>
        /// A linear scan in key order where the first key whose value object.Equals item wins. With
        /// no match FirstOrDefault yields a default pair, so the result is default(TKey), for
        /// example 0 for int keys.
        /// </summary>
        public virtual TKey IndexOf(TValue item)
        {
            var result = this.GetPairs()
                .Where(pair => object.Equals(pair.Value, item)).FirstOrDefault().Key;
            return result;
        }

        public virtual bool Contains(TValue item)
        {
            // The explicit type argument picks the value sequence over the pair sequence, and the
            // comparison uses the default equality comparer.
            var result = this.AsEnumerable<TValue>().Contains(item);
            return result;
        }

        public virtual void CopyTo(TValue[] array, int arrayIndex)
        {
            // Values is typed ICollection<TValue>; AsEnumerable makes the CopyTo call bind
            // statically to the IEnumerable extension instead of ValueCollection.CopyTo, which
            // forwards back here.
            this.Values.AsEnumerable().CopyTo(array, arrayIndex);
        }

        public virtual void Insert(TKey index, TValue item)
        {
            // By default inserting just writes through SetItemCore, the same as the setter;
            // VeiledConvertedList overrides it to insert and shift.
            this.SetItemCore(item, index);
        }

        public virtual bool Remove(TValue item)
        {
            // Because of the || short-circuit, once one Remove succeeds the later matches are
            // skipped: with values [a, b, a] at keys 0, 1 and 2, removing a removes only key 0 and
            // returns true.
            var result = this.GetPairs()
                .Where(pair => object.Equals(pair.Value, item))
                .Aggregate(false, (seed, next) => seed || this.Remove(next));
            return result;
        }
        #endregion
    }

    /// <summary>提供Dictionary风格集合的通用实现。</summary>
    [Serializable]
    internal abstract class VeiledKeyValueSizeFixedCollectionCore<TKey, TValue>
        : VeiledKeyValueCollectionCore<TKey, TValue>
    {
        /// <summary>
        /// Passes true, so Base is always a read-only view.
        /// </summary>
        protected VeiledKeyValueSizeFixedCollectionCore(object items)
            : base(items, true)
        { }
        /// <summary>
        /// Add, Insert, both Remove overloads and Clear all throw, but the indexer setter and
        /// Add(TKey, TValue) still write through SetItemCore, so values can change while the size
        /// cannot.
        /// </summary>
        protected sealed override bool IsSizeFixedImpl() { return true; }
        public sealed override void Add(TValue item) { throw Checker.NotSupported(1); }
        public sealed override void Insert(TKey index, TValue item) { throw Checker.NotSupported(1); }
        public sealed override bool Remove(TValue item) { throw Checker.NotSupported(1); }
        public sealed override bool Remove(TKey key) { throw Checker.NotSupported(1); }
        public sealed override void Clear() { throw Checker.NotSupported(1); }

        /// <summary>
        /// Sealed at the default forwarding views; since those forward to the throwing members,
        /// removing or clearing through Keys or Values, and adding through Values, throws too.
        /// </summary>
        protected sealed override ICollection<TKey> KeysCoreImpl()
        {
            return base.KeysCoreImpl();
        }

        protected sealed override ICollection<TValue> ValuesCoreImpl()
        {
            return base.ValuesCoreImpl();
        }
    }
}
