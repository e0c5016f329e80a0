/*
 * Handles the header rows of a table. A DataHeaderRecord is one named header row; it stores
 * per-column adapters keyed by column index, and its index is the number of header rows that
 * existed when it was made. DataSetterRecord is the ValueSetter row, and its AddToTable asks the
 * table to add a record. DataHeaderRecords keeps the rows in insertion order and finds them by
 * name. GetHeader creates a missing row and appends it, which keeps each row's index equal to its
 * position. Adapters are routed to their row only after range, table and name checks.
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

	/// <summary>
	/// ヘッダの一行です。<para/>
	/// 列ごとのヘッダ要素を保持します。
	/// </summary>
	public class DataHeaderRecord : DataRecordCore {
		
		private readonly int _index;
		private readonly string _name;
		private readonly DataTableCore _table;

		/// <summary>
		/// The map is sparse: a column without this header simply has no entry.
		/// </summary>
		private readonly IDictionary<int,DataHeaderAdapterCore> _header_items = Containers.Dictionary<int, DataHeaderAdapterCore>(TensorTypes.Hash);

		internal DataHeaderRecord (string name, DataTableCore table) {
			Checker.ArgumentNotNull (name);
			Checker.ArgumentNotNull (table);

			// The index is the number of rows already in table.Headers. Because GetHeader appends
			// the record right after creating it, the index matches its position, for example 2
			// when two rows exist.
			this._index = table.Headers.Dim;
			this._name = name;
			this._table = table;
		}

		internal void AddHeaderItem (DataHeaderAdapterCore header, int i) {
			Checker.ArgumentNotNull (header);
			// The column index must lie within Dim, which is the table's current column count.
			Checker.ArgumentInnerRange (Dim, i);

			// An adapter can only go into the row that carries its own header name.
			Checker.ArgumentTrue (header.Name == Name);
			// The indexer overwrites any adapter already stored for the same column.
			_header_items [i] = header;
		}

		public string Name { get { return _name; } }

		public sealed override DataTableCore TableCore { get { return _table; } }

		protected sealed override DataValueAdapterCore GetItemCore(int i) {
			return _header_items.ElementAtOrDefault (i);
		}
		
		/// <summary>
		/// The width follows the table's column count, not the number of stored adapters.
		/// </summary>
		public sealed override int Dim { get { return _table.ColumnCount; } }

		public sealed override int IDIndex { get { return _index; } }

		public sealed override bool IsValid { get { return true; } }

		public override string ToString () {
			return "Record:" + Name;
		}
	}

	/// <summary>
	/// 値一式の設定に使います。
	/// </summary>
	public sealed class DataSetterRecord : DataHeaderRecord {

		private readonly DataTable _table;

		/// <summary>
		/// This row always uses the ValueSetter name, and it keeps the table as a DataTable so it
		/// can call AddRecordData.
		/// </summary>
		internal DataSetterRecord (DataTable table) : base(DataHead.Keys.ValueSetter, table) { this._table = table; }

		/// <summary>
		/// 設定内容で動作します
		/// </summary>
		public void AddToTable () {
			_table.AddRecordData ();
		}
	}

	/// <summary>
	/// ヘッダ全体を扱います
	/// </summary>
	public sealed class DataHeaderRecords : PelsaVanCore.NonElement, IVector<DataHeaderRecord> {
		
		private readonly IIOList<DataHeaderRecord> _header_items = Containers.IOList<DataHeaderRecord>();
		private readonly DataTableCore _table;

		internal DataHeaderRecords (DataTableCore table) {
			Checker.ArgumentNotNull(table);

			this._table = table;
		}

		internal void AddHeader (DataHeaderRecord headerRecord) {
			Checker.ArgumentNotNull(headerRecord);
			// A row must belong to this table, and its name must not already be present, so names
			// stay unique.
			Checker.ArgumentTrue (object.ReferenceEquals (headerRecord.TableCore, _table));
			Checker.ArgumentTrue (SearchHeader (headerRecord.Name) == null);
			_header_items.Add (headerRecord);
		}

		internal void AddHeaderItem (DataHeaderAdapterCore header, int i) {
			Checker.ArgumentNotNull (header);
			Checker.ArgumentInnerRange (_table.ColumnCount, i);

			// The row is found by the adapter's name. The adapter must belong to this table and
			// must already point at that same row.
			var headerRecord = SearchHeader (header.Name);
			Checker.ArgumentTrue (headerRecord != null);
			Checker.ArgumentTrue (object.ReferenceEquals (header.ColumnCore.Table, _table));
			Checker.ArgumentTrue (object.ReferenceEquals (header.Record, headerRecord));

			headerRecord.AddHeaderItem (header, i);
		}

		/// <summary>
		/// This is a linear scan in insertion order. It returns the first row with the name, or
		/// null when none matches.
		/// </summary>
		private DataHeaderRecord SearchHeader(string name) {
			Checker.ArgumentNotNull (name);

			for(int i = 0; i < _header_items.Dim; i++) {
				if ( _header_items[i].Name == name) return _header_items[i];
			}
			return null;
		}

		/// <summary>
		/// This is get-or-create: a known name returns its row, and an unknown name creates a row
		/// and appends it.
		/// </summary>
		public DataHeaderRecord GetHeader (string name) {

			var headerRecord = SearchHeader (name);
			if (headerRecord != null) return headerRecord;

			var newHeaderRecord = new DataHeaderRecord (name, _table);
			AddHeader (newHeaderRecord);
			return newHeaderRecord;
		}
		
		public int Dim { get { return _header_items.Dim; } }
		public TensorTypes Type { get { return TensorTypes.StructMutable; } }

		public DataHeaderRecord this[int index] { get { return _header_items[index]; } }

		public override string ToString () {
			return Dim + "Records";
		}

		IEnumerator<DataHeaderRecord> IEnumerable<DataHeaderRecord>.GetEnumerator() {
			var enumerator = _header_items.GetEnumerator ();
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return _header_items.GetEnumerator ();
		}

		IEnumerable<int> IKeyCollection<int>.Indexes { get { return this.IndexesCore (); } }
	}
}
