/*
 * Keeps a plain List<T> and also exposes it as an IDictionary<int, T> whose keys are the current
 * positions 0 to Count - 1, so a key names a position, not a stored identity. Dictionary-style Add
 * and Remove go through List<T>.Insert and RemoveAt, which shift the later elements and so
 * renumber their keys. A KeyCollection view over the owner is kept in a nonserialized field and
 * rebuilt by every constructor and after deserialization. Values, both IComposite.Base members and
 * the vector members hand back the list itself or its count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    /// <summary>表示可按照索引单独访问的强类型对象列表。</summary>
    /// <typeparam name="T">列表中元素的类型。</typeparam>
    [Serializable]
    internal sealed class SubList<T>
        : List<T>, IIOList<T>, IList<T>, IVectorSetter<T>, IIOVector<T>, IVector<T>, IDictionary<int, T>, IDeserializationCallback
    {
        #region ==========CalculationAttempt==========
        /// <summary>企图阻止对System.Object Equals(System.Object, System.Object)的错误调用而导致的循环调用。</summary>
        /// <param name="objA">要比较的第一个 System.Object，或 null。</param>
        /// <param name="objB">要比较的第二个 System.Object，或 null。</param>
        /// <returns>如果使用指定的比较程序确定 objA 等于 objB，则为 true；否则为 false。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            // Forwards to object.Equals; the static new hides the inherited static member when it
            // is called through this class name.
            return object.Equals(objA, objB);
        }

        /// <summary>企图阻止对System.Object.ReferenceEquals(System.Object, System.Object)的错误调用而导致的循环调用。</summary>
        /// <param name="objA">要比较的第一个 System.Object，或 null。</param>
        /// <param name="objB">要比较的第二个 System.Object，或 null。</param>
        /// <returns>如果 System.Object.ReferenceEquals(System.Object, System.Object) 指定的对象相等，则为 true；否则， 为 false。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>企图阻止对System.Object.Equals(System.Object)的错误调用而导致的循环调用。</summary>
        /// <param name="obj">作为比较对象的对象。</param>
        /// <returns>如果指定的对象等于当前对象，则为 true；否则为 false。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            // Keeps the reference-based equality inherited through List<T>, so two SubLists
            // holding equal elements are still unequal.
            return base.Equals(obj);
        }

        /// <summary>企图阻止对System.Object.GetHashCode()的错误调用而导致的循环调用。</summary>
        /// <returns>用作特定类型的哈希函数。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            // Matches Equals by keeping the inherited identity hash.
            return base.GetHashCode();
        }
        #endregion
        #region ==========ListConstruction==========
        /// <summary>按照索引单独访问的强类型对象列表构造的基本构造函数。</summary>
        internal SubList()
            : base()
        {
            // Every constructor must build the key view here, because Keys returns _keys directly
            // and would otherwise return null.
            Initializing();
        }

        /// <summary>按照索引单独访问的强类型对象列表构造函数由传入的特定初始容量预分配初始容量，否则会派生自<see cref="List`1"/>类型。</summary>
        /// <param name="capacity">自定义初始容量。</param>
        internal SubList(int capacity)
            : base(capacity)
        {
            Initializing();
        }

        /// <summary>由特定的枚举集预分配并能够把其中所有元素构造为列表元素的默认构造函数。</summary>
        /// <remarks>不要求输入该数据源除了<see cref="IEnumerable{T}"/>外没有任何其它要求。</remarks>
        /// <param name="collection">可被枚举的对象。</param>
        internal SubList(IEnumerable<T> collection)
            : base(collection)
        {
            Initializing();
        }
        #endregion
        #region ==========Additions==========

        /// <summary>
        /// _keys is not serialized, so a deserialized list has it null until this rebuilds it;
        /// without this callback Keys would return null.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            Initializing();
        }

        /// <summary>
        /// Key view bound to this list; it holds no key data of its own, so it always reflects the
        /// current Count.
        /// </summary>
        [NonSerialized]
        private KeyCollection _keys;

        /// <summary>初始化公开实现使用的内部组件。</summary>
        private void Initializing()
        {
            _keys = new KeyCollection(this);
        }

        /// <summary>输出该类型对象的集合类型及其元素个数。</summary>
        /// <returns>输出该类对象的集合类型及其元素个数。</returns>
        public override string ToString()
        {
            return this.ToOutString();
        }
        #endregion

        /// <summary>
        /// Live ICollection&lt;int&gt; view of the positions; each member forwards to the owning
        /// SubList, so changes to the list show at once.
        /// </summary>
        class KeyCollection
            : ICollection<int>
        {
            SubList<T> _owner;

            public KeyCollection(SubList<T> owner)
            {
                Checker.ArgumentNotNull(owner, 1);
                _owner = owner;
            }

            public void Add(int item)
            {
                // Inserts default(T) at position item, so for [a, b] Add(1) gives [a, default, b]
                // and b moves to key 2.
                _owner.Add(item, default(T));
            }

            public void Clear()
            {
                _owner.Clear();
            }

            public bool Contains(int item)
            {
                // A range check only: with Count 3, keys 0, 1 and 2 are contained, while 3 and -1
                // are not.
                return _owner.ContainsKey(item);
            }

            public void CopyTo(int[] array, int arrayIndex)
            {
                _owner.Indexes.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return _owner.Count; }
            }

            public bool IsReadOnly
            {
                get { return _owner.IsReadOnly; }
            }

            public bool Remove(int item)
            {
                // Binds to SubList.Remove(int key), removing the element at that position rather
                // than an element equal to the number.
                return _owner.Remove(item);
            }

            public IEnumerator<int> GetEnumerator()
            {
                return _owner.Indexes.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return _owner.Indexes.GetEnumerator();
            }
        }

        /// <summary>
        /// The vector's dimension is just the element count.
        /// </summary>
        public int Dim { get { return this.Count; } }

        public Numerics.TensorTypes Type
        {
            get
            {
                // The reported type flags are always Empty, whatever the contents.
                return PelsaVan.Numerics.TensorTypes.Empty;
            }
        }



        public bool IsSynchronized
        {
            // Read through the list's non-generic ICollection view, since List<T> implements
            // IsSynchronized and SyncRoot explicitly.
            get { return TypeInference.ReturnAs<ICollection>(this).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return TypeInference.ReturnAs<ICollection>(this).SyncRoot; }
        }
        public IEnumerable<int> Indexes
        {
            // Rebuilt by IndexesCore on each access, so it reflects the list as it is at that
            // moment.
            get { return this.IndexesCore(); }
        }
        public T GetRemoved()
        {
            // RemoveAt is handed over as the removal step, so whichever key GetRemovedCore picks
            // is removed by position.
            return this.GetRemovedCore<int, T>(RemoveAt);
        }
        #region NonList
        /// <summary>
        /// Both composite views return this list itself, with no wrapper.
        /// </summary>
        IDictionary<int, T> IComposite<IDictionary<int, T>>.Base { get { return this; } }
        IList<T> IComposite<IList<T>>.Base { get { return this; } }
        #endregion
        #region Dictionary
        /// <summary>
        /// Always writable; because the class lists IList&lt;T&gt; again, this public property also
        /// answers ICollection&lt;T&gt;.IsReadOnly, which List&lt;T&gt; implements explicitly.
        /// </summary>
        public bool IsReadOnly { get { return false; } }
        public ICollection<int> Keys { get { return this._keys; } }
        /// <summary>
        /// The list is its own value collection, with values in key order.
        /// </summary>
        public ICollection<T> Values { get { return this; } }

        public void Add(int key, T value)
        {
            // Adding by key inserts rather than overwrites: for [a, b], Add(0, x) gives [x, a, b]
            // and every old key moves up by one. A key equal to Count appends.
            this.Insert(key, value);
        }

        public void Add(KeyValuePair<int, T> item)
        {
            this.Insert(item.Key, item.Value);
        }

        public bool Remove(int key)
        {
            // Out-of-range keys return false instead of reaching RemoveAt; removing a key shifts
            // the later elements down, so the old key + 1 becomes key.
            if (this.ContainsKey(key))
            {
                this.RemoveAt(key);
                return true;
            }
            return false;
        }

        public bool Remove(KeyValuePair<int, T> item)
        {
            // Only the key is used; the pair's value is not compared before the element is
            // removed.
            return this.Remove(item.Key);
        }

        public bool Contains(KeyValuePair<int, T> item)
        {
            return this.ContainsCore(item);
        }

        public bool ContainsKey(int key)
        {
            // The keys are exactly the positions 0 to Count - 1.
            return 0 <= key && key < this.Count;
        }

        public bool TryGetValue(int key, out T value)
        {
            if (this.ContainsKey(key))
            {
                value = this[key];
                return true;
            }
            value = default(T);
            return false;
        }

        public void CopyTo(KeyValuePair<int, T>[] array, int arrayIndex)
        {
            // The explicit type argument picks the pair sequence out of the two IEnumerable
            // interfaces this class has, and that sequence is copied starting at arrayIndex.
            this.AsEnumerable<KeyValuePair<int, T>>().CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Explicit, so foreach on a SubList still uses the element enumerator of List&lt;T&gt;;
        /// pairs are enumerated only through the dictionary or IEnumerable&lt;KeyValuePair&gt;
        /// view.
        /// </summary>
        IEnumerator<KeyValuePair<int, T>> IEnumerable<KeyValuePair<int, T>>.GetEnumerator()
        {
            return this.GetEnumeratorPairCore();
        }
        #endregion
    }
}
