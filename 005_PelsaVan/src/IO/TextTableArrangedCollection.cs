/*
 * Holds a sparse grid of objects in a dictionary keyed by record and column, and tracks running
 * bounds so the grid can be shown as a dense text table with spreadsheet-style column labels.
 * Writes go through the index setter, which spreads lists and nested sequences over cells and
 * widens the bounds; empty cells read as null. CoreText and Headers walk every position between
 * the bounds. The nested GridCollection edits the same dictionary and turns typed text back into
 * values.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.Numerics;
using PelsaVan.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.IO
{
    public sealed class TextTableArrangedCollection : TextTableCore
    {
        private readonly
            IDictionary<Indexes2, object> _core = new Dictionary<Indexes2, object>();
        public TextTableArrangedCollection()
            : base(ColumnHeaderFormat.ExcelColumn)
        {
        }

        public object this[Indexes2 index]
        {
            get
            {
                return Element(index);
            }
            set
            {
                // Bounds grow from the index passed in, and the maxima also from each cell that a
                // list or nested table written here fills.
                _max1record = Math.Max(index.I + 1, _max1record);
                _min_record = Math.Min(index.I, _min_record);
                _max1column = Math.Max(index.J + 1, _max1column);
                _min_column = Math.Min(index.J, _min_column);
                // A string is stored whole. A sequence of sequences is laid out row by row from
                // index, each inner item one column further right. A flat sequence goes across one
                // record, and anything else fills the single cell. Example: {{a,b},{c}} at (1,1)
                // fills (1,1), (1,2) and (2,1), raising the record bound to 3 and the column bound
                // to 3.
                TypeInference.TypeSwitch(TypeInference.Cash(value))
                .Case<string>
                (
                    text => _core[index] = text
                )
                .Case<IEnumerable<IEnumerable>>
                (
                    (table) =>
                    {
                        foreach (var origin in table)
                        {
                            var i = index;
                            foreach (var p in origin)
                            {
                                _core[i] = p;
                                _max1record = Math.Max(i.I + 1, _max1record);
                                _max1column = Math.Max(i.J + 1, _max1column);
                                i = i.Offset(0, 1);
                            }
                            index = index.Offset(1, 0);
                        }
                    }
                ).Case<IEnumerable>
                (
                    (list) =>
                    {
                        foreach (var p in list)
                        {
                            _core[index] = p;
                            _max1column = Math.Max(index.J + 1, _max1column);
                            index = index.Offset(0, 1);
                        }
                    }
                )
                .Default
                (
                    () => _core[index] = value
                );
            }
        }

        public object this[int record, int column]
        {
            get
            {
                return Element(record, column);
            }
            set
            {
                this[new Indexes2(record, column)] = value;
            }
        }

        /// <summary>
        /// Returns null rather than throwing for a missing key, so any position inside the bounds
        /// can be read.
        /// </summary>
        public object Element(Indexes2 index)
        {
            object val;
            if (_core.TryGetValue(index, out val))
                return val;
            return null;
        }

        public object Element(int record, int column)
        {
            return Element(new Indexes2(record, column));
        }

        /// <summary>
        /// Writes into the column just past the rightmost one, filling records from 0 by element
        /// position. Each element goes through the setter, so a list element spreads further right.
        /// </summary>
        public void AddColumn(IEnumerable<object> newLine)
        {
            var c = _max1column;
            foreach (var p in newLine.Indexed())
                this[p.Index, c] = p.Element;
        }

        /// <summary>
        /// Writes into the record just past the last one, filling columns from 0 by element
        /// position.
        /// </summary>
        public void AddRecord(IEnumerable<object> newLine)
        {
            var r = _max1record;
            foreach (var p in newLine.Indexed())
                this[r, p.Index] = p.Element;
        }

        /// <summary>
        /// The max fields hold one past the largest index written and the min fields the smallest.
        /// The mins start at 0, so they move only for negative indexes. Example: a single write at
        /// (2,3) gives RecordCount 3 and ColumnCount 4.
        /// </summary>
        private int _max1record = 0, _min_record = 0;
        private int _max1column = 0, _min_column = 0;

        public void Clear()
        {
            _core.Clear();
            _max1record = _min_record = _max1column = _min_column = 0;
        }

        public IEnumerable<Indexed2<object>> Indexed()
        {
            // Yields only stored cells, in dictionary order, not every position within the bounds.
            return _core.Select(item => new Indexed2<object>(item.Key, item.Value));
        }

        public int RecordCount => _max1record - _min_record;

        public int ColumnCount => _max1column - _min_column;

        public IEnumerable<int> RecordIndexes => Enumerable.Range(_min_record, RecordCount);

        public IEnumerable<int> ColumnIndexes => Enumerable.Range(_min_column, ColumnCount);

        public override IEnumerable<string[]> CoreText
        {
            get
            {
                _ = ColumnIndexes;
                // The query is deferred and rebuilt on each enumeration, so it reflects the
                // current cells. Each row holds ColumnCount strings, and empty cells are formatted
                // from null.
                return
                    from r in RecordIndexes
                    select
                        (from c in ColumnIndexes
                         select OperationInfo.ToString(Element(r, c))
                         ).ToArray();
            }
        }

        public override IEnumerable<IDataHead> Headers =>
            from i in ColumnIndexes
            select NumberFormatOptions.ToExcelColumnLabel(i).ToDataHead(typeof(string));

        public override GridCollectionCore<string> ToGridCollection(bool expand = true)
        {
            // Returns a view that reads and writes this table directly, not a copy.
            return new GridCollection(this);
        }

        private sealed class GridCollection : GridCollectionCore<string>
        {
            private TextTableArrangedCollection _table;

            public GridCollection(TextTableArrangedCollection table)
            {
                Checker.ArgumentNotNull(table);
                _table = table;
            }
            public sealed override int ValidCount(bool ofColumn)
            {
                return ofColumn ? _table.ColumnCount : _table.RecordCount;
            }

            /// <summary>
            /// Takes the column first and the row second, the reverse of the table's own indexer.
            /// </summary>
            public sealed override string this[int columnIndex, int rowIndex]
            {
                get
                {
                    return OperationInfo.ToString((dynamic)_table[rowIndex, columnIndex]);
                }
                set
                {
                    // Parses the text to the type of the existing cell; failing that, to the type
                    // of the cell one record above; failing that, tries int, then double, then
                    // DateTime. When none of these succeeds, the text itself is stored. Example:
                    // with an int above, the text is parsed as int.
                    var key = new Indexes2(rowIndex, columnIndex);
                    object v;
                    if (_table._core.TryGetValue(key, out v) && v != null)
                    {
                        _table[rowIndex, columnIndex] = OperationInfo.ParseOrDefault(value, v.GetType(), v);
                    }
                    else if (_table._core.TryGetValue(new Indexes2(rowIndex - 1, columnIndex), out v) && v != null)
                    {
                        _table[rowIndex, columnIndex] = OperationInfo.ParseOrDefault(value, v.GetType(), value);
                    }
                    else
                        _table[rowIndex, columnIndex] =
                            OperationInfo.ParseOrDefault(value, typeof(int))
                            ?? OperationInfo.ParseOrDefault(value, typeof(double))
                            ?? OperationInfo.ParseOrDefault(value, typeof(DateTime))
                            ?? (object)value;
                }
            }

            public sealed override AccessTypes Access(int columnIndex, int rowIndex)
            {
                // Only stored cells are writable; empty positions inside the bounds report Regular
                // alone.
                return _table._core.ContainsKey(new Indexes2(rowIndex, columnIndex)) ? AccessTypes.Regular | AccessTypes.Writable : AccessTypes.Regular;
            }

            public sealed override bool Addable(bool onColumn)
            {
                return true;
            }

            public sealed override bool Insertable(bool onColumn)
            {
                return false;
            }

            public sealed override bool Removable(bool onColumn)
            {
                return false;
            }

            public sealed override void Insert(int index, IEnumerable<string> newLine, bool onColumn)
            {
                // A negative index appends after the last column or record. Otherwise the line
                // overwrites the given column or record in place, without shifting other cells.
                // Every value passes through the grid setter, so its parsing rules apply.
                if (newLine == null) return;
                if (onColumn)
                {
                    if (index < 0) index = _table._max1column;
                    foreach (var p in newLine.Indexed())
                        this[index, p.Index] = p.Element;
                }
                else
                {
                    if (index < 0) index = _table._max1record;
                    foreach (var p in newLine.Indexed())
                        this[p.Index, index] = p.Element;
                }
            }
        }
    }
}
