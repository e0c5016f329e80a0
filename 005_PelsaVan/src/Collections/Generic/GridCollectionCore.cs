using PelsaVan.Text;
using PelsaVan.Windows.Forms;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// 二次元表として扱えるコレクションの基底クラスです。
    /// </summary>
    public abstract class GridCollectionCore<T> : PelsaVanCore.NonElement
    {
        /// <summary>
        /// 指定の方向が要素数を返します。
        /// </summary>
        public abstract int ValidCount(bool ofColumn);
        /// <summary>
        /// 指定の場所の要素の値を取得/設定します。
        /// </summary>
        public abstract T this[int columnIndex, int rowIndex]
        { get; set; }
        /// <summary>
        /// 指定の場所の要素のアクセス法を取得します。
        /// </summary>
        public abstract AccessTypes Access(int columnIndex, int rowIndex);

        /// <summary>
        /// The base grid is fixed in shape; derived types opt in to editing per direction.
        /// </summary>
        public virtual bool Addable(bool onColumn) { return false; }
        public virtual bool Removable(bool onColumn) { return false; }
        public virtual bool Insertable(bool onColumn) { return false; }
        /// <summary>
        /// 指定の方向の端の要素を削除します。-1の場合は後ろの要素を削除します。
        /// </summary>
        public virtual void Remove(int index, bool onColumn) { }
        /// <summary>
        /// Index -1 appends at the end. A null newLine leaves the new cells to the implementation.
        /// </summary>
        public virtual void Insert(int index, IEnumerable<T> newLine, bool onColumn) { }

        public bool RowAddable { get { return Addable(false); } }
        public bool RowRemovable { get { return Removable(false); } }
        public bool RowInsertable { get { return Insertable(false); } }

        public bool ColumnAddable { get { return Addable(true); } }
        public bool ColumnRemovable { get { return Removable(true); } }
        public bool ColumnInsertable { get { return Insertable(true); } }
        /// <summary>
        /// 行の最後に指定のデータを入れます。
        /// </summary>
        public void AddRow(IEnumerable<T> newLine = null)
        { Insert(-1, newLine, false); }
        /// <summary>
        /// 列の最後に指定のデータを入れます。
        /// </summary>
        public void AddColumn(IEnumerable<T> newLine = null)
        { Insert(-1, newLine, true); }

        public void RemoveRow(int rowIndex)
        { Remove(rowIndex, false); }
        public void RemoveColumn(int columnIndex)
        { Remove(columnIndex, true); }
        public void InsertRow(int rowIndex, IEnumerable<T> newLine = null)
        { Insert(rowIndex, newLine, false); }
        public void InsertColumn(int columnIndex, IEnumerable<T> newLine = null)
        { Insert(columnIndex, newLine, true); }

        /// <summary>
        /// Columns are labelled like spreadsheet letters, rows by their zero-based number.
        /// </summary>
        public virtual string LabelOfColumn(int columnIndex)
        { return NumberFormatOptions.ToExcelColumnLabel(columnIndex); }
        public virtual string LabelOfRow(int rowIndex)
        { return rowIndex.ToString(); }

        public override string ToString()
        { return this.ToTypeString(); }

        /// <summary>
        /// With iIsColumn false, i is a row and j a column, so the arguments are swapped into the
        /// indexer's (column, row) order.
        /// </summary>
        public AccessTypes Access(int i, int j, bool iIsColumn)
        {
            if (iIsColumn) return Access(i, j);
            else return Access(j, i);
        }
        public T GetItem(int i, int j, bool iIsColumn)
        {
            if (iIsColumn) return this[i, j];
            else return this[j, i];
        }
        public void SetItem(int i, int j, T value,bool iIsColumn)
        {
            if (iIsColumn) this[i, j] = value;
            else this[j, i] = value;
        }

        public int ValidRowCount { get { return ValidCount(false); } }
        public int ValidColumnCount { get { return ValidCount(true); } }

        public IEnumerable<int> Indexes(bool ofColumn)
        { return Enumerable.Range(0, ValidCount(ofColumn)); }
        /// <summary>
        /// Outer sequence runs over the asColumns direction, inner over the other. Both are lazy
        /// and re-read the counts and cells each time they are enumerated.
        /// </summary>
        public IEnumerable<IEnumerable<T>> Items(bool asColumns)
        {
            return Indexes(asColumns)
                .Select(r => Indexes(!asColumns)
                    .Select(c => GetItem(r, c, asColumns)));
        }
        public IEnumerable<IEnumerable<T>> Rows()
        { return Items(false); }
        public IEnumerable<IEnumerable<T>> Columns()
        { return Items(true); }

        /// <summary>
        /// Builds a live view rather than a copy, so edits through the result go through converter
        /// into this grid.
        /// </summary>
        public GridCollectionCore<TResult> Select<TResult>(IValueConverter<TResult, T> converter)
        {
            return new GridCollectionConverted<TResult, T>(this, converter);
        }

        public GridCollectionCore<string> ShowOnDialog(IWin32Window owner = null)
        {
            // A string grid is shown as is; other types get a string view that writes edits back
            // through the converter.
            var str = this as GridCollectionCore<string> ??
                this.Select<string>(ValueConverters.StringConverter<T>(OperationInfo.OutputFormat(typeof(T))));
            WindowForms
                .MatrixGridView(str, true, false)
                .ShowDialog(owner);
            // Returns the grid that was shown, so the caller can read the edited text.
            return str;
        }
    }

    /// <summary>
    /// Every structural query and change is passed to the core grid; only cell values are
    /// converted, in both directions.
    /// </summary>
    sealed class GridCollectionConverted<T, TCore> : GridCollectionCore<T>
    {
        private readonly IValueConverter<T, TCore> _converter;
        private readonly GridCollectionCore<TCore> _core;

        internal GridCollectionConverted(GridCollectionCore<TCore> core, IValueConverter<T, TCore> converter)
        {
            // The second argument is passed to Checker along with each argument.
            Checker.ArgumentNotNull(core, 2);
            Checker.ArgumentNotNull(converter, 2);
            this._core = core;
            this._converter = converter;
        }

        public sealed override T this[int columnIndex, int rowIndex]
        {
            get
            {
                return this._converter.Convert(_core[columnIndex, rowIndex]);
            }
            set
            {
                _core[columnIndex, rowIndex] = _converter.Convert(value);
            }
        }

        public sealed override AccessTypes Access(int columnIndex, int rowIndex) => _core.Access(columnIndex, rowIndex);
        public sealed override bool Addable(bool onColumn) => _core.Addable(onColumn);
        public sealed override bool Insertable(bool onColumn) => _core.Insertable(onColumn);
        public sealed override bool Removable(bool onColumn) => _core.Removable(onColumn);

        public sealed override void Insert(int index, IEnumerable<T> newLine, bool onColumn)
        {
            // Null is passed through unchanged so the core applies its own default for a new line;
            // otherwise the values are converted lazily as the core enumerates them.
            _core.Insert(index, newLine?.Select(_converter.Convert), onColumn);
        }
        public sealed override void Remove(int index, bool onColumn) => _core.Remove(index, onColumn);

        public sealed override string LabelOfColumn(int columnIndex) => _core.LabelOfColumn(columnIndex);
        public sealed override string LabelOfRow(int rowIndex) => _core.LabelOfRow(rowIndex);
        public sealed override int ValidCount(bool ofColumn) => _core.ValidCount(ofColumn);
        public sealed override string ToString() => _core.ToString();
    }
}
