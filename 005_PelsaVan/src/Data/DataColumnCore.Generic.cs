/*
 * Typed column layer over the untyped column base. It fixes the element type T, supplies a string
 * converter and a value-setter header, and exposes the column as an IList<T> whose indexer reads
 * and writes through the abstract GetItemCore and SetItemCore. Construction runs in a fixed order.
 * The public constructor fills in a default converter and a setter scheme; the base constructors
 * build every header and register the column with its table; only then does the private
 * constructor store the converter, look up the setter and let each header link to the converter.
 * The list surface has a fixed shape: counting, searching and copying work, while every insert or
 * removal throws.
 */
namespace PelsaVan.Data {
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
using PelsaVan.Reflection;
using PelsaVan.Numerics;

    /// <summary>
    /// 表の列に関わるデータの入力または実行結果を表示するオブジェクトです。

    /// このクラスは抽象クラスです。通常は、DataColumnCore型を直接使用するのではなく派生型を使います。

    /// </summary>

    abstract public class DataColumnCore<T> : DataColumnCore, IDataVector<T>, IIOVector<T>, IComposite<IDictionary<int, T>>, IList<T> {
        /// <summary>
        /// The indexer getter delegates here; whether an absent key throws or yields a value is
        /// decided by the derived implementation.
        /// </summary>
        abstract protected T GetItemCore(int i);
        /// <summary>
        /// The argument order is value first, key second, the reverse of the indexer.
        /// </summary>
        abstract protected void SetItemCore(T item, int i);

        /// <summary>
        /// Set once in the constructor and checked there to be non-null; ToConvertedList uses it to
        /// turn elements into text.
        /// </summary>
        readonly IValueConverter<string, T> _converter;
        /// <summary>
        /// The header stored under the value-setter key, typed to T; the constructor rejects a
        /// column that lacks it.
        /// </summary>
        readonly DataHeaderAdapter<T> _setter;

        /// <summary>
        /// 指定されたテーブルの下に行と付随する情報を設定してDataColumnCore.cs型の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="table">親となるDataTableCore型のオブジェクト</param>
        /// <param name="label">ラベルの値</param>
        /// <param name="converter">値と文字列相互変換を行うためのコンバーターオブジェクト</param>
        /// <param name="otherHeaders">付随する情報</param>
        protected DataColumnCore(DataTableCore table, string label, T initializeValue, IValueConverter<string, T> converter = null, params DataHeaderAdapterCore.SchemeCore[] otherHeaders)
            : this(converter ?? ValueConverters.StringConverter<T>(null, null, null, null, null, null, initializeValue),
                    otherHeaders.Any(header => header.Name == DataHead.Keys.ValueSetter) ? otherHeaders :
                otherHeaders.ConcatItem(DataTableCore.SetterScheme(initializeValue))
                , table, label) {
        }

        /// <summary>
        /// Runs only after the base constructors have built every header and registered the column
        /// with its table, so during that registration _converter and _setter are still unset.
        /// </summary>
        private DataColumnCore(IValueConverter<string, T> converter, IEnumerable<DataHeaderAdapterCore.SchemeCore> otherHeaders, DataTableCore table, string label)
            : base(otherHeaders, table, label) {

            // When the caller passed no converter, the public constructor has already substituted
            // a string converter built around the initial value, so a converter is always handed
            // in here.
            _converter = converter;
            _setter = GetSetter();
            // Each header gets its converter-linking pass only after _converter is assigned;
            // moving this loop before the assignment would link every header against a null
            // converter.
            foreach (var header in HeaderValues) {
                header.LinkConverter();
            }


            // These checks come after the linking loop, so headers have already been linked by the
            // time a missing converter or setter makes construction fail.
            Checker.NotNull(_converter, 1, null);
            Checker.NotNull(_setter, 1, null);
        }


        /// <summary>
        /// 値と文字列相互変換を行うためのコンバーターオブジェクトを取得します。
        /// </summary>
        public IValueConverter<string, T> Converter {
            get { return _converter; }
        }


        public sealed override Type ValueType {
            get { return typeof(T); }
        }

        /// <summary>
        /// The default rule rejects only null. For a value type T the comparison is always true, so
        /// every element passes unless a derived column overrides this; the key i lets overrides
        /// apply per-row rules.
        /// </summary>
        public virtual bool IsValid(T item, int i) { return item != null; }

        /// <summary>
        /// Checks a value that belongs to no row, such as one for the whole column.
        /// </summary>
        public bool IsValid(T item) { return IsValid(item, -1); }


        #region Object members
        public override string ToString() {
            // Example: a column labelled Age in a table named People gives "[People/" followed by
            // the ToTypeString text for T and ":Age]".
            var result = "[" + this.Table.Name + "/" + typeof(T).ToTypeString() + ":" + Label.Value + "]";
            return result;
        }
        #endregion


        #region IDataVector<T> members

        /// <summary>
        /// Each row-value adapter is typed to T, which lets the base GetOrMakeAdapter stay untyped.
        /// </summary>
        protected sealed override DataValueAdapterCore MakeAdapter(DataRecordCore record) { return new DataValueAdapter<T>(this, record); }

        /// <summary>
        /// 指定した主キーに対応するべき要素を取得・設定します。
        /// </summary>
        /// <param name="index">列が表す主キーの配列の中からの指定</param>
        /// <returns>取得された要素</returns>
        public T this[int index] {
            get { return GetItemCore(index); }
            set { SetItemCore(value, index); }

        }

        /// <summary>
        /// 離散した表と見た目上の列が持っている、主キーと実装定義の要素のすべての組について、要素を列挙する列挙子を返します。要素ではないPairは得ません。
        /// </summary>
        virtual public IEnumerator<T> GetEnumerator() { return this.GetEnumeratorCore(); }

        /// <summary>
        /// Sealed so that the base class's non-generic enumeration yields the same sequence as the
        /// typed one, including any override of GetEnumerator.
        /// </summary>
        protected sealed override System.Collections.IEnumerator GetEnumeratorObjCore() { return GetEnumerator(); }

        IDictionary<int, T> IComposite<IDictionary<int, T>>.Base {
            // Each access goes through ToIOList and asks that list for its key-to-element
            // dictionary.
            get { return this.ToIOList().GetBaseAsDictionary(); }
        }
        #endregion

        /// <summary>
        /// 文字列としてのリストを生成します。
        /// </summary>
        /// <returns>生成したオブジェクト</returns>
        public override IIOList<string> ToConvertedList() {
            // Uses the column's own converter, so the text follows whichever converter the
            // constructor settled on.
            var result = this.ToConvertedList<string, T>(Converter);
            return result;
        }
        #region IIOList<T> メンバ

        int ICollection<T>.Count {
            // Count reports Dim, not the highest key plus one.
            get { return Dim; }
        }

        bool ICollection<T>.Contains(T item) {
            // A linear scan over the enumerated elements, using the default equality comparer for
            // T.
            return Enumerable.Contains<T>(this, item, EqualityComparer<T>.Default);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex) {
            (this as IEnumerable<T>).CopyTo(array, arrayIndex);
        }

        int IList<T>.IndexOf(T item) {
            return (this as IEnumerable<T>).IndexOf(item);
        }

        void IList<T>.Insert(int index, T item) {
            // All five size-changing members of IList<T> and ICollection<T> throw, so code holding
            // the column as a list can read and overwrite through the indexer but can never change
            // its length.
            throw Checker.NotSupported(1);
        }

        void IList<T>.RemoveAt(int index) {
            throw Checker.NotSupported(1);
        }

        void ICollection<T>.Add(T item) {
            throw Checker.NotSupported(1);
        }

        void ICollection<T>.Clear() {
            throw Checker.NotSupported(1);
        }

        bool ICollection<T>.Remove(T item) {
            throw Checker.NotSupported(1);
        }

        #endregion

        #region 補助用の方法群
        /// <summary>

        /// 例外を表すオブジェクトを取得します。

        /// </summary>

        /// <returns>生成されたオブジェクト</returns>

        public DataHeaderAdapter<T> GetException() {
            // Returns null when there is no Exception header or when that header is not typed to
            // T.
            var result = this.GetHeader<T>(DataHead.Keys.Exception);
            return result;
        }


        /// <summary>

        /// 変換器を取得します。

        /// </summary>

        /// <returns>生成されたオブジェクト</returns>

        public DataHeaderAdapterConverter<T> GetConverter() {
            // The converter header is looked up as a string-typed adapter and then cast with as,
            // so a header of another adapter type yields null rather than an exception.
            var result = this.GetHeader<string>(DataHeaderAdapterConverter<T>.GetAdapterName()) as DataHeaderAdapterConverter<T>;
            return result;
        }


        /// <summary>

        /// 指定した型への変換器を取得します。

        /// この方法は指定した型への変換ではなく、変換器を取得する方法です。

        /// </summary>

        /// <typeparam name="TResult">変換変換先の型。</typeparam>

        public DataHeaderAdapterConverter<TResult, T> GetConverterTo<TResult>() {
            // Narrows further to a converter that also targets TResult; the result is null if the
            // column has no converter header or if that header converts to some other type.
            var result = this.GetConverter() as DataHeaderAdapterConverter<TResult, T>;
            return result;
        }


        /// <summary>

        /// 文字列をそのまま格納した値文字列設置子を取得します。

        /// </summary>

        /// <returns>生成されたオブジェクト</returns>

        internal DataHeaderAdapter<T> GetSetter() {
            // The constructor calls this and refuses any column for which it returns null.
            var result = this.GetHeader<T>(DataHead.Keys.ValueSetter);
            return result;
        }

        #endregion
    }
}
