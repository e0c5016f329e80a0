/*
 * Presents a source sequence as an IList<T> whose indices can run past its end. Indices below
 * ReadCount() go to a store owned by a subclass, and everything after that lives in _over, so a
 * logical index equals ReadCount() plus the position in _over. When a read or write reaches past
 * both, the gap is filled with values from the _default factory; a null factory turns expansion
 * off. Create picks one of three nested subclasses: Wrap reads through to an existing IList<T>,
 * Enumerating buffers an IEnumerable<T> lazily, and Simple keeps everything in _over. Create then
 * attaches an IDataHead taken from the arguments or from a Name, Key or Label property of the
 * source.
 */
using PelsaVan.Data;
using PelsaVan.Numerics;
using PelsaVan.Reflection;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// Subclasses supply the leading store through ReadTo, SetTo, RemoveAtCore, ReadCount,
    /// ReadToEnd and Dispose. The index hooks return false when the index lies outside that store,
    /// and the base class then falls back to _over.
    /// </summary>
    public abstract class ExpandingList<T> : PelsaVanCore.NonElement, IList<T>
    {
        /// <summary>
        /// 指定の列挙から拡張リストを生成して返します。
        /// * IList<T>を継承したものならそれをラップします。
        /// * ICollection<T>、IEnumerable<T>を継承したものなら列挙しながら格納します。
        /// * 上記以外は空のリストを返します。
        /// </summary>
        public static ExpandingList<T> Create(Func<int, T> @default, IEnumerable<T> items = null, IDataHead data = null, TensorTypes editMode = TensorTypes.Normal)
        {
            bool @readonly = false;
            // The list starts out writable; DefaultSettingRefer may force read-only from editMode
            // and may set @default to null, which makes the list non-expanding.
            IList<T> refer = DefaultSettingRefer(ref @default, ref @readonly, items, editMode);

            // Case order matters: an IList<T> also matches the ICollection<T> and IEnumerable<T>
            // cases, so the most specific type is tested first. When no case matches, the result
            // is an empty Simple list.
            ExpandingList<T> ret = TypeInference.TypeSwitch<IEnumerable<T>, ExpandingList<T>>(TypeInference.Cash(items), null)
                .Case<IList<T>>(list =>
                {
                    // A non-null refer means the caller asked to build over the given list
                    // directly, so Simple keeps it as its overflow store instead of wrapping it.
                    // A read-only list is wrapped, so it never writes to the source.
                    if (refer == null || @readonly)
                        return TypeInference.ReturnAs<ExpandingList<T>>(new Wrap(list, @default,
                            @readonly || list.IsReadOnly));
                    else
                        return new Simple(@default, refer);
                })
                .Case<ICollection<T>>(collec => new Enumerating(collec, @default, @readonly || collec.IsReadOnly))
                .Case<IEnumerable<T>>(itemss => new Enumerating(itemss, @default, @readonly))
                .Default(() => new Simple(@default, @readonly));
            // An explicit data argument wins; otherwise the source itself is used when it
            // implements IDataHead.
            ret._data = data ?? items as IDataHead;
            // Failing that, the first public Name, Key or Label property with a parameterless
            // getter, found across the source's public type hierarchy, supplies a name. That name
            // becomes a data head typed by T; when none is found, Data stays null.
            if (items != null && ret._data == null)
                ret._data = items.GetType()
                    .GetInheritTypes(type => type.IsPublicAccessLevel())
                    .SelectMany(type => type.GetProperties())
                    .Where(prop => prop.Name == "Name" || prop.Name == "Key" || prop.Name == "Label")
                    .Select(prop => prop.GetGetMethod())
                    .Where(getter => getter != null && getter.GetParameters().Length == 0)
                    .Select(getter => getter.Invoke(items, null))
                    .Where()
                    .Select(name => name.ToString())
                    .Where()
                    .Select(name => DataSetExtensions.ToDataHead(name, typeof(T)))
                    .FirstOrDefault();
            return ret;
        }
        /// <summary>
        /// データセットを取得します。
        /// </summary>
        public IDataHead Data { get { return _data; } }
        /// <summary>
        /// 要素が足りないときに自動的に新たに作り出す挙動かどうかを示す値を取得します。
        /// </summary>
        public bool IsExpanding
        {
            // DefaultSettingRefer marks a fixed-size list by nulling the factory, and Add, Insert,
            // RemoveAt and Clear check this before changing anything.
            get { return !(_default is null); }
        }
        /// <summary>
        /// 読み取り専用かどうかを示す値を取得します。
        /// </summary>
        public bool IsReadOnlyValue
        {
            get { return _readonly; }
        }
        /// <summary>
        /// 現在保持している要素数を取得します。
        /// </summary>
        public int ValidCount
        {
            // Counts only what is stored now. For Enumerating, ReadCount grows as the source is
            // read, so this value can rise without any write; ICollection.Count calls ReadToEnd
            // first.
            get { return ReadCount() + _over.Count; }
        }
        private static IList<T> DefaultSettingRefer(ref Func<int, T> @default, ref bool @readonly, IEnumerable<T> items = null, TensorTypes editMode = TensorTypes.Normal)
        {
            IList<T> refer = items as IList<T>;
            if ((editMode & TensorTypes.Construct) == 0)
                refer = null;
            if (editMode.IsReadOnlyValue())
                @readonly = true;

            if (!@readonly && refer != null && refer.EditMode().IsReadOnlyValue())
                refer = null;
            if (refer != null && refer.EditMode().IsFixedSize())
                @default = null;
            if (editMode.IsFixedSize())
                @default = null;
            return refer;
        }

        private ExpandingList(Func<int, T> @default, IList<T> referBase)
        {
            _readonly = false;
            _default = @default;
            // This call matters only for its effect on the factory: a fixed-size referBase turns
            // expansion off. The returned list is discarded because referBase becomes _over
            // anyway, so writes land in the caller's list.
            DefaultSettingRefer(ref _default, ref _readonly, referBase, TensorTypes.Construct);
            _over = referBase;
        }
        private ExpandingList(Func<int, T> @default, bool @readonly)
        {
            _readonly = @readonly;
            _default = @default;
            DefaultSettingRefer(ref _default, ref _readonly);

            // With no source, everything lives in _over: a growable List<T> when expanding,
            // otherwise an empty array.
            if (IsExpanding)
                _over = new List<T>();
            else
                _over = new T[0];
        }

        private readonly bool _readonly;
        /// <summary>
        /// _listに格納されていない値をゲットした値を格納するリスト
        /// </summary>
        private readonly IList<T> _over;
        private readonly Func<int, T> _default;
        private IDataHead _data;

        T Default(int index)
        {
            // Factory exceptions are caught and handed to Checker.Inform; if that returns,
            // default(T) is used for the slot.
            if (_default != null)
                try { return _default(index); }
                catch (Exception err) { Checker.Inform(err); }
            return default(T);
        }

        protected abstract bool SetTo(int index, T value, bool insert);
        protected abstract bool RemoveAtCore(int index);
        protected abstract bool ReadTo(int index, out T value);
        protected abstract void ReadToEnd();
        protected abstract int ReadCount();
        protected abstract void Dispose();

        /// <summary>
        /// 指定の位置の値を取得/設定します。
        /// </summary>
        public T this[int index]
        {
            get
            {
                Checker.ArgumentTrue(index >= 0);
                T ret;
                // Lookup order is the subclass store first, then an existing _over slot, and only
                // then a new default.
                if (ReadTo(index, out ret))
                    return ret;

                // ExistsAt also pads _over with defaults up to index-1, so the Add below lands
                // exactly at index. Example: with ReadCount 2 and _over empty, reading index 5
                // pads indices 2, 3 and 4, then adds the default for 5, leaving 4 items in _over.
                var existsIndex = ExistsAt(index);
                if (existsIndex >= 0)
                    ret = _over[existsIndex];
                else
                {
                    ret = Default(index);
                    _over.Add(ret);
                }
                return ret;
            }
            set
            {
                Checker.StateTrue(!IsReadOnlyValue);
                Checker.ArgumentTrue(index >= 0);
                if (SetTo(index, value, false))
                    return;

                // This pads the same way as the getter. Example: writing index 5 after a 2-item
                // store with an empty _over adds defaults for 2 to 4, then the value at 5.
                var existsIndex = ExistsAt(index);
                if (existsIndex >= 0)
                    //サイズ拡張は行わずに、_overに格納します。
                    _over[existsIndex] = value;
                else
                    _over.Add(value);
            }
        }
        /// <summary>
        /// 指定の引数indexの場所がOverの部分の_over内Indexを返します。
        /// </summary>
        int ExistsAt(int index, bool addToBefore = true)
        {
            // Subtracting the store length maps a logical index to an _over position. An index
            // inside the store gives a negative number, for example index 1 with ReadCount 3 gives
            // -2, and callers treat every negative result as "not in _over".
            int readCount = ReadCount();

            var existsAt = index - readCount;
            if (existsAt < _over.Count)
                return existsAt;
            else
            {
                // Past the end of _over, padding fills indices from the current end up to but
                // excluding index, and then -1 is returned, so the caller decides what goes at
                // index itself.
                if (addToBefore)
                    for (int i = readCount + _over.Count; i < index; i++)
                        _over.Add(Default(i));
                return -1;
            }
        }

        public AccessTypes Access(int index)
        {
            // Reports flags without growing the list, which is why ExistsAt is called with
            // addToBefore false. An expanding list also reports CanWrite beyond its end, because a
            // write there would pad and store.
            var clas = AccessTypes.OutOfRange;
            if (index < 0)
                return clas;

            if (ReadTo(index, out var value))
            {
                clas |= AccessTypes.CanRead;
                if (!IsReadOnlyValue)
                    clas |= AccessTypes.CanWrite;
            }
            else
            {
                var existsIndex = ExistsAt(index, false);
                if (existsIndex >= 0)
                {
                    clas |= AccessTypes.CanRead;
                    if (!IsReadOnlyValue)
                        clas |= AccessTypes.CanWrite;
                }
            }
            if (IsExpanding)
                clas |= AccessTypes.CanWrite;

            return clas;
        }
        /// <summary>
        /// アイテムを追加します。
        /// </summary>
        public void Add(T item)
        {
            Checker.StateTrue(IsExpanding);
            Checker.StateTrue(!IsReadOnlyValue);

            // Index -1 is outside every shown subclass store, so SetTo returns false and the item
            // is appended to _over, after everything in the store.
            if (SetTo(-1, item, true))
                return;
            _over.Add(item);
        }
        public void Insert(int index, T item)
        {
            Checker.StateTrue(IsExpanding);
            Checker.StateTrue(!IsReadOnlyValue);
            Checker.ArgumentTrue(index >= 0);

            // Inside the store, the insert shifts store items. Past it, ExistsAt pads the gap and
            // the item goes into _over at that position, or at its end.
            if (SetTo(index, item, true))
                return;
            var existsIndex = ExistsAt(index);
            if (existsIndex >= 0)
                _over.Insert(existsIndex, item);
            else
                _over.Add(item);
        }

        /// <summary>
        /// 指定の整理番号の要素を削除します。
        /// </summary>
        public void RemoveAt(int index)
        {
            Checker.StateTrue(IsExpanding);
            Checker.StateTrue(!IsReadOnlyValue);
            Checker.ArgumentTrue(index >= 0);
            if (RemoveAtCore(index))
                return;

            // No padding happens here, so removing past the end does nothing. After a removal from
            // _over, the OverItemRemoved hook receives the logical index.
            var existsIndex = ExistsAt(index, false);
            if (existsIndex >= 0)
            {
                _over.RemoveAt(existsIndex);
                OverItemRemoved(index);
            }
        }
        /// <summary>
        /// すべての値を削除します。
        /// </summary>
        public void Clear()
        {
            Checker.StateTrue(IsExpanding);
            Checker.StateTrue(!IsReadOnlyValue);
            // Dispose empties the subclass store before _over is emptied; for Wrap this clears the
            // wrapped list itself.
            Dispose();
            _over.Clear();
        }
        protected virtual void OverItemRemoved(int index)
        { }
        /// <summary>
        /// 格納されている値を順番を一周する列挙子を取得します。
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // [Iの列挙]
            foreach (var index in Enumerable.Range(0, int.MaxValue))
            {
                // Indices are walked until neither the store nor _over has one. At the first index
                // past both, the gap is empty and ExistsAt pads nothing, so enumerating does not
                // grow the list; for Enumerating it pulls source items one step at a time.
                T value;
                if (ReadTo(index, out value))
                    yield return value;
                else
                {
                    var existsIndex = ExistsAt(index);
                    if (existsIndex >= 0)
                        yield return _over[existsIndex];
                    else
                        break;
                }
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        int IList<T>.IndexOf(T item) { return this.AsEnumerable().IndexOf(item); }
        int ICollection<T>.Count
        {
            get
            {
                // ReadToEnd drains a lazy source first, so Count includes every source item and
                // not just those read so far.
                this.ReadToEnd();
                return this.ValidCount;
            }
        }
        bool ICollection<T>.IsReadOnly
        {
            get { return IsReadOnlyValue && IsExpanding; }
        }
        bool ICollection<T>.Contains(T item)
        {
            return this.AsEnumerable().Contains(item);
        }
        bool ICollection<T>.Remove(T item)
        {
            Checker.StateTrue(IsExpanding);
            Checker.StateTrue(!IsReadOnlyValue);

            // The source is drained and all matching indexes are collected before anything is
            // removed, since removing while enumerating this list would shift later positions.
            this.ReadToEnd();
            var removeIndexes = (
                from index in Enumerable2.Indexed(this)
                where Equals(index.Element, item)
                select index
                ).SelectIndex().ToArray();
            if (removeIndexes.Length == 0)
                return false;
            // Removal runs from the highest index down so lower indexes stay valid. Example:
            // matches at 1 and 4 remove 4 first, then 1.
            foreach (var index in removeIndexes.Reverse())
                this.RemoveAt(index);
            return true;
        }
        /// <summary>
        /// 指定した配列に、ジェネリック コレクションのすべての要素をコピーします。
        /// </summary>
        /// <param name="array">コレクター</param>
        /// <param name="arrayIndex">コレクターのインデックス</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            Checker.ArgumentNotNull(array);
            int offset = 0;
            // A negative arrayIndex skips that many items instead. Example: -2 writes this[2] into
            // array[0], this[3] into array[1], and so on.
            if (arrayIndex < 0)
            {
                offset = -arrayIndex;
                arrayIndex = 0;
            }
            // The loop fills to the end of the array through the indexer, so an expanding list
            // grows with defaults when the array is longer than the stored items.
            for (int i = 0; i + arrayIndex < array.Length; i++)
                array[i + arrayIndex] = this[i + offset];
        }
        public sealed override string ToString()
        {
            // Example: with 3 items in the store and 2 in _over, the result is Data's text (or the
            // type string) followed by [3+2]; with nothing stored, it is followed by [].
            int readCount = ReadCount();
            int overCount = _over.Count;
            return (this.Data == null ? this.ToTypeString() : this.Data.ToString()) +
                "[" + (readCount > 0 ? readCount.ToString() : "") +
                (overCount > 0 ? "+" + overCount : "") +
                 "]";
        }

        /// <summary>
        /// 元データを持たず、すべての値を追加分として格納します。
        /// </summary>
        private class Simple : ExpandingList<T>
        {
            internal Simple(Func<int, T> @default, IList<T> refer)
                : base(@default, refer)
            { }
            internal Simple(Func<int, T> @default, bool @readonly)
                : base(@default, @readonly)
            { }
            /// <summary>
            /// Simple has no store of its own: every hook reports out of range, so the base class
            /// keeps all items in _over.
            /// </summary>
            protected sealed override bool SetTo(int index, T value, bool insert) => false;
            protected sealed override bool RemoveAtCore(int index) => false;
            protected sealed override bool ReadTo(int index, out T value)
            {
                value = default(T);
                return false;
            }
            protected sealed override void ReadToEnd()
            { }
            protected sealed override int ReadCount() => 0;
            protected sealed override void Dispose()
            { }
        }
        /// <summary>
        /// Wrap reads and writes through to an existing list, and indices at or beyond its Count go
        /// to _over. SetTo and RemoveAtCore touch the list only at indices it already has.
        /// </summary>
        private class Wrap : ExpandingList<T>
        {
            private readonly IList<T> _list;
            internal Wrap(IList<T> list, Func<int, T> @default, bool @readonly)
                : base(@default, @readonly)
            {
                Checker.ArgumentNotNull(list);
                _list = list;
            }
            private bool IsOverRange(int index)
            {
                T value;
                return !ReadTo(index, out value);
            }
            protected sealed override bool SetTo(int index, T value, bool insert)
            {
                if (IsOverRange(index))
                    return false;
                if (insert)
                    _list.Insert(index, value);
                else
                    _list[index] = value;
                return true;
            }
            protected sealed override bool RemoveAtCore(int index)
            {
                if (IsOverRange(index))
                    return false;
                _list.RemoveAt(index);
                return true;
            }
            protected sealed override bool ReadTo(int index, out T value)
            {
                if (index >= 0 && index < _list.Count)
                {
                    value = _list[index];
                    return true;
                }
                value = default(T);
                return false;
            }
            protected sealed override void ReadToEnd() { }
            protected sealed override int ReadCount() => _list.Count;
            /// <summary>
            /// Clear on this wrapper therefore empties the wrapped source list.
            /// </summary>
            protected sealed override void Dispose() => _list.Clear();
        }
        /// <summary>
        /// Enumerating buffers source items into _list only as far as indices are requested, so a
        /// long or endless sequence is read only as needed.
        /// </summary>
        private class Enumerating : ExpandingList<T>
        {
            private readonly List<T> _list = new List<T>();
            private IEnumerable<T> _items;
            private IEnumerator<T> _emunor;

            internal Enumerating(IEnumerable<T> items, Func<int, T> @default, bool @readonly)
                : base(@default, @readonly)
            {
                Checker.ArgumentNotNull(items);
                _items = items;
                _emunor = items.GetEnumerator();
            }
            private bool IsOverRange(int index)
            {
                T value;
                return !ReadTo(index, out value);
            }
            protected sealed override bool SetTo(int index, T value, bool insert)
            {
                if (IsOverRange(index))
                    return false;
                if (insert)
                    _list.Insert(index, value);
                else
                    _list[index] = value;
                return true;
            }
            protected sealed override bool RemoveAtCore(int index)
            {
                if (IsOverRange(index))
                    return false;
                _list.RemoveAt(index);
                return true;
            }
            protected sealed override bool ReadTo(int index, out T value)
            {
                if (index < 0)
                {
                    value = default(T);
                    return false;
                }
                else if (index < _list.Count)
                {
                    value = _list[index];
                    return true;
                }
                else if (_emunor != null)
                    lock (_list)
                        if (_emunor != null)
                        {
                            // The second null check under the lock covers another thread that has
                            // already drained and released the enumerator. Items are added until
                            // the buffer reaches index, and exhausting the source releases the
                            // enumerator so later reads stay in the buffer.
                            while (MoveNextCore())
                            {
                                _list.Add(_emunor.Current);
                                if (index == _list.Count - 1)
                                {
                                    value = _emunor.Current;
                                    return true;
                                }
                            }
                            DisposeCore();
                        }

                // This is reached when the source ended or was already released; a concurrent
                // reader may meanwhile have filled this slot.
                if (index < _list.Count)
                {
                    value = _list[index];
                    return true;
                }
                value = default(T);
                return false;
            }
            protected sealed override void ReadToEnd()
            {
                if (_emunor != null)
                    lock (_list)
                        if (_emunor != null)
                        {
                            // Drains the rest of the source and releases it; once released, this
                            // does nothing.
                            while (MoveNextCore())
                                _list.Add(_emunor.Current);
                            DisposeCore();
                        }
            }
            protected sealed override int ReadCount() => _list.Count;
            protected sealed override void Dispose()
            {
                // After Dispose the source is dropped, so a cleared list never reads it again.
                DisposeCore();
                _list.Clear();
            }
            private bool MoveNextCore()
            {
                try
                {
                    return _emunor.MoveNext();
                }
                catch (Exception err)
                { Checker.Inform(err); }
                // エラーが出てしまった場合は、Please Retry
                try
                {
                    // Retries by restarting the enumeration, skipping as many items as are already
                    // buffered and moving to the next one. False if the restarted sequence is
                    // shorter or fails again, which ends reading.
                    _emunor = _items.GetEnumerator();
                    // Example: with 3 items buffered, the new enumerator moves 3 times to skip
                    // them and once more to reach the 4th.
                    for (int i = 0; i < _list.Count; i++)
                        if (!_emunor.MoveNext())
                            return false;
                    return _emunor.MoveNext();
                }
                catch (Exception err)
                { Checker.Inform(err); }
                return false;
            }
            private void DisposeCore()
            {
                _emunor?.Dispose();
                _emunor = null;
                // Clearing _items too means no later retry can restart the source.
                _items = null;
            }
        }
    }
}
