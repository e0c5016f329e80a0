/*
 * Base types for the cells of a table. A value adapter sits where a column meets a record and
 * takes its name and value type from its column. A header adapter is a value adapter bound to one
 * named header record of the column's table. Header adapters are built from serializable schemes
 * that carry a header name and an editable flag; the column turns each scheme into an adapter with
 * MakeHeader during its own construction and later calls LinkConverter on each.
 */
namespace PelsaVan.Data {
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.ConstrainedExecution;
using PelsaVan;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

    /// <summary>

    /// 列と行の交点にある値を扱うオブジェクトのベース型です。

    /// </summary>

    public abstract class DataValueAdapterCore : DataHeadCore {
        internal abstract bool SetItemCore(DataValueAdapterCore value);
        public abstract string ValueText { get; set; }
        public abstract DataColumnCore ColumnCore { get; }
        public abstract DataRecordCore Record { get; }

        public DataValueAdapterCore() {
        }

        /// <summary>
        /// Base adapters are not editable; derived adapters opt in by overriding this.
        /// </summary>
        public virtual bool IsEditable {
            get {
                return false;
            }
        }

        /// <summary>
        /// Name and ValueType forward to the column, so a cell reports its column's label and
        /// element type.
        /// </summary>
        public override string Name {
            get {
                return ColumnCore.Name;
            }
        }

        public override Type ValueType {
            get {
                return ColumnCore.ValueType;
            }
        }
    }

    /// <summary>

    /// DataTableCore型のオブジェクトまたはその派生型を構成する、スキーマ情報を格納する値を扱います。

    /// 行や列の増減を行っても多くのヘッダはこの派生型のオブジェクトを用いて再初期化されます。

    /// しかし、一部のヘッダはこの派生型のインスタンスではなく実装定義されたものが作られます。

    /// 例えば、行数（列数）や、それが取りうる値の有効範囲、また参照している列（行）など本クラスが拘束することのできない実装依存の値はこの派生型のインスタンス生成メソッドをオーバーライドしたものにより生成されます。

    /// </summary>

    /// <remarks>設計の指針上この箇所の設計はまとめなおすことを推奨されています。</remarks>

    public abstract class DataHeaderAdapterCore : DataValueAdapterCore {
        public abstract SchemeCore GetScheme();

        readonly string _name;
        readonly DataColumnCore _column;
        readonly DataHeaderRecord _record;

        /// <summary>
        /// Requires a non-null column, a non-empty name and an existing header record of that name
        /// in the column's table, and throws otherwise. The column's Table must already be set,
        /// which the column constructor does before building headers.
        /// </summary>
        protected DataHeaderAdapterCore(string name, DataColumnCore column) {
            Checker.ArgumentNotNull(column, 1, null);

            Checker.ArgumentNotNull(name, 1, null);
            Checker.ArgumentTrue(name.Length > 0, 1, null);

            _name = name;
            _column = column;
            _record = column.Table.Headers.GetHeader(name);
            Checker.ArgumentTrue(_record != null, 1, null);
        }

        /// <summary>
        /// Sealed so that a header adapter's name is always its header key, replacing the base rule
        /// that takes the column's name.
        /// </summary>
        sealed public override string Name {
            get {
                return _name;
            }
        }
        sealed public override DataColumnCore ColumnCore {
            get { return _column; }
        }
        sealed public override DataRecordCore Record {
            get { return _record; }
        }

        public sealed override string ToString() { return Name; }

        /// <summary>
        /// Called by the column once its converter is set, since the headers are built before it.
        /// </summary>
        internal virtual void LinkConverter() {
        }

        /// <summary>
        /// Scheme型を構成する派生型です。

        /// 派生型のためにコンストラクタを公開します。

        /// Schemeを拡張する場合は直接本クラス自身から拡張するのではなく本クラスを継承してから拡張してください。

        /// </summary>

        [Serializable]
        [System.Runtime.Serialization.KnownType("GetKnownTypes")]
        public abstract class SchemeCore : PelsaVanCore.NonElement {
            /// <summary>

            /// 派生クラスのためのコンストラクタです。ラベルを設定することができます。

            /// </summary>

            /// <param name="name">このヘッダと値文字列設置子の名前。</param>

            protected SchemeCore(string name, bool editable) {
                HeaderName = name;
                // HeaderEditable is visible to derived schemes, while HeaderName stays private and
                // is read through Name.
                HeaderEditable = editable;
            }
            /// <summary>
            /// Every column carries a string label header, so its scheme is always known.
            /// </summary>
            static System.Collections.Generic.IEnumerable<Type> GetKnownTypes() {
                yield return typeof(DataHeaderAdapter<string>.Scheme);
            }

            readonly protected bool HeaderEditable;
            readonly string HeaderName;
            public string Name { get { return HeaderName; } }
            /// <summary>
            /// Called once per distinct scheme name while the column is still being constructed.
            /// The column's table is available at that point, but not its converter, its header
            /// list or its index.
            /// </summary>
            public abstract DataHeaderAdapterCore MakeHeader(DataColumnCore column);
        }
    }
}
