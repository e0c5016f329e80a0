/*
 * Exposes another table's column as a column of the owning table by sending every row index
 * through a relation index column: row i here reads and writes row _relation[i] of the related
 * column. Length and size-fixing come from the index column, and values are checked by the related
 * column's rules. The nested Scheme stores only the related table's name and the column label, so
 * MakeColumn can locate both again after the tables have been rebuilt.
 */
using System;
using System.Linq;

namespace PelsaVan.Data
{
    public class DataRelationColumn<T> : DataColumnCore<T>
    {
        private readonly DataRelationIndexColumnCore _relation;
        private readonly DataColumnCore<T> _column;

        public DataRelationIndexColumnCore RelationIndexColumn { get { return _relation; } }
        public DataColumnCore<T> RelatedBaseColumn { get { return _column; } }

        /// <summary>
        /// The base column belongs to the relation's owning table and copies the label and
        /// converter of the related column; the related column must belong to the relation's target
        /// table.
        /// </summary>
        internal DataRelationColumn(DataRelationIndexColumnCore relation, DataColumnCore<T> column)
            : base(relation.Table, column.Label.Value, column.Converter.Null(), column.Converter)
        {
            Checker.ArgumentNotNull(relation, 1);
            Checker.ArgumentNotNull(column, 1);
            Checker.ArgumentTrue(ReferenceEquals(relation.RelationTable, column.Table), 1);

            _relation = relation;
            _column = column;
        }

        public sealed override bool IsValid(T item, int i)
        {
            // Validity is judged at the mapped row, so if _relation[3] is 7, row 3 is checked
            // against the related column's rules for row 7.
            i = _relation[i];
            return _column.IsValid(item, i);
        }

        public sealed override int Dim { get { return _relation.Dim; } }
        public sealed override bool IsSizeFixed
        {
            get { return _relation.IsSizeFixed; }
            set { _relation.IsSizeFixed = value; }
        }

        protected sealed override T GetItemCore(int i)
        {
            i = _relation[i];
            return _column[i];
        }
        protected sealed override void SetItemCore(T item, int i)
        {
            i = _relation[i];
            _column[i] = item;
        }

        public override DataColumnCore.SchemeCore GetScheme()
        {
            return new Scheme(this);
        }

        [Serializable]
        public class Scheme : DataColumnCore.SchemeCore
        {
            private readonly string RelationTable;
            private readonly string RelationColumn;

            public Scheme(DataRelationColumn<T> column)
                : base(column)
            {
                RelationTable = column.RelationIndexColumn.RelationTable.Name;
                RelationColumn = column.RelatedBaseColumn.Label.Value;
            }

            /// <summary>
            /// A delay one above the base scheme's delay makes DataSet.MakeTables build this column
            /// in a later pass than base columns, once index columns and related columns can be
            /// looked up.
            /// </summary>
            public override int DelayedSeriarizing { get { return base.DelayedSeriarizing + 1; } }

            public override DataColumnCore MakeColumn(DataTableCore table)
            {
                // Picks the first relation index column whose target table has the stored name,
                // then the first column of type T in that table with the stored label.
                var relation = table.Columns.Select(cl => cl as DataRelationIndexColumnCore)
                    .Where().FirstOrDefault(cl => cl.RelationTable.Name == RelationTable);
                var column = relation.RelationTable.Columns.Select(cl => cl as DataColumnCore<T>)
                    .Where().FirstOrDefault(cl => cl.Label.Value == RelationColumn);

                return new DataRelationColumn<T>(relation, column);
            }
        }
    }
}
