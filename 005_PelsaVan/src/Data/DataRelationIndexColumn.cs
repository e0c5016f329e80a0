/*
 * Holds one Int32 for each row of a table, plus a reference to a second, related table given at
 * construction. AddValue and RemoveValue keep the stored list aligned with the table's rows.
 * Scheme keeps only the related table's name, and MakeColumn later resolves that name in the
 * target table's DataSet.
 */
using System;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Data
{
    public class DataRelationIndexColumn : DataRelationIndexColumnCore
    {
        private readonly IIOList<Int32> _indexes = Containers.IOList<Int32>(null, -1);

        internal DataRelationIndexColumn(DataTableCore relatedTable, DataTableCore table)
            : base(relatedTable, table)
        {
        }

        /// <summary>
        /// Each new row of the table starts with the setter value, -1 unless staged otherwise.
        /// </summary>
        protected internal sealed override void AddValue()
        {
            // A loop rather than a single Add lets the list catch up when several rows arrived
            // before this call; with Dim 3 and RecordCount 5, two values are added, and with Dim
            // already 5, none.
            while (_indexes.Dim < Table.RecordCount)
            {
                _indexes.Add(GetSetter().Value);
            }
        }

        /// <summary>
        /// The index must be the position of the row just removed from the table, or later entries
        /// shift against their rows.
        /// </summary>
        protected internal sealed override void RemoveValue(Int32 index)
        {
            _indexes.RemoveAt(index);
        }

        protected sealed override Int32 GetItemCore(Int32 i)
        {
            return ((IIOKeyValueCollection<Int32, Int32>)_indexes)[i];
        }

        /// <summary>
        /// Unlike the getter, the value comes first and the position second.
        /// </summary>
        protected sealed override void SetItemCore(Int32 item, Int32 i)
        {
            ((IIOKeyValueCollection<Int32, Int32>)_indexes)[i] = item;
        }

        public sealed override SchemeCore GetScheme()
        {
            return new Scheme(this);
        }

        [Serializable]
        public class Scheme : SchemeCore
        {
            /// <summary>
            /// Only the name is kept, so the scheme holds no reference to the related table object
            /// itself.
            /// </summary>
            private readonly String RelationTable;

            public Scheme(DataRelationIndexColumnCore column)
                : base(column)
            {
                RelationTable = column.RelationTable.Name;
            }

            public override DataColumnCore MakeColumn(DataTableCore table)
            {
                // A table with the saved name must exist in the DataSet of the table being built.
                DataTableCore relrated = table.DataSet.GetTable(RelationTable);
                return new DataRelationIndexColumn(relrated, table);
            }
        }
    }
}
