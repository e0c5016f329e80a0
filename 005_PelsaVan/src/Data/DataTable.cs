/*
 * Stores a table as a list of columns plus a record count, with a setter record registered as a
 * header for staging new rows. Adding or removing a record goes through every column so column
 * lengths stay in step. Fixing the size locks the column list and each column, and the resulting
 * state is copied to the owning DataSet. The table can be saved as delimited text with header
 * rows, shown in a modal grid, or wrapped as a string GridCollection whose edits are sent back to
 * the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Collections;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;

namespace PelsaVan.Data
{
    public class DataTable : DataTableCore
    {
        private IIOList<DataColumnCore> _columns = Containers.IOList<DataColumnCore>();
        private readonly DataSetterRecord _setter;
        /// <summary>
        /// The record count is kept separately from the column lengths; AddRecordData and
        /// RemoveRecordData update it together with each column.
        /// </summary>
        private int _records_count;

        public DataTable(string name, DataSet dataSet = null)
            : base(name, dataSet)
        {
            _setter = new DataSetterRecord(this);
            Headers.AddHeader(_setter);
        }

        public DataColumn<T> AddColumn<T>(string label, T initialValue = default(T), IValueConverter<string, T> converter = null,
            params DataHeaderAdapterCore.SchemeCore[] otherHeaders)
        {
            return new DataColumn<T>(this, label, initialValue, converter, otherHeaders);
        }

        /// <summary>
        /// Labels must be unique within the table; a second column labelled "A" fails the argument
        /// check.
        /// </summary>
        protected sealed override void AddColumnCore(DataColumnCore column)
        {
            Checker.StateTrue(!IsSizeFixed, 2, "size fixed");
            Checker.ArgumentNotNull(column, 2);
            Checker.ArgumentTrue(!_columns.Select(c => c.Label.Value).Contains(column.Label.Value), 2);

            _columns.Add(column);
        }

        /// <summary>
        /// Appends one value per column; what each new value holds is left to the column's
        /// AddValue.
        /// </summary>
        protected internal void AddRecordData()
        {
            Checker.StateTrue(!IsSizeFixed, 2, "size fixed");

            _records_count++;
            foreach (var column in _columns)
            {
                column.AddValue();
            }
        }
        /// <summary>
        /// idIndex must lie within 0 to RecordCount − 1, and that position is removed from every
        /// column before the count drops.
        /// </summary>
        protected internal void RemoveRecordData(int idIndex)
        {
            Checker.StateTrue(!IsSizeFixed, 2, "size fixed");
            Checker.ArgumentInnerRange(_records_count, idIndex, 2);

            foreach (var column in _columns)
            {
                column.RemoveValue(idIndex);
            }
            _records_count--;
        }

        public sealed override int ColumnCount { get { return _columns.Dim; } }
        public sealed override int RecordCount { get { return _records_count; } }
        public sealed override DataColumnCore GetColumn(int idIndex) { return _columns[idIndex]; }
        public virtual DataRecordCore GetRecord(int idIndex) { return new DataRecord(this, idIndex); }
        public virtual DataRecordIteratorCore GetRecordIterator() { return new DataRecordIteratorCore(this); }

        public DataSetterRecord Setter { get { return _setter; } }

        public sealed override bool IsSizeFixed
        {
            get
            {
                return _columns.Type.IsFixedSize() && _columns.All(column => column.IsSizeFixed);
            }
            set
            {
                if (IsSizeFixed == value) { return; }

                if (!_columns.Type.IsFixedSize()) { _columns = _columns.CashAndFixSize(); }
                foreach (var column in _columns) { column.IsSizeFixed = value; }
                // Propagates the state the table now has to the owning set, so its aggregate flag
                // stays consistent; columns stay fixed once fixed, so unfixing leaves it true.
                DataSet.IsSizeFixed = IsSizeFixed;
            }
        }

        public System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window owner = null)
        {
            return WindowForms.MatrixGridView(this, true, false).ShowDialog(owner);
        }

        /// <summary>
        /// By default the file is opened in backup mode and written as CSV in box-header format;
        /// when no file is given, the io object picks one.
        /// </summary>
        public System.IO.FileInfo Save(ColumnHeaderFormat format = null, ITextValueIO io = null, System.IO.FileInfo file = null)
        {
            var open = FileOpenOptions.Backup;
            format = format ?? ColumnHeaderFormat.Box;
            io = io ?? Files.Csv(null, XsvOptions.Catcher, null);
            file = file ?? io.GetFile(open);

            io.Save(file, ExportSaveValues(format), open);
            return file;
        }

        /// <summary>
        /// Because this is an iterator, the null check on format runs only when enumeration starts.
        /// The header rows come first, then one array of value texts per record.
        /// </summary>
        public IEnumerable<string[]> ExportSaveValues(ColumnHeaderFormat format)
        {
            Checker.ArgumentNotNull(format, 1);

            foreach (var header in format.MakeOutputHeaders(Columns))
            {
                yield return header;
            }

            var iterator = GetRecordIterator();
            while (iterator.MoveNext())
            {
                yield return iterator.Select(ad => ad.ValueText).ToArray();
            }
        }

        public override DataTableCore.Scheme GetScheme()
        {
            return new DataTable.Scheme(this);
        }

        [Serializable]
        public class Scheme : DataTableCore.Scheme
        {
            public Scheme(DataTable table)
                : base(table)
            {
            }

            /// <summary>
            /// Only the name is restored here; columns are added later through the scheme passes in
            /// DataSet.MakeTables.
            /// </summary>
            public override DataTable MakeTable(DataSet dataSet)
            {
                Checker.ArgumentNotNull(dataSet, 1);

                return new DataTable(Name, dataSet);
            }
        }

        public sealed override GridCollectionCore<string> ToGridCollection()
        {
            return new GridCollection(this);
        }

        /// <summary>
        /// A string grid view over the table: each grid line is one column's converted list, and
        /// row or column edits are turned into table operations.
        /// </summary>
        public sealed class GridCollection : Collections.Generic.GridCollection<string>
        {
            private DataTable _table;

            public GridCollection(DataTable table) : base(table.Columns.Select(MakeList), false, true)
            {
                _table = table;
            }

            private static ExpandingList<string> MakeList(DataColumnCore column)
            {
                var table = (column.Table as DataTable);

                // The fill function ignores its argument and returns the setter record's current
                // text for the column, so new grid cells start with the staged value.
                return ExpandingList<string>.Create(_ => table.Setter[column.IDIndex].ValueText, column.ToConvertedList().GetBaseAsList(),
                    column, Numerics.TensorTypes.VariableSize);
            }

            /// <summary>
            /// A column added from the grid is a string column labelled in spreadsheet style from
            /// its position, for example A, B and so on, and is filled with items by position.
            /// </summary>
            protected sealed override ExpandingList<string> MakeList(int lineIndex, IEnumerable<string> items = null)
            {
                var column = _table.AddColumn(PelsaVan.Text.NumberFormatOptions.ToExcelColumnLabel(lineIndex), "");
                if (items != null) { foreach (var pair in items.Indexed()) { column[pair.Index] = pair.Element; } }

                return MakeList(column);
            }

            protected sealed override string MakeValue(int index)
            {
                return "";
            }

            private int ToColumnIndex(int tableIndex) 
            {
                var column = Header(tableIndex, true) as DataColumnCore;
                return column.IDIndex;
            }

            public sealed override bool Addable(bool onColumn)
            {
                return base.Addable(onColumn) && !_table.IsSizeFixed;
            }
            public sealed override bool Removable(bool onColumn)
            {
                return base.Removable(onColumn) && !_table.IsSizeFixed;
            }
            public sealed override bool Insertable(bool onColumn)
            {
                // Only columns can be inserted; rows are added through Insert with a negative
                // index.
                if(!onColumn) { return false; }

                return base.Insertable(onColumn) && !_table.IsSizeFixed;
            }

            public sealed override void Insert(int index, IEnumerable<string> newLine, bool onColumn)
            {
                // A negative row index means append: texts are staged in the setter by grid
                // position, which is mapped to the column's IDIndex through its header, and then
                // committed with AddToTable.
                if (!onColumn && index < 0)
                {
                    if (newLine != null)
                    {
                        newLine.Indexed().Eval(pair => _table.Setter[ToColumnIndex(pair.Index)].ValueText = pair.Element);
                    }
                    _table.Setter.AddToTable();
                }
                else 
                {
                    base.Insert(index, newLine, onColumn);
                }
            }

            public sealed override void Remove(int index, bool onColumn)
            {
                // Removing a row removes that record from every column of the table.
                if (!onColumn) { _table.RemoveRecordData(index); }
                else { base.Remove(index, onColumn); }
            }
        }
    }
}
