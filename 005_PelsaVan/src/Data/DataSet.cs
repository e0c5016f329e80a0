/*
 * Holds the tables of a set in a list that can be switched to fixed size. Tables are rebuilt from
 * schemes in passes, so columns that depend on other tables are created after the columns they
 * refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Collections.Generic;

namespace PelsaVan.Data
{
    [Serializable]
    public class DataSet : PelsaVan.ComponentModel.PelsaVanCore.NonElement
    {
        private IIOList<DataTableCore> _tables = Containers.IOList<DataTableCore>();

        protected internal void AddTable(DataTableCore table)
        {
            // Adding to a fixed set is skipped without an error.
            if (IsSizeFixed) { return; }
            Checker.ArgumentNotNull(table, 1);

            _tables.Add(table);
        }

        public DataTableCore this[int index] { get { return _tables[index]; } }
        public int TableCount { get { return _tables.Dim; } }

        public bool IsSizeFixed
        {
            get
            {
                // Fixed only when the list itself is fixed-size and each table reports fixed, with
                // DataTable's IsSizeFixed read through IfIs and true given as the fallback.
                return _tables.Type.IsFixedSize()
                    && _tables.All(table => table.Cash().IfIs((DataTable t) => t.IsSizeFixed, true));
            }
            set
            {
                // This equality guard ends the call chain when DataTable's setter pushes its state
                // back to the set, which would otherwise call each table's setter again.
                if (IsSizeFixed == value) { return; }

                if (!_tables.Type.IsFixedSize())
                {
                    _tables = _tables.ToIOList(Numerics.TensorTypes.FixedSize);
                }

                foreach (var table in _tables) { table.IsSizeFixed = value; }
            }
        }

        public IEnumerable<DataTableCore> GetTables()
        {
            return Enumerable.Range(0, TableCount).Select(i => this[i]);
        }

        public DataTableCore GetTable(string name)
        {
            // Returns null when no table has the name.
            return GetTables().Where(table=>table.Name == name).FirstOrDefault();
        }

        public void MakeTables(DataTableCore.Scheme[] scheme)
        {
            Checker.ArgumentNotNull(scheme, 1);

            // All tables are created first, and columns are added only afterwards, so relation
            // columns can find tables in any order. For example, delays {1, 0, 1} give pass 0 and
            // then pass 1, and every table runs each pass.
            var tabless = scheme.Where().Select(ts => new { Scheme = ts, Table = ts.MakeTable(this) }).ToArray();
            var index = tabless.SelectMany(st => st.Scheme.ColumnSchemes)
                .Select(cs => cs.DelayedSeriarizing)
                .Distinct().OrderBy(TypeInference.ReturnAs<int>).ToArray();

            foreach (var i in index)
            {
                foreach (var ts in tabless)
                {
                    ts.Scheme.MakeTable((DataTableCore)ts.Table, i);
                }
            }
        }

        public override string ToString()
        {
            return TableCount + "Tables";
        }
    }
}
