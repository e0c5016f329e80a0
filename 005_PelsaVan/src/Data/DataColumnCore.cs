/*
 * Untyped base for table columns. It owns the column's header adapters, its label and its position
 * among the table's columns, and it turns a header description into a typed column. Construction
 * chains through three constructors: a label scheme is appended when none is given, schemes are
 * deduplicated by name and turned into header adapters bound to this column, and the column then
 * registers itself with the table and records its index. Headers are looked up by name, and
 * optionally by adapter type as well; row values are reached through adapters made per record.
 * Create reads convert modes and exception settings from a header description and builds a
 * DataColumn of the described element type.
 */
namespace PelsaVan.Data {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Linq;
    using PelsaVan;
    using PelsaVan.Collections.Generic;
    using PelsaVan.Numerics;
    using PelsaVan.Text;
    using PelsaVan.ComponentModel;
    using PelsaVan.Reflection;


    #region Core define


    /// <summary>
    /// 表の列に関わるデータの入力または実行結果を表示するオブジェクトです。

    /// この型は抽象クラスです。通常は、DataColumnCore型を直接使用するのではなく派生型を使います。

    /// <para>IDataVectorを実装しているため辞書形式を利用できます。ただし、主キーが順に0～Dim-1のみとは限りません。</para>
    /// </summary>
    /// <seealso cref="IDataVector"/>
    abstract public class DataColumnCore : DataHeadCore, IDataVector {
        /// <summary>
        /// Derived columns supply the typed adapter; GetOrMakeAdapter falls back to it for every
        /// record that is not a matching header record.
        /// </summary>
        abstract protected DataValueAdapterCore MakeAdapter(DataRecordCore record);
        abstract public int Dim { get; }
        abstract public bool IsSizeFixed { get; set; }
        abstract public IIOList<string> ToConvertedList();

        #region Core member
        /// <summary>
        /// Position of this column in the table's column list, found by reference at construction
        /// and never changed.
        /// </summary>
        readonly int _id_index;
        readonly DataTableCore _table;
        readonly DataHeaderAdapter<string> _label;
        /// <summary>
        /// One adapter per distinct scheme name, in the order the schemes were first seen.
        /// </summary>
        readonly DataHeaderAdapterCore[] _headers;

        /// <summary>
        /// Excluded from serialization; SyncRoot recreates the object on first access.
        /// </summary>
        [NonSerialized]
            object _sync_root;
        #endregion

        /// <summary>
        /// Empty hooks that derived columns override; the base keeps no per-row storage to grow or
        /// shrink.
        /// </summary>
        protected internal virtual void AddValue() {
        }

        protected internal virtual void RemoveValue(int index) {
        }

        /// <summary>
        /// A null record is rejected. When the record is a DataHeaderRecord, the column's own
        /// header adapter with the same name is returned, so header rows reuse the adapters built
        /// at construction. Any other record, or a header name with no adapter, gets a fresh
        /// adapter from MakeAdapter.
        /// </summary>
        internal DataValueAdapterCore GetOrMakeAdapter(DataRecordCore record) {
            Checker.ArgumentNotNull(record, 1, null);

            DataValueAdapterCore result = TypeInference.Cash(record as DataHeaderRecord).IfNotNull(cast => HeaderValues.Where(header => header != null && header.Name == cast.Name).FirstOrDefault(), null)
                ?? MakeAdapter(record);
            return result;
        }


        /// <summary>
        /// 指定されたテーブルの下にラベルと付随する情報を設定してDataColumnCore.cs型の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="table">親となるDataTableCore型のオブジェクト</param>
        /// <param name="label">ラベルの値</param>
        /// <param name="otherHeaders">付随する情報</param>
        public DataColumnCore(DataTableCore table, string label, params DataHeaderAdapterCore.SchemeCore[] otherHeaders)
            : this(otherHeaders, table, label) {
        }


        /// <summary>
        /// 指定されたテーブルの下にラベルと付随する情報を設定してDataColumnCore.cs型の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="table">親となるDataTableCore型のオブジェクト</param>
        /// <param name="label">ラベルの値</param>
        /// <param name="otherHeaders">付随する情報</param>
        protected DataColumnCore(IEnumerable<DataHeaderAdapterCore.SchemeCore> otherHeaders, DataTableCore table, string label)
            : this(otherHeaders.Any(header => header.Name == DataHead.Keys.Label) ? otherHeaders :
                otherHeaders.ConcatItem(DataTableCore.LabelScheme(label, table.ColumnCount))
                , table) {
        }

        /// <summary>
        /// Last link of the constructor chain. By now the protected constructor has appended a
        /// label scheme, built from the given label and the table's current column count, if no
        /// scheme was named Label.
        /// </summary>
        private DataColumnCore(IEnumerable<DataHeaderAdapterCore.SchemeCore> schemes, DataTableCore table) {
            Checker.ArgumentNotNull(table, 1, null);

            // Two schemes count as equal when their Name strings are equal, so Distinct keeps only
            // the first scheme for each name; a caller-supplied label or setter therefore wins
            // over the ones appended later in the chain.
            IEqualityComparer<DataHeaderAdapterCore.SchemeCore> keyComparer = ValueConvertingExtensions.Select(ValueComparers.EqualityComparer<string>(), (DataHeaderAdapterCore.SchemeCore sr) => sr.Name);

            // Assigned before the headers are built, because each header's constructor reads
            // column.Table to find its header record.
            _table = table;
            _headers = schemes.Where(sr => sr != null).Distinct(keyComparer).Select(sr => sr.MakeHeader(this)).ToArray();
            // The headers must exist before this lookup; Name and Label read through the result.
            _label = GetLabel();

            // The table takes the column in between these two calls. The search below relies on
            // the column already being in Columns, and First throws if it is not. Matching is by
            // reference, so an equal but distinct column cannot be mistaken for this one.
            _table.AddBeforeSetIndex(this);
            _id_index = _table.Columns.Indexed().Where(index => object.ReferenceEquals(index.Element, this)).First().Index;
            _table.AddAfterSetIndex(this);
        }

        /// <summary>
        /// Finds, by parameter types, the non-public constructor that takes exactly a scheme
        /// sequence and a table; First throws if no constructor matches.
        /// </summary>
        static public ConstructorInfo GetCoreConstructor() {
            return typeof(DataColumnCore).GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Where(ctor => TypeInference.Cash(ctor.GetParameters()).IfNotNull(parameters => parameters.Length == 2 && parameters[0].ParameterType == typeof(IEnumerable<DataHeaderAdapterCore.SchemeCore>) && parameters[1].ParameterType == typeof(DataTableCore), false)).First();
        }


        /// <summary>
        /// 指定した情報からDataColumDataColumnCore型のオブジェクトを作ります。
        /// </summary>
        /// <param name="info">作るべきオブジェクトの情報</param>
        /// <param name="table">作るべきオブジェクトの親になるテーブル</param>
        /// <returns>生成したオブジェクト</returns>
        static public DataColumnCore Create<T>(IDataHead info, DataTableCore table) {
            string keyConvert = null;
            string valueConvert = null;
            T ex = default(T);

            IEnumerable<DataHeaderAdapterCore.SchemeCore> scheme = Enumerable.Empty<DataHeaderAdapterCore.SchemeCore>();
            IValueConverter<string, T> converter = null;

            // Either convert mode alone is enough to build a converter. When both are absent,
            // converter stays null and the typed constructor falls back to its default converter
            // built around the initial value.
            keyConvert = info.GetHeaderValue(DataHead.Keys.TextConvertMode);
            valueConvert = info.GetHeaderValue(DataHead.Keys.ValueConvertMode);

            if ((keyConvert ?? valueConvert) != null) {
                converter = ValueConverters.StringConverter<T>(null, null, keyConvert, null, null, valueConvert, default(T));
            }

            string exceptionHeader = info.GetHeaderValue(DataHead.Keys.Exception);

            // The exception value is parsed from text only when OperationInfo<T>.Info is
            // available, with default(T) passed to To as the fallback.
            if (exceptionHeader != null && OperationInfo<T>.Info != null) {
                ex = exceptionHeader.To<T>(ex);
                scheme = scheme.ConcatItem(DataTableCore.ExceptionScheme(ex));
            }

            string exceptionTextHeader = info.GetHeaderValue(DataHead.Keys.ExceptionText);

            // The exception text becomes a scheme even when no exception value was parsed.
            if (exceptionTextHeader != null) {
                scheme = scheme.ConcatItem(DataTableCore.ExceptionTextScheme<T>(exceptionTextHeader));
            }

            // Materialized because the filter below enumerates scheme once for every remaining
            // header.
            scheme = scheme.ToArray();

            IEnumerable<KeyValuePair<string, string>> headers = info.GetOtherHeaders().ToEmpty();

            // ex doubles as the column's initial value, so a column with no usable exception
            // header starts from default(T). Remaining headers are passed through as plain header
            // schemes unless their key matches a scheme already built, Label or ValueType; the
            // convert-mode keys are not excluded, so they also travel as headers. Example: headers
            // Label, ValueType and Unit with no exception or convert settings give only a Unit
            // scheme here, and the label comes from info.Name.
            var result = new DataColumn<T>(table,
                info.Name,
                ex,
                converter,
                scheme.ConcatItem(headers
                    .Where(pair => !scheme.Select(s => s.Name).ConcatItem(DataHead.Keys.Label, DataHead.Keys.ValueType).Contains(pair.Key))
                    .Select(pair => DataTableCore.HeaderScheme(pair.Key, pair.Value, false))
                    .ToArray())
                    .ToArray()
                );

            return result;
        }


        /// <summary>
        /// 指定した情報からDataColumDataColumnCore型のオブジェクトを作ります。
        /// </summary>
        /// <param name="info">作るべきオブジェクトの情報</param>
        /// <param name="tableBase">作るべきオブジェクトの親になるテーブル</param>
        /// <returns>生成したオブジェクト</returns>
        static public DataColumnCore Create(IDataHead info, DataTableCore tableBase) {
            // The lambda serves as an expression tree naming Create<T>; the real arguments,
            // including tableBase, are passed separately along with info.ValueType.
            Expression<Func<DataColumnCore>> expr = () => Create<object>(info, null);

            DataColumnCore result = ModuleInfo.InvokeStaticMethod<DataColumnCore>(expr, info.ValueType, new object[] { info, tableBase });

            return result;
        }

        /// <summary>
        /// Keeps oldValue whenever value is null or empty. Example: ("", "x") gives "x", ("y", "x")
        /// gives "y", and (null, null) gives null.
        /// </summary>
        static public string CheckLelngthValue(string value, string oldValue) {
            string result = value != null && value.Length > 0 ? value : oldValue;
            return result;
        }

        #region Iface
        /// <summary>
        /// 列がどのような状態にあるかを取得します。
        /// </summary>
        public TensorTypes Type {
            get {
                // Example: a read-only column whose size is not fixed yields only ReadOnly; with
                // neither flag set, the result is the zero value of TensorTypes.
                TensorTypes result = (IsReadOnly ? TensorTypes.ReadOnly : default(TensorTypes)) | (IsSizeFixed ? TensorTypes.FixedSize : default(TensorTypes));
                return result;
            }
        }

        /// <summary>
        /// テーブル下でのID Indexを取得します。
        /// </summary>
        public int IDIndex {
            get {
                return _id_index;
            }
        }


        /// <summary>
        /// テーブルを取得します。
        /// </summary>
        public DataTableCore Table {
            get {
                return _table;
            }
        }


        /// <summary>
        /// ラベルを取得します
        /// </summary>
        sealed public override string Name {
            get {
                // Reads through the label header on every call rather than caching the text.
                return _label.Value;
            }
        }


        /// <summary>
        /// ラベルと値の関係を表す辞書型オブジェクトを返します。
        /// </summary>
        /// <returns>生成されたオブジェクト</returns>
        sealed public override IEnumerable<KeyValuePair<string, string>> GetOtherHeaders() {
            // Every header, the label included, appears once as a name-and-text pair, in header
            // order.
            var result = HeaderValues.Select(head => TypeInference.Cash(head.ValueText).WithKey(head.Name));
            return result;
        }
        #endregion


        #region IReadOnlyVector<T> メンバ

        /// <summary>
        /// 読み込み専用であるかどうかを示す値を取得します。(読み取りのみ)

        /// </summary>
        public virtual bool IsReadOnly {
            get {
                // Base columns report that they are writable; derived columns may override this.
                return false;
            }
        }
        #endregion

        #region ISyncCollection メンバ

        public virtual bool IsSynchronized { get { return false; } }

        /// <summary>
        /// Lazily creates the lock object under lock(this), and later calls return the same
        /// instance. Because the field is not serialized, a deserialized column gets a new object
        /// on first access.
        /// </summary>
        public object SyncRoot {
            get {
                lock (this) {
                    if (_sync_root == null) {
                        _sync_root = new object();
                    }
                    return _sync_root;
                }
            }
        }

        #endregion

        #region IReadOnlyVector<int> メンバ

        public IEnumerable<int> Indexes {
            get { return this.IndexesCore(); }
        }

        public bool ContainsIndex(int index) { return this.ContainsKeyCore(index); }

        System.Collections.IEnumerator IEnumerable.GetEnumerator() {
            // Non-generic enumeration is routed to the derived type, which the typed column seals
            // to its typed enumerator.
            return GetEnumeratorObjCore();
        }
        abstract protected System.Collections.IEnumerator GetEnumeratorObjCore();

        #endregion

        #region IIOVector<T> メンバ


        /// <summary>
        /// ラベルの要素を取得します。
        /// </summary>
        public DataHeaderAdapter<string> Label {
            get { return _label; }
        }


        /// <summary>
        /// このオブジェクトに設定されたスキーマを表すオブジェクトを取得します。
        /// </summary>
        /// <returns>生成されたオブジェクト</returns>
        abstract public SchemeCore GetScheme();


        /// <summary>

        /// このオブジェクトに含まれるすべてのDataHeaderAdapterCore型のオブジェクトを返します。

        /// </summary>

        public IEnumerable<DataHeaderAdapterCore> HeaderValues {
            get { return _headers; }
        }


        /// <summary>

        /// 指定した名前を持つDataHeaderAdapterCore型のオブジェクトを返します。

        /// </summary>

        /// <param name="headerName">見つけるべき名前。</param>

        /// <returns>見つかったオブジェクト。見つからない場合はnull。</returns>

        public DataHeaderAdapterCore GetHeader(string headerName) {
            Checker.ArgumentNotNull(headerName, 1, null);
            // A null name is rejected. The first header with exactly that name is returned, or
            // null when none matches; since names are deduplicated in the constructor, at most one
            // header can match.
            var result = HeaderValues.Where(hv => hv.Name == headerName).FirstOrDefault();
            return result;
        }

        public DataHeaderAdapter<T> GetHeader<T>(string headerName) {
            Checker.ArgumentNotNull(headerName, 1, null);
            // Also filters by adapter type, so a header with the right name but a different value
            // type gives null rather than a cast error.
            var result = HeaderValues.Select(hv => hv as DataHeaderAdapter<T>).Where(hv => hv != null && hv.Name == headerName).FirstOrDefault();
            return result;
        }
        internal DataHeaderAdapter<string> GetLabel() {
            // Returns the Label header typed to string; the constructor stores the result in
            // _label.
            var result = this.GetHeader<string>(DataHead.Keys.Label);
            return result;
        }
        public DataHeaderAdapterConverter<T> GetConverter<T>() {
            // Counterpart of the typed column's GetConverter for callers that hold only the
            // untyped column and choose T themselves.
            var result = this.GetHeader<string>(DataHeaderAdapterConverter<T>.GetAdapterName()) as DataHeaderAdapterConverter<T>;
            return result;
        }
        #endregion

        public override string ToString() {
            // Base form without the element type; the typed column overrides it to add the type.
            return "[" + this.Table.Name + "/" + Label.Value + "]";
        }

        /// <summary>
        /// DataColumnCore型の状態を表すオブジェクトのベース型です。

        /// 派生型はSerializableでなければなりません。

        /// </summary>

        [Serializable]
        public abstract class SchemeCore {
            /// <summary>

            /// DataHeaderAdapterCore型を作るためのスキーマの配列です。

            /// </summary>

            protected readonly DataHeaderAdapterCore.SchemeCore[] Headers;

            /// <summary>
            /// Rebuilds a column under the given table from the captured header schemes.
            /// </summary>
            public abstract DataColumnCore MakeColumn(DataTableCore table);

            /// <summary>

            /// 派生クラスのためのコンストラクタです。

            /// </summary>

            /// <param name="column">参照するべきDataColumnCore型のオブジェクト。</param>

            protected SchemeCore(DataColumnCore column) {
                // Takes each header's scheme in header order at the moment this object is
                // constructed.
                this.Headers = column.HeaderValues.Select(hv => hv.GetScheme()).ToArray();
            }

            public virtual int DelayedSeriarizing { get { return 0; } }
        }
    }

    #endregion
}
