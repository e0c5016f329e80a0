/*
 * Binds one typed column to one record, so a cell can be read and written as a T or as text
 * through the column's converter. The cell is the column entry at the record's IDIndex, and
 * DataValueAdapter supplies the concrete column and record.
 */
using System;


namespace PelsaVan.Data
{
    public abstract class DataValueAdapterCore<T> : DataValueAdapterCore, IDataValue<T>
    {
        public abstract DataColumnCore<T> Column { get; }

        /// <summary>
        /// Copies only from an adapter of the same T; any other adapter returns false, and nothing
        /// changes.
        /// </summary>
        internal sealed override bool SetItemCore(DataValueAdapterCore value)
        {
            var converting = value as DataValueAdapterCore<T>;
            if (converting == null) { return false; }
            else { Value = converting.Value; return true; }
        }

        public T Value
        {
            get
            {
                // An index outside the column, for example a negative IDIndex, returns the
                // converter's null value instead of throwing.
                var index = Record.IDIndex;
                if(0 <= index && index < Column.Dim) { return Column[index]; }
                else { return Column.Converter.Null(); }
            }
            set
            {
                Checker.StateTrue(IsEditable, 1);
                Checker.ArgumentTrue(IsValid(value), 1);

                // Writes outside the column's range are dropped without any error. ValueChanged
                // receives the value read back from the column after it is stored, together with
                // the index.
                var index = Record.IDIndex;
                if (0 <= index && index < Column.Dim) 
                {
                    Column[index] = value;
                    if (ValueChanged != null) { ValueChanged(Column[index], index); }
                }
            }
        }
        public event Action<T, int> ValueChanged;
        public sealed override string ValueText
        {
            get { return Column.Converter.Convert(Value); }
            set { Value = Column.Converter.Convert(value); }
        }

        public sealed override DataColumnCore ColumnCore { get { return Column; } }

        public bool IsValid(T value)
        {
            return Column.IsValid(value, Record.IDIndex);
        }
    }

    public sealed class DataValueAdapter<T> : DataValueAdapterCore<T>
    {
        private readonly DataColumnCore<T> _column;
        private readonly DataRecordCore _record;

        public DataValueAdapter(DataColumnCore<T> column, DataRecordCore record)
        {
            Checker.ArgumentNotNull(column, 1);
            Checker.ArgumentNotNull(record, 1);

            _column = column;
            _record = record;
        }

        public sealed override DataColumnCore<T> Column { get { return _column; } }

        public sealed override DataRecordCore Record { get { return _record; } }

        public override bool IsEditable { get { return !_column.IsReadOnly; } }
    }
}
