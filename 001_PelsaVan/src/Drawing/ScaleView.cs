/*
 * Stores per-FigureScaleType values of T for figure scaling and resolves reads through chains of
 * fallback keys. A property that was never set can therefore inherit from a related one, such as
 * Default, its Sub variant, or its Z or Color counterpart. Writes go straight into a backing
 * dictionary under the key masked with SubTime, while every read goes through TryGetValueCore's
 * per-key fallback order and then the instance default. The enumerator, Keys, Values, Contains and
 * Where see resolved values, whereas CopyTo, OriginalPairs and Remove see stored entries only.
 * ValueSet offers named read-only views, and ValidValueSet, built on FigureScaleItems<T>, makes
 * and stores a value through a factory when a read finds nothing or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// キーが<see cref="FigureScaleType"/>の辞書です。
    /// </summary>
    [Serializable]
    public class FigureScaleItemList<T> : PelsaVanCore.NonElement, IDictionary<FigureScaleType, T>, System.Runtime.Serialization.IDeserializationCallback
    {
        /// <summary>
        /// Sets the range of key values the enumerator probes (0 through 31 cast to
        /// FigureScaleType), the value Count reports, and the dictionary's initial capacity; Count
        /// returns this constant however many entries are stored.
        /// </summary>
        const int __count = 32;

        /// <summary>
        /// Holds only values that were explicitly set, keyed by the masked key; resolving a
        /// fallback writes nothing here, except through GetItemOrAdd and Where.
        /// </summary>
        private Dictionary<FigureScaleType, T> _list;
        /// <summary>
        /// Not serialized because it only wraps this instance; Initialize rebuilds it after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private ValueSet _values;

        private void Initialize()
        {
            // The ?? keeps a dictionary restored by deserialization and allocates only for a fresh
            // instance.
            _list = _list ?? new Dictionary<FigureScaleType, T>(__count);
            // Recreated on every Initialize call, so after deserialization Value is a new view
            // over the same owner.
            _values = new ValueSet(this);
        }

        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
        {
            // Runs once the serializer has filled _list and restores the non-serialized _values
            // view.
            Initialize();
        }

        /// <summary>
        /// Returned by TryGetValue and the indexer when no key in the fallback chain is stored; it
        /// is default(T) unless the protected constructor supplied one.
        /// </summary>
        private T _default_value = default(T);

        /// <summary>
        /// 新規インスタンスを生成します。
        /// </summary>
        public FigureScaleItemList()
        {
            Initialize();
        }
        /// <summary>
        /// 規定値を指定して、新規インスタンスを生成します。
        /// </summary>
        protected FigureScaleItemList(T @default) : this()
        {
            // this() runs first, so the dictionary and the view exist before the default is
            // assigned.
            _default_value = @default;
        }

        /// <summary>
        /// この <see cref="FigureScaleItemList{T}" /> の<see cref="String" />型の表現を返します。
        /// </summary>
        /// <returns>
        /// この <see cref="FigureScaleItemList{T}" />を表す<see cref="String" />。
        /// </returns>
        public override string ToString()
        {
            // Reports the number of stored entries, not Count, which is always 32.
            return _list.Count + "Set";
        }

        ///<summary>指定したプロパティの種別を用いて、指定したプロパティの値を取得します。値が取得できない場合は既定のプロパティを返します。</summary>
        /// <param name="key">プロパティの種別を指定します。</param>
        /// <param name="value">プロパティの値が返されます。</param>
        /// <returns>取得に成功した場合には<c>true</c>、失敗した場合には<c>false</c>。</returns>
        public bool TryGetValue(FigureScaleType key, out T value)
        {
            // The core lookup succeeds when any key in this key's chain is stored, even if the
            // stored value is null.
            if (TryGetValueCore(key, out value))
            {
                return true;
            }
            else
            {
                // On failure the out value is the instance default rather than default(T), and
                // indexer readers receive it too.
                value = this._default_value;
                return false;
            }
        }
        ///<summary>指定したプロパティの種別が規定値か判断せずにプロパティの値を取得します。</summary>
        /// <param name="key">プロパティの種別を指定します。</param>
        /// <param name="value">プロパティの値が返されます。</param>
        /// <returns>取得に成功した場合には<c>true</c>、失敗した場合には<c>false</c>。</returns>
        private bool TryGetValueCore(FigureScaleType key, out T value)
        {
            // The mask picks the fallback chain, and each chain is tried left to right with ||, so
            // the first stored key wins and later keys are never consulted. For PlotColor the
            // order is PlotColor, Color, Default, Z, PlotColor|Sub, SubColor, SubZ.
            switch (key & FigureScaleType.SubTime)
            {
                // X and Y try the exact key, then its Sub variant, then Default; for example,
                // reading Y when only Default is stored yields the Default value.
                case FigureScaleType.X:
                case FigureScaleType.Y:
                    return
                        _list.TryGetValue(key, out value) ||
                        _list.TryGetValue(key | FigureScaleType.Sub, out value) ||
                        _list.TryGetValue(FigureScaleType.Default, out value);
                // Sub prefers Default over the SubZ and SubColor entries, and only after those
                // falls back to plain Z and Color.
                case FigureScaleType.Sub:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //既定のプロパティ
                        _list.TryGetValue(FigureScaleType.Default, out value) ||
                        //派生プロパティの派生プロパティ
                        _list.TryGetValue(FigureScaleType.SubZ, out value) ||
                        _list.TryGetValue(FigureScaleType.SubColor, out value) ||
                        //合成プロパティ
                        _list.TryGetValue(FigureScaleType.Z, out value) ||
                        _list.TryGetValue(FigureScaleType.Color, out value);
                // For Z the chain is Z, Default, Color, Z|Sub, Color|Sub; XYZ2Cokor swaps Z and
                // Color, so the chain for Color mirrors it.
                case FigureScaleType.Z:
                case FigureScaleType.Color:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //通常のプロパティ
                        _list.TryGetValue(FigureScaleType.Default, out value) ||
                        _list.TryGetValue(XYZ2Cokor(key), out value) ||
                        _list.TryGetValue(key | FigureScaleType.Sub, out value) ||
                        _list.TryGetValue(XYZ2Cokor(key) | FigureScaleType.Sub, out value);
                // SubZ and SubColor consult only each other and never fall back to Default.
                case FigureScaleType.SubZ:
                case FigureScaleType.SubColor:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //派生派生プロパティ
                        _list.TryGetValue(XYZ2Cokor(key), out value);
                case FigureScaleType.PlotColor:
                case FigureScaleType.LineColor:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //派生プロパティ
                        _list.TryGetValue(FigureScaleType.Color, out value) ||
                        _list.TryGetValue(FigureScaleType.Default, out value) ||
                        _list.TryGetValue(FigureScaleType.Z, out value) ||
                        //Sub系
                        _list.TryGetValue(key | FigureScaleType.Sub, out value) ||
                        _list.TryGetValue(FigureScaleType.SubColor, out value) ||
                        _list.TryGetValue(FigureScaleType.SubZ, out value);
                // Type keys fall back to their Sub variant, then to Z (XYZ2Cokor maps both to Z),
                // then Z|Sub, and never reach Default.
                case FigureScaleType.PlotType:
                case FigureScaleType.LineType:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //Sub系
                        _list.TryGetValue(key | FigureScaleType.Sub, out value) ||
                        //派生プロパティ
                        _list.TryGetValue(XYZ2Cokor(key), out value) ||
                        //派生Sub系
                        _list.TryGetValue(XYZ2Cokor(key) | FigureScaleType.Sub, out value);
                // These Sub keys skip plain Z and Color and go straight to the Sub variant of the
                // mapped key; for example, PlotSubColor tries PlotSubColor and then Color|Sub.
                case FigureScaleType.PlotSubType:
                case FigureScaleType.PlotSubColor:
                case FigureScaleType.LineSubType:
                case FigureScaleType.LineSubColor:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //派生Sub系
                        _list.TryGetValue(XYZ2Cokor(key) | FigureScaleType.Sub, out value);
                // Start points fall back to plain X or Y but, unlike end points, not to the Sub
                // variant of X or Y.
                case FigureScaleType.LineStartX:
                case FigureScaleType.LineStartY:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //Sub系
                        _list.TryGetValue(key | FigureScaleType.Sub, out value) ||
                        //派生プロパティ
                        _list.TryGetValue(XYZ2Cokor(key), out value);
                case FigureScaleType.LineEndX:
                case FigureScaleType.LineEndY:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //Sub系
                        _list.TryGetValue(key | FigureScaleType.Sub, out value) ||
                        //派生プロパティ
                        _list.TryGetValue(XYZ2Cokor(key), out value) ||
                        //派生Sub系
                        _list.TryGetValue(XYZ2Cokor(key) | FigureScaleType.Sub, out value);
                // Only LineSubStartX and LineSubStartY get this chain; LineSubEndX, LineSubEndY,
                // PlotSubSize and LineSubWidth land in default and match only their exact key.
                case FigureScaleType.LineSubStartX:
                case FigureScaleType.LineSubStartY:
                    return
                        //指定したキーのプロパティ
                        _list.TryGetValue(key, out value) ||
                        //派生Sub系
                        _list.TryGetValue(XYZ2Cokor(key) | FigureScaleType.Sub, out value);
                // Default itself, size, width and time fall back only to their Sub variant.
                case FigureScaleType.Default:
                case FigureScaleType.PlotSize:
                case FigureScaleType.LineWidth:
                case FigureScaleType.Time:
                    return
                        _list.TryGetValue(key, out value) ||
                        _list.TryGetValue(key | FigureScaleType.Sub, out value);
                //パブリックなプロパティで単一のものの場合はデフォルトは試さない。
                case FigureScaleType.SubTime:
                // Keys with no chain, SubTime included, match only their exact stored key, so
                // reading them never yields Default.
                default:
                    return _list.TryGetValue(key, out value);
            }
        }

        /// <summary>指定したプロパティの種別を座標軸の種別と色で置き換えます。</summary>
        private static FigureScaleType XYZ2Cokor(FigureScaleType type)
        {
            // Maps a key to the axis or color key it inherits from. Z/Color and SubZ/SubColor swap
            // with each other, so each chain that uses this mapping takes a single step rather
            // than looping.
            switch (type)
            {
                case FigureScaleType.Z:
                    return FigureScaleType.Color;
                case FigureScaleType.Color:
                    return FigureScaleType.Z;

                case FigureScaleType.SubZ:
                    return FigureScaleType.SubColor;
                case FigureScaleType.SubColor:
                    return FigureScaleType.SubZ;



                // Types, sizes and widths, the Sub ones included, inherit from Z.
                case FigureScaleType.PlotType:
                case FigureScaleType.PlotSize:
                case FigureScaleType.LineType:
                case FigureScaleType.LineWidth:
                case FigureScaleType.PlotSubType:
                case FigureScaleType.PlotSubSize:
                case FigureScaleType.LineSubType:
                case FigureScaleType.LineSubWidth:
                    return FigureScaleType.Z;
                case FigureScaleType.PlotColor:
                case FigureScaleType.LineColor:
                case FigureScaleType.PlotSubColor:
                case FigureScaleType.LineSubColor:
                    return FigureScaleType.Color;
                // Line endpoints map to the matching axis, and Sub endpoints map to plain X or Y,
                // so callers add Sub themselves.
                case FigureScaleType.LineStartX:
                case FigureScaleType.LineEndX:
                case FigureScaleType.LineSubStartX:
                case FigureScaleType.LineSubEndX:
                    return FigureScaleType.X;
                case FigureScaleType.LineStartY:
                case FigureScaleType.LineEndY:
                case FigureScaleType.LineSubStartY:
                case FigureScaleType.LineSubEndY:
                    return FigureScaleType.Y;

                //存在しないキーの場合はそのまま返す。
                default: return type;
            }
        }

        ///<summary>このコレクションを反復処理する列挙子を返します。</summary>
        public IEnumerator<KeyValuePair<FigureScaleType, T>> GetEnumerator()
        {
            // Probes keys 0 through 31 and reads each through the indexer, so fallbacks and the
            // instance default apply, then drops pairs whose value is null. A key never set can
            // appear with an inherited value, and for a non-nullable value type T no pair is
            // dropped.
            return Enumerable.Range(0, __count).Select(i => (FigureScaleType)i).ZipValue(type => this[type]).Where(col => col.Value != null).GetEnumerator();
        }

        /// <summary>
        /// 設定された値の順序で<see cref="IEnumerable{KeyValuePair}"/>を返します。
        /// </summary>
        public IEnumerable<KeyValuePair<FigureScaleType, T>> OriginalPairs()
        {
            // Unlike GetEnumerator, this yields only stored entries, with no fallback and no null
            // filtering.
            return this._list.ToEnumerable();
        }

        ///<summary>指定したプロパティの種別がキーとして存在するか判断します。</summary>
        /// <param name="key">プロパティの種別を指定します。</param>
        /// <returns>キーがプロパティ内に存在する場合には<c>true</c>、失敗した場合には<c>false</c>。</returns>
        public bool ContainsKey(FigureScaleType key)
        {
            // Goes through the fallback chain, so a key counts as present when it or any key it
            // inherits from is stored.
            T _;
            return TryGetValue(key, out _);
        }
        ///<summary>指定したプロパティの種別を用いて値を削除します。</summary>
        /// <param name="key">プロパティの種別を指定します。</param>
        /// <returns>削除に成功した場合には<c>true</c>、失敗した場合には<c>false</c>。</returns>
        public bool Remove(FigureScaleType key)
        {
            // Rebuilds the store from the stored entries only, keeping their order, and returns
            // whether an entry for the key was stored.
            var arr = this._list.Where(pair => pair.Key != (key & FigureScaleType.SubTime)).ToArray();
            // Entries are compared against the masked key, the same form the setter stores under,
            // so only that stored entry goes; a later read may still resolve to a value through
            // fallbacks.
            var removed = arr.Length != _list.Count;
            // Clearing and re-adding each survivor through Set keeps the remaining entries in
            // their previous relative order for OriginalPairs.
            _list.Clear();
            arr.Eval(this.Set);
            return removed;
        }
        /// <summary>指定したキーの値を含める対象とします。</summary>
        public void Where(params FigureScaleType[] keys)
        {
            // Filters the resolved enumeration rather than _list, so a kept key whose value was
            // inherited becomes an explicit stored entry, and entries for keys outside keys are
            // discarded. ToArray must run before Clear, because the enumeration reads _list
            // lazily.
            var arr = this.Where(pair => keys.Contains(pair.Key)).ToArray();
            _list.Clear();
            arr.Eval(this.Set);
        }
        ///<summary>指定したプロパティの種別をキーとしてプロパティの値を設定します。</summary>
        /// <param name="key">プロパティの種別を指定します。</param>
        /// <param name="value">プロパティの値。</param>
        public void Set(FigureScaleType key, T value) { this[key] = value; }
        ///<summary>アイテムとして、指定したプロパティの種別及び値を設定します。</summary>
        public void Set(KeyValuePair<FigureScaleType, T> item) { this[item.Key] = item.Value; }
        ///<summary>指定したプロパティの種別を用いて値を取得または設定します。参照は常に成功するとは限りません。失敗したら既定値を返します。</summary>
        /// <param name="key">プロパティの種別を指定します。</param>
        public T this[FigureScaleType key]
        {
            get
            {
                T t;
                TryGetValue(key, out t);
                return t;
            }
            // The key is masked before storing, and Remove compares against that masked form.
            set { _list[key & FigureScaleType.SubTime] = value; }
        }

        ///<summary>このコレクションの要素として包含しているプロパティを全て削除します。</summary>
        public void Clear() { _list.Clear(); }

        ///<summary>このコレクションがプロパティの種別としてとりえる値の数を取得します。</summary>
        public int Count { get { return FigureScaleItemList<T>.__count; } }

        /// <summary>
        /// Built from the resolved enumerator, so Keys and Values include inherited entries and
        /// omit null values; each call builds a new array.
        /// </summary>
        ICollection<FigureScaleType> IDictionary<FigureScaleType, T>.Keys => this.Select(pair => pair.Key).ToArray();

        ICollection<T> IDictionary<FigureScaleType, T>.Values => this.Select(pair => pair.Value).ToArray();

        void IDictionary<FigureScaleType, T>.Add(FigureScaleType key, T value)
        {
            this[key] = value;
        }

        void ICollection<KeyValuePair<FigureScaleType, T>>.Add(KeyValuePair<FigureScaleType, T> item)
        {
            this[item.Key] = item.Value;
        }

        /// <summary>
        /// Only the key is checked, through ContainsKey; item.Value is ignored.
        /// </summary>
        bool ICollection<KeyValuePair<FigureScaleType, T>>.Contains(KeyValuePair<FigureScaleType, T> item)
        {
            return ContainsKey(item.Key);
        }

        /// <summary>
        /// Copies stored entries only, so the number copied can differ from Keys and from Count.
        /// </summary>
        void ICollection<KeyValuePair<FigureScaleType, T>>.CopyTo(KeyValuePair<FigureScaleType, T>[] array, int arrayIndex)
        {
            TypeInference.ReturnAs<ICollection<KeyValuePair<FigureScaleType, T>>>(this._list).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<FigureScaleType, T>>.IsReadOnly
        {
            get
            {
                var _ = TypeInference.ReturnAs<ICollection<KeyValuePair<FigureScaleType, T>>>(this._list).IsReadOnly;
                return _;
            }
        }

        /// <summary>
        /// Removes by key only, without comparing item.Value.
        /// </summary>
        bool ICollection<KeyValuePair<FigureScaleType, T>>.Remove(KeyValuePair<FigureScaleType, T> item)
        {
            return Remove(item.Key);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

        /// <summary>
        /// プロパティの値を読み取る常に成功するインスタンス。
        /// </summary>
        public ValueSet Value { get { return this._values; } }
        /// <summary>
        /// プロパティに値を読み書きを行う常に成功するインスタンスを生成します。
        /// </summary>
        public ValidValueSet CreateValidValueSet(Func<FigureScaleType, T> itemMaker)
        {
            // Each call returns a new wrapper that shares this instance's storage.
            return new ValidValueSet(this, itemMaker);
        }

        /// <summary>
        /// キーを用いて、アイテムを取得します。存在しない場合は指定したキーで値を生成するデリゲートで生成し設定します。
        /// </summary>
        private T GetItemOrAdd(FigureScaleType key, Func<FigureScaleType, T> itemMaker)
        {
            T item;
            // A found value that is null is treated like a missing one, so the maker also replaces
            // stored nulls.
            if (TryGetValue(key, out item) && item != null)
                return item;
            else
            {
                // Stores the new item under the requested key, where it wins over any fallback
                // from then on; a non-null inherited value is returned without being stored.
                this[key] = item = itemMaker(key);
                return item;
            }

        }
        /// <summary>
        /// プロパティの値を読み取る常に成功するクラスです。
        /// </summary>
        public sealed class ValueSet : PelsaVanCore.NonElement
        {
            private readonly FigureScaleItemList<T> _owner;

            internal ValueSet(FigureScaleItemList<T> owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// このインスタンスの文字列表現を返します。
            /// </summary>
            public sealed override string ToString()
            {
                return base.ToTypeString();
            }
            /// <summary>
            /// 取得出来ないときでも既定値を返します。
            /// </summary>
            public T this[FigureScaleType type]
            {
                // Reads through the owner's indexer, so a missing key gives an inherited value or
                // the owner's default instead of throwing.
                get { return _owner[type]; }
            }
            /// <summary>
            /// 既定値
            /// </summary>
            public T Default { get { return _owner[FigureScaleType.Default]; } }
            /// <summary>
            /// X軸
            /// </summary>
            public T X { get { return _owner[FigureScaleType.X]; } }
            /// <summary>
            /// Y軸
            /// </summary>
            public T Y { get { return _owner[FigureScaleType.Y]; } }
            /// <summary>
            /// Z軸
            /// </summary>
            public T Z { get { return _owner[FigureScaleType.Z]; } }
            /// <summary>
            /// 色
            /// </summary>
            public T Color { get { return _owner[FigureScaleType.Color]; } }
            /// <summary>
            /// 時間
            /// </summary>
            public T Time { get { return _owner[FigureScaleType.Time]; } }
            public T Sub { get { return _owner[FigureScaleType.Sub]; } }
            public T SubX { get { return _owner[FigureScaleType.SubX]; } }
            public T SubY { get { return _owner[FigureScaleType.SubY]; } }
            public T SubZ { get { return _owner[FigureScaleType.SubZ]; } }
            public T SubColor { get { return _owner[FigureScaleType.SubColor]; } }
            public T SubTime { get { return _owner[FigureScaleType.SubTime]; } }
            public T PlotColor { get { return _owner[FigureScaleType.PlotColor]; } }
            public T PlotSize { get { return _owner[FigureScaleType.PlotSize]; } }
            /// <summary>
            /// PlotWidth reads PlotSize, and PlotHeight reads PlotSubSize, which has no fallback
            /// chain and matches only its exact key.
            /// </summary>
            public T PlotWidth { get { return _owner[FigureScaleType.PlotSize]; } }
            public T PlotHeight { get { return _owner[FigureScaleType.PlotSubSize]; } }
            public T PlotType { get { return _owner[FigureScaleType.PlotType]; } }
            public T PlotSubColor { get { return _owner[FigureScaleType.PlotSubColor]; } }
            public T PlotSubType { get { return _owner[FigureScaleType.PlotSubType]; } }
            public T LineColor { get { return _owner[FigureScaleType.LineColor]; } }
            /// <summary>
            /// The Location properties read only the X key of the start or end point.
            /// </summary>
            public T LineStartLocation { get { return _owner[FigureScaleType.LineStartX]; } }
            public T LineStartX { get { return _owner[FigureScaleType.LineStartX]; } }
            public T LineStartY { get { return _owner[FigureScaleType.LineStartY]; } }
            public T LineEndLocation { get { return _owner[FigureScaleType.LineEndX]; } }
            public T LineEndX { get { return _owner[FigureScaleType.LineEndX]; } }
            public T LineEndY { get { return _owner[FigureScaleType.LineEndY]; } }
            public T LineWidth { get { return _owner[FigureScaleType.LineWidth]; } }
            public T LineType { get { return _owner[FigureScaleType.LineType]; } }
            public T LineSubColor { get { return _owner[FigureScaleType.LineSubColor]; } }
            public T LineSubStartX { get { return _owner[FigureScaleType.LineSubStartX]; } }
            public T LineSubStartY { get { return _owner[FigureScaleType.LineSubStartY]; } }
            public T LineSubEndX { get { return _owner[FigureScaleType.LineSubEndX]; } }
            public T LineSubEndY { get { return _owner[FigureScaleType.LineSubEndY]; } }
            public T LineSubWidth { get { return _owner[FigureScaleType.LineSubWidth]; } }
            public T LineSubType { get { return _owner[FigureScaleType.LineSubType]; } }

        }

        /// <summary>
        /// プロパティに値を読み書きを行う常に成功するクラスです。
        /// </summary>
        public sealed class ValidValueSet : FigureScaleItems<T>
        {
            private readonly FigureScaleItemList<T> _owner;
            private readonly Func<FigureScaleType, T> _maker;

            internal ValidValueSet(FigureScaleItemList<T> owner, Func<FigureScaleType, T> maker)
            {
                _owner = owner;
                _maker = maker;
            }
            /// <summary>
            /// 指定したキーで要素を取得、設定し返します。
            /// </summary>
            /// <param name="type">指定したキー</param>
            public sealed override T Get(FigureScaleType type)
            {
                // Routing every read through GetItemOrAdd means a read of a missing or null key
                // stores a newly made value in the owner.
                return _owner.GetItemOrAdd(type, _maker);
            }
        }






    }

    /// <summary>
    /// プロパティ値にアクセスするクラスです。
    /// </summary>
    public abstract class FigureScaleItems<T> : PelsaVanCore.NonElement
    {
        /// <summary>
        /// キーでプロパティを取得します。
        /// </summary>
        public abstract T Get(FigureScaleType type);
        /// <summary>
        /// このインスタンスの文字列表現を返します。
        /// </summary>
        public override string ToString()
        {
            return base.ToTypeString();
        }
        /// <summary>
        /// 既定値
        /// </summary>
        public T Default() { return this.Get(FigureScaleType.Default); }
        /// <summary>
        /// X軸
        /// </summary>
        public T X() { return this.Get(FigureScaleType.X); }
        /// <summary>
        /// Y軸
        /// </summary>
        public T Y() { return this.Get(FigureScaleType.Y); }
        /// <summary>
        /// Z軸
        /// </summary>
        public T Z() { return this.Get(FigureScaleType.Z); }
        /// <summary>
        /// 色
        /// </summary>
        public T Color() { return this.Get(FigureScaleType.Color); }
        /// <summary>
        /// 時間
        /// </summary>
        public T Time() { return this.Get(FigureScaleType.Time); }
        /// <summary>
        /// Each named method passes a fixed key to the subclass's Get, so their behavior on missing
        /// keys depends entirely on that implementation.
        /// </summary>
        public T Sub() { return this.Get(FigureScaleType.Sub); }
        public T SubX() { return this.Get(FigureScaleType.SubX); }
        public T SubY() { return this.Get(FigureScaleType.SubY); }
        public T SubZ() { return this.Get(FigureScaleType.SubZ); }
        public T SubColor() { return this.Get(FigureScaleType.SubColor); }
        public T SubTime() { return this.Get(FigureScaleType.SubTime); }
        public T PlotColor() { return this.Get(FigureScaleType.PlotColor); }
        public T PlotSize() { return this.Get(FigureScaleType.PlotSize); }
        /// <summary>
        /// PlotWidth and PlotHeight reuse the PlotSize and PlotSubSize keys, matching ValueSet.
        /// </summary>
        public T PlotWidth() { return this.Get(FigureScaleType.PlotSize); }
        public T PlotHeight() { return this.Get(FigureScaleType.PlotSubSize); }
        public T PlotType() { return this.Get(FigureScaleType.PlotType); }
        public T PlotSubColor() { return this.Get(FigureScaleType.PlotSubColor); }
        public T PlotSubType() { return this.Get(FigureScaleType.PlotSubType); }
        public T LineColor() { return this.Get(FigureScaleType.LineColor); }
        public T LineStartX() { return this.Get(FigureScaleType.LineStartX); }
        public T LineStartY() { return this.Get(FigureScaleType.LineStartY); }
        public T LineEndX() { return this.Get(FigureScaleType.LineEndX); }
        public T LineEndY() { return this.Get(FigureScaleType.LineEndY); }
        public T LineWidth() { return this.Get(FigureScaleType.LineWidth); }
        public T LineType() { return this.Get(FigureScaleType.LineType); }
        public T LineSubColor() { return this.Get(FigureScaleType.LineSubColor); }
        /// <summary>
        /// The Location methods reuse only the X key of the Sub start or end point.
        /// </summary>
        public T LineSubStartLocation() { return this.Get(FigureScaleType.LineSubStartX); }
        public T LineSubStartX() { return this.Get(FigureScaleType.LineSubStartX); }
        public T LineSubStartY() { return this.Get(FigureScaleType.LineSubStartY); }
        public T LineSubEndLocation() { return this.Get(FigureScaleType.LineSubEndX); }
        public T LineSubEndX() { return this.Get(FigureScaleType.LineSubEndX); }
        public T LineSubEndY() { return this.Get(FigureScaleType.LineSubEndY); }
        public T LineSubWidth() { return this.Get(FigureScaleType.LineSubWidth); }
        public T LineSubType() { return this.Get(FigureScaleType.LineSubType); }

    }
}
