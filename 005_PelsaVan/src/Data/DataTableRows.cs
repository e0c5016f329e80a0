/*
 * Provides row views over a table. DataRecordCore gets its width from the table's column count and
 * its items from GetItemCore. Its GetOrMakeAdapter asks the matching column for the adapter bound
 * to the record. DataRecord builds its adapters once and is valid only while its index lies inside
 * the table's record count. DataRecordIteratorCore moves that index forward or back, turns any
 * out-of-range position into -1, and copies values from another record in SetCurrent.
 */
namespace PelsaVan.Data {
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Reflection.Emit;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using System.Xml.Serialization;

	using PelsaVan;
	using PelsaVan.Numerics;
	using PelsaVan.ComponentModel;
	using PelsaVan.Collections.Generic;

	public abstract class DataRecordCore : PelsaVanCore.NonElement, IVector<DataValueAdapterCore>, IKeyValueCollection<int,DataValueAdapterCore> {

		public abstract DataTableCore TableCore { get; }
		
		protected abstract DataValueAdapterCore GetItemCore (int i);

		public virtual bool IsValid { get { return TableCore != null; } }

		public virtual int IDIndex { get { return -1; } }

		public virtual int Dim { get { return (TableCore != null) ? TableCore.ColumnCount : 0; } }
		
		public TensorTypes Type => TensorTypes.StructMutable;
		
		public DataValueAdapterCore this [int index] { get { return GetItemCore (index); } }

		/// <summary>
		/// i &lt; 0 または 列数 &lt;= i のとき null を返します。<para/>
		/// headerValueでない場合、一意にbackingFieldに結びついています。
		/// </summary>
		protected DataValueAdapterCore GetOrMakeAdapter(int i) {

			// This returns null when there is no table or the index is out of range; with 3
			// columns, i = 3 or i = -1 both give null.
			if (TableCore == null || i < 0 || TableCore.ColumnCount <= i) return null;

			var column = TableCore.GetColumn (i);
			if (column == null) return null;

			// The column returns the adapter it keeps for this record, or makes one.
			var item = column.GetOrMakeAdapter (this);

			return item;
		}

		public IEnumerable<int> Indexes { get { return this.IndexesCore (); } }

		public IEnumerator<DataValueAdapterCore> GetEnumerator() {
			return this.GetEnumeratorCore ();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator ();
		}
	}

	/// <summary>
	/// テーブルの一行を表します。
	/// </summary>
	public class DataRecord : DataRecordCore {

		private int _index;
		private readonly DataTable _table;
		private readonly DataValueAdapterCore[] _adapters;

		/// <summary>
		/// The chained constructor sets _table first, because GetOrMakeAdapter in the public
		/// constructor reads TableCore.
		/// </summary>
		private DataRecord (DataTable table) {

			Checker.ArgumentNotNull (table);
			
			_table = table;
		}

		public DataRecord (DataTable table, int index)
			: this(table)
		{
			_index = index;

			// Adapters are built once for the columns that exist now. Dim reports this array's
			// length, so columns added later do not show up here.
			_adapters = new DataValueAdapterCore[_table.ColumnCount];
			
			for (int i = 0; i < _adapters.Length; i++) {

				_adapters [i] = GetOrMakeAdapter(i);
			}
		}


		public DataTable Table { get { return _table; } }

		public sealed override DataTableCore TableCore { get { return _table; } }
		
		public sealed override int Dim { get { return _adapters.Length; } }
		
		protected sealed override DataValueAdapterCore GetItemCore(int i) {
			Checker.ArgumentInnerRange (_table.ColumnCount, i);
			return _adapters [i];
		}
		
		protected void SetIndex(int index) {
			// Any position outside 0 to RecordCount - 1 becomes -1. With 3 records, both 3 and -2
			// become -1.
			if (index < 0 || Table.RecordCount <= index) {
				_index = -1;
			} else {
				_index = index;
			}
		}

		public sealed override int IDIndex { get { return _index; } }

		/// <summary>
		/// 行に割り当てられた値でありうる場合true
		/// </summary>
		public sealed override bool IsValid { get { return base.IsValid && 0 <= _index && _index < Table.RecordCount; } }

		public override string ToString () {
			var text = ToTypeString () + " Of " + _table.ToString ();
			return text;
		}
	}

	/// <summary>
	/// <see cref="IIterator"/>インターフェースを適用し、行を順に移動し、編集可能にします。
	/// </summary>
	public class DataRecordIteratorCore : DataRecord, IIterator {

		/// <summary>
		/// The iterator starts at -1, before the first row.
		/// </summary>
		public DataRecordIteratorCore(DataTable table) : base(table, -1) { }

		public bool MovePrev () {
			// From 0 this moves to -1 and returns false. From -1, the position -2 also clamps to
			// -1.
			SetIndex (IDIndex-1);
			return IDIndex >= 0;
		}

		public void ResetLast () {
			SetIndex ( Table.RecordCount - 1 );
		}

		/// <summary>
		/// A value that is not a record is ignored. Only the first min(this.Dim, src.Dim) columns
		/// are copied.
		/// </summary>
		public void SetCurrent (object value) {
			
			var src = value as DataRecordCore;
			if (src == null)
				return;

			for (int i = 0, n = Math.Min (this.Dim, src.Dim); i < n; i++) {

				var item = src[i];
				var dest = GetItemCore (i);
				// When a direct set fails, the value is copied as text instead; a column without
				// an adapter is skipped.
				if (dest != null && dest.SetItemCore (item) == false)
					dest.ValueText = item.ValueText;
			}
		}

		/// <summary>
		/// Each read creates a new DataRecord at the current index.
		/// </summary>
		public object Current { get { return new DataRecord (Table, IDIndex); } }

		public bool MoveNext () {
			// On an empty table this gives -1 and false. From the last row it also falls to -1 and
			// returns false, and a further call starts again at row 0.
			SetIndex (IDIndex+1);
			return IDIndex >= 0;
		}

		public void Reset () {
			SetIndex (-1);
		}
	}
}
