/*
 * Defines two kinds of table column. DataRelationIndexColumnCore holds integer row positions into
 * another table: it is labelled with that table's name and starts each value at -1. Its length
 * follows its own table's record count, and its fixed-size flag is read from and written to the
 * related table. DataColumn<T> keeps its values in a list that AddValue and RemoveValue keep in
 * step with the table's records, and it can be frozen once, which also fixes the table. Its nested
 * Scheme saves the converter only when it is a known serializable type and rebuilds the column
 * from the saved headers.
 */
namespace PelsaVan.Data {
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Reflection.Emit;
	using System.Runtime.Serialization;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using System.Xml.Serialization;
	using System.Collections;
	using PelsaVan;
	using PelsaVan.Numerics;
	using PelsaVan.Collections.Generic;

	/// <summary>
	/// 他の列を参考にした列のインデックス。
	/// </summary>
	public abstract class DataRelationIndexColumnCore : DataColumnCore<int> {
		
		/// <summary>
		/// The table whose rows this column's values point into; IsValid checks values against its
		/// RecordCount, and IsSizeFixed reads and writes its flag.
		/// </summary>
		private readonly DataTableCore _related_table;

		/// <summary>
		/// The base call uses the related table's name as the label and -1 as the initial value, so
		/// a new row starts out pointing at no row.
		/// </summary>
		protected DataRelationIndexColumnCore(DataTableCore relatedTable, DataTableCore table)
			: base(table, relatedTable.Name, -1) {
			_related_table = relatedTable;
		}

		/// <summary>
		/// この列が値の参照先としているテーブルを返します。
		/// </summary>
		public DataTableCore RelationTable { get { return _related_table; } }

		/// <summary>
		/// The length follows the record count of its own table.
		/// </summary>
		public sealed override int Dim { get { return Table.RecordCount; } }

		public sealed override bool IsSizeFixed { 

			get { return _related_table.IsSizeFixed; } 

			set {
				// XOR is true only when the requested value differs from the current one, so
				// setting the same value leaves the related table untouched.
				if (IsSizeFixed ^ value) {
					_related_table.IsSizeFixed = value;					
				}
			}
		}

		/// <summary>
		/// 参照先の範囲内の数値かどうか
		/// </summary>
		public sealed override bool IsValid(int item, int i) {
			// Accepts -1 (no row) through RecordCount - 1, so with 3 records the values -1 to 2 pass.
			var isvalid = -1 <= item && item < _related_table.RecordCount;
			return isvalid;
		}
	}

	/// <summary>
	/// 列に値を登録します。
	/// </summary>
	public class DataColumn<T> : DataColumnCore<T>, IIOVector<T> {
			
		/// <summary>
		/// Backing list for the column; its length is kept equal to Table.RecordCount by AddValue
		/// and RemoveValue.
		/// </summary>
		private IIOList<T> _values = Containers.IOList<T>();

		public DataColumn(DataTableCore table, string label, T initializeValue = default(T), IValueConverter<string, T> converter = null, params DataHeaderAdapterCore.SchemeCore[] otherHeaders) 
			: base (table, label, initializeValue, converter, otherHeaders) { }


		/// <summary>
		/// Runs after the table's record count has grown, for example from
		/// DataTableCore.AddAfterSetIndex. The loop fills every missing slot, so when three records
		/// were added at once, three values are appended; when the list is already long enough,
		/// nothing happens.
		/// </summary>
		protected internal sealed override void AddValue () {
			
			// Adding is rejected once the list has been frozen through IsSizeFixed.
			Checker.StateTrue ( !CollectionExtensions.IsFixedSize (_values.Type), 1, "size fixed" );

			while (_values.Dim < Table.RecordCount) {

				// Every new slot is filled with the value returned by GetSetter(), so rows added
				// together start with the same value.
				_values.Add ( GetSetter().Value );
			}
		}

		protected internal sealed override void RemoveValue (int index) {
			
			Checker.StateTrue ( !CollectionExtensions.IsFixedSize (_values.Type), 1, "size fixed" );
			
			// Removing by position keeps the remaining values lined up with the table's remaining
			// records.
			_values.GetBaseAsList ().RemoveAt (index);
		}

		/// <summary>
		/// This is the list length, which can fall behind RecordCount until AddValue catches up.
		/// </summary>
		public sealed override int Dim { get { return _values.Dim; } }

		/// <summary>
		/// 値の加除せず然るに値を直しうる場合true
		/// </summary>
		public sealed override bool IsSizeFixed { 

			get { return CollectionExtensions.IsFixedSize (_values.Type); } 

			set {
				// The switch is one way: a fixed column never becomes resizable again, and setting
				// false is ignored.
				if (IsSizeFixed == false) {
					if (value) {
						// The list is replaced by its fixed-size form, and the table is marked
						// fixed too, so the column and the table agree.
						_values = _values.CashAndFixSize ();
						Table.IsSizeFixed = true;
					}
				}
			}
		}

		protected sealed override T GetItemCore(int i) {
			return _values [i];
		}

		protected sealed override void SetItemCore(T item, int i) {
			// A value that IsValid rejects is dropped without notice, and the slot keeps its old
			// value.
			if ( IsValid (item, i) ) {
				_values [i] = item;
			}
		}

		/// <summary>
		/// 列挙は値の列挙と同一です。
		/// </summary>
		public sealed override IEnumerator<T> GetEnumerator() {
			return _values.GetEnumerator ();
		}

		/// <summary>
		/// 値が加除されうる場合nullを返します。
		/// </summary>
		public T[] Base { get { return IsSizeFixed ? _values.ToArrayCast () : null; } }

		public override DataColumnCore.SchemeCore GetScheme() {
			var scheme = new DataColumn<T>.Scheme (this);
			return scheme;
		}


		#region scheme
		/// <summary>
		/// 汎用データ列の記述子
		/// </summary>
		[Serializable]
		[KnownType("GetKnownTypes")]
		public class Scheme : DataColumnCore.SchemeCore {
			/// <summary>
			/// This is null whenever the column's converter type is not among GetKnownTypes, so
			/// MakeColumn falls back to default(T) and no converter.
			/// </summary>
			private readonly IValueConverter<string,T> Converter;

			/// <summary>
			/// The KnownType attribute names this method, so the data contract serializer asks it
			/// for the extra types it may meet: the string/T converter types plus the
			/// relation-column and header-adapter schemes for T.
			/// </summary>
			private static IEnumerable<Type> GetKnownTypes() {
				var texts = ValueConverters.SerializableTypes (typeof(string), typeof(T));

				texts = texts.ConcatItem (typeof(DataRelationColumn<T>.Scheme)).ConcatItem (typeof(DataHeaderAdapter<T>.Scheme));
				return texts;
			}

			public Scheme (DataColumn<T> column) : base(column) { 

				if (GetKnownTypes().Contains (column.Converter.GetType ())) {
					Converter = column.Converter;
				} else {
					Converter = null;
				}
			}

			public override DataColumnCore MakeColumn(DataTableCore table) {
				// The rebuilt column gets a null label and an initial value taken from
				// Converter.Null(), or default(T) when the converter was not saved.
				var column = new DataColumn<T> (table, null, Converter != null ? Converter.Null() : default(T), Converter, Headers);
				
				return column;
			}
		}
		#endregion
	}
}
