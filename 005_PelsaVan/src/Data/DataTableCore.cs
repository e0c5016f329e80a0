/*
 * Provides the base of every table. The base owns the table's name, its position in a DataSet, its
 * header records and its column set. The constructor registers the table with a DataSet and
 * creates a new DataSet when none is given. Columns join in two calls: AddBeforeSetIndex stores
 * the column, and AddAfterSetIndex registers the column's header values under its IDIndex and then
 * fills its values up to the record count. Static helpers build the header schemes that columns
 * are made with. The nested Scheme saves the table name and the column schemes, and it rebuilds
 * columns in two phases.
 */
namespace PelsaVan.Data {
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Reflection.Emit;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using System.Xml.Serialization;
	using System.Collections;
	using PelsaVan;
	using PelsaVan.IO;
	using PelsaVan.Numerics;
	using PelsaVan.Reflection;
	using PelsaVan.Runtime.Serialization;
	using PelsaVan.Collections.Generic;

	/// <summary>
	/// DataTableのコアです。<para/>
	/// 保存用の記述子(<see cref="DataTableCore.Scheme"/>)を作ります。
	/// </summary>
	public abstract class DataTableCore : DynamicCandicate<DataTableCore> {

		/// <summary>
		/// This is the position of the table in its DataSet. It is set once in the constructor and
		/// equals the number of tables registered before this one.
		/// </summary>
		private readonly int _index;
		private readonly string _name;
		private readonly DataSet _data_set;
		
		private readonly DataHeaderRecords _headers;
		private readonly DataColumnSet _columns_set;
		
		#region columns
		/// <summary>
		/// columnを一行追加します。
		/// </summary>
		protected abstract void AddColumnCore(DataColumnCore column);
		#endregion

		#region public-properties
		/// <summary>
		/// 列数です。
		/// </summary>
		public abstract int ColumnCount { get; }

		/// <summary>
		/// 行数です。
		/// </summary>
		public abstract int RecordCount { get; }
		#endregion
		
		/// <summary>
		/// インデックスから列を取得します。
		/// </summary>
		public abstract DataColumnCore GetColumn(int idIndex);
		
		/// <summary>
		/// 複合IDおよびオブジェクトの循環参照関係が外部から修正されない場合true
		/// </summary>
		public abstract bool IsSizeFixed { get; set;}

		/// <summary>
		/// 文字列の表形式コレクションに変換します。
		/// </summary>
		public abstract GridCollectionCore<string> ToGridCollection();

		/// <summary>
		/// 保存用の記述子を作ります。
		/// </summary>
		public abstract DataTableCore.Scheme GetScheme();

		/// <summary>
		/// Equals is sealed so that derived tables cannot change how tables compare. It only
		/// forwards to the base class and is hidden from the editor.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public sealed override bool Equals(object obj) { return base.Equals(obj); }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public sealed override int GetHashCode() { return base.GetHashCode(); }
		
		/// <summary>
		/// データ交換で使われうる型のリストを返します。<para/>
		/// string型, 使ったスキーマ型, 使った列クラスのジェネリック型引数が含まれます。
		/// </summary>
		/// <param name="baseTypes">列クラスのジェネリック型引数の候補</param>
		public static IEnumerable<Type> GetSerializingTypes(params Type[] baseTypes) {
			// A null array is rejected before ConcatItem touches it.
			Checker.ArgumentNotNull (baseTypes);

			// string is always added, and Distinct removes repeats. For example, {int, string}
			// stays {int, string}, so no type is turned into a scheme twice.
			baseTypes = baseTypes.ConcatItem (typeof(string)).Distinct ().ToArray ();
			// Each candidate type is passed with the DataColumn<object>.Scheme template to
			// ChangeGenerics. This gives one column-scheme type per candidate.
			var cols = baseTypes.Select (t => typeof(DataColumn<object>.Scheme).ChangeGenerics (t));

			var types = cols.ConcatItem (typeof(DataRelationIndexColumn.Scheme)).ConcatItem (typeof(DataTable.Scheme)).Where ().Distinct ();

			// Types that are not marked serializable are removed, so the result lists only types
			// the serializer can use.
			types = types.Where (t => t.IsSerializable);

			return types;
		}
		
		#region ITermGrouper
		protected override IEnumerable<KeyValuePair<string,Func<DataTableCore,object>>> GetValueGettersCore() {
			// Each getter is keyed by the column's name. It looks the column up by IDIndex on
			// whatever table it is handed, so the getter is not tied to this instance.
			var getters = Columns.Select ((col) => TypeInference.Cash<Func<DataTableCore,object>> (TypeInference<DataTableCore>.Func<object> (self => self.GetColumn (col.IDIndex))).WithKey(col.Name));
			
			return getters;
		}
		#endregion

		/// <summary>
		/// 初期化子
		/// </summary>
		/// <param name="dataSet">所属を指定する</param>
		public DataTableCore(string name, DataSet dataSet) {
			Checker.ArgumentNotNull (name);

			// The header and column sets are created before the table registers itself, so they
			// already exist when the DataSet receives the table.
			_headers = new DataHeaderRecords (this);
			_columns_set = new DataColumnSet (this);

			_data_set = dataSet ?? new DataSet ();

			_name = name;

			// The count is read before AddTable, so it equals the number of tables registered
			// earlier; the first table in a set gets 0.
			_index = _data_set.TableCount;

			_data_set.AddTable (this);
		}

		/// <summary>
		/// 外部から呼ばれてはならない。
		/// </summary>
		internal void AddBeforeSetIndex (DataColumnCore column) {

			// The first phase only hands the column to the derived class's storage.
			AddColumnCore (column);
		}

		/// <summary>
		/// 外部から呼ばれてはならない。
		/// </summary>
		internal void AddAfterSetIndex (DataColumnCore column) {

			// This runs after the column has its IDIndex, because each header is stored at that
			// index and the header records check it against ColumnCount.
			foreach (var h in column.HeaderValues) {

				_headers.AddHeaderItem (h, column.IDIndex);
			}
			// Values are filled last, so the column grows to the current record count only after
			// its headers are in place.
			column.AddValue ();
		}

		#region read-only-properties
		public int TableIndex { get { return _index; } }

		/// <summary>
		/// テーブル名
		/// </summary>
		public string Name { get { return _name; } }

		/// <summary>
		/// 親のデータセット
		/// </summary>
		public DataSet DataSet { get { return _data_set; } }
		

		public DataHeaderRecords Headers { get { return _headers; } }

		public DataColumnSet Columns { get { return _columns_set; } }
		#endregion

		#region static
		/// <summary>
		/// 要素型がTで、列として作るヘッダのスキーマです。
		/// </summary>
		public static DataHeaderAdapterCore.SchemeCore HeaderSchemeWithColumn<T>(string name, T value, bool editable, Expression<Func<T,T,T>> expression = null, Func<T,T,T> staticMethod = null, string code = null) {

			// When no expression, static method or code is given, a plain column-backed scheme is
			// returned. Otherwise a checked scheme wraps whichever of the three were supplied.
			if (expression == null && staticMethod == null && code == null) {

				return new DataHeaderAdapterWithColumn<T>.Scheme (name, value, editable);
			} else {
				var scheme = new DataHeaderAdapterChecked<T>.Scheme (name, value, editable, SerializableFunction.From (expression, staticMethod, code));
				return scheme;
			}
		}

		/// <summary>
		/// 要素型がTで、一行のみ読み書きできるヘッダのスキーマです。
		/// </summary>
		public static DataHeaderAdapterCore.SchemeCore HeaderScheme<T>(string name, T value, bool editable) {

			DataHeaderAdapterCore.SchemeCore scheme = new DataHeaderAdapter<T>.Scheme (name, value, editable);
			return scheme;
		}

		/// <summary>
		/// 値の変化に合わせて変化することが可能な数値を文字列に変換できる状態にあるものを対象にしたときエラーが起こったとき "例外" という旨のヘッダを表示します。
		/// <para>ドロップダウンリストにその旨の文字列が追加されてStringConverterを経由すると例外を投げます。</para>
		/// </summary>
		public static DataHeaderAdapterCore.SchemeCore ExceptionScheme<T>(T exceptionValue) {

			DataHeaderAdapterCore.SchemeCore scheme = new DataHeaderAdapterException<T>.Scheme (exceptionValue, true);
			return scheme;
		}

		/// <summary>
		/// 値の変化に合わせて変化することが可能な数値を文字列に変換できる状態にあるものを対象にしたときエラーが起こったとき おかしな数値を表示します。<para/>
		/// ドロップダウンリストにおかしな数値の文字列が追加されて選択し、StringConverterを経由してエラーになりうる状態のまま、値が整数のとき "NaN" の文字列になります。つまりおかしな数値を表示します。
		/// </summary>
		public static DataHeaderAdapterCore.SchemeCore ExceptionTextScheme<T>(string exceptionText) {

			DataHeaderAdapterCore.SchemeCore scheme = new DataHeaderAdapterExceptionText<T>.Scheme (exceptionText, true);
			return scheme;
		}

		/// <summary>
		/// 列全体書き換え機構スキーマ
		/// </summary>
		internal static DataHeaderAdapterCore.SchemeCore SetterScheme<T> (T initializeValue) {

			// The value-setter header is the column-backed, editable scheme under the ValueSetter
			// key, holding the value that new rows start with.
			var scheme = HeaderSchemeWithColumn (DataHead.Keys.ValueSetter, initializeValue, true);
			return scheme;
		}


		/// <summary>
		/// 文字列で値を持つスキーマです。
		/// </summary>
		internal static DataHeaderAdapterCore.SchemeCore LabelScheme(string label, int columnCount = 1) {

			// The second argument is "Data" plus the column count, for example "Data3" for 3. The
			// label header is created not editable.
			var scheme = HeaderScheme<string> (DataHead.Keys.Label, DataColumnCore.CheckLelngthValue (label, "Data" + columnCount), false);
			return scheme;
		}
		#endregion

		/// <summary>
		/// 保存データ(<see cref="DataTableCore"/>ではなく保存を意図してクラスとして抜き出したもの)
		/// </summary>
		[Serializable]
		public abstract class Scheme {

			private readonly string TableName;
			/// <summary>
			/// These column schemes are captured when the Scheme is created; columns added to the
			/// table later are not part of it.
			/// </summary>
			private readonly DataColumnCore.SchemeCore[] TableColumns;
			
			public abstract DataTable MakeTable(DataSet dataSet);

			protected string Name { get { return TableName; } }

			protected Scheme(DataTableCore table) {

				TableName = table.Name;
				TableColumns = table.Columns.Select ((cl) => cl.GetScheme ()).ToArray ();
			}

			public IEnumerable<DataColumnCore.SchemeCore> ColumnSchemes { get { return TableColumns; } }

			/// <summary>
			/// 列生成。分割生成できる。
			/// </summary>
			/// <param name="phase">0のとき<see cref="DataColumnCore.SchemeCore.SerializeTiming.Before"/>を先に生成、またの名をコンストラクタで作る。<para/>1のとき<see cref="DataColumnCore.SchemeCore.SerializeTiming.After"/>を後に生成。</param>
			public void MakeTable(DataTableCore table, int phase) {
				// The saved name must match the target table's name.
				Checker.ArgumentTrue (table.Name == TableName);

				// Only columns whose DelayedSeriarizing equals the phase are built. ToArray forces
				// the lazy Select, so MakeColumn actually runs, and the array itself is discarded.
				// The callers run phase 0 before phase 1.
				TableColumns.Where (cl => cl.DelayedSeriarizing == phase).Select (cl => cl.MakeColumn (table)).ToArray ();
			}
		}
	}
}
