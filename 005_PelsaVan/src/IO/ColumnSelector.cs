/*
 * Reads one column of a delimited text record by position and describes that column through a
 * header copied at construction. Subclasses convert between the column text and a typed value
 * through the abstract hooks. The name, value type and extra headers always come from the stored
 * header, never from the subclass. Select chains a derived column onto the owning RecordSelector
 * and reuses this column's conversion to feed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Data;
using PelsaVan.Reflection;

namespace PelsaVan.IO
{
    /// <summary>値のバインダーを備えた CSV フォーマットファイルのレコード読み込み支援クラス</summary>
    public abstract class ColumnSelector : DataHeadCore
    {
        private readonly int _index;
        private readonly DataHead _header ;
        private readonly RecordSelector _owner;
        //------------------------------
        internal abstract object ToValueBase( IEnumerable<string> record );
        internal abstract string FromValueBase( object value, IList<string> record );
        //------------------------------
        //[new]
        internal abstract string ExtractValuePlus( IEnumerable<string> record ) ;
        /// <summary>
        /// Index is kept as given, even when negative; a negative index marks the selector invalid
        /// and makes ExtractValue yield null. Header and owner must be non-null.
        /// </summary>
        internal ColumnSelector( int index, IDataHead header, RecordSelector owner)
        {
            Checker.ArgumentNotNull( header );
            Checker.ArgumentNotNull( owner ) ;
            //
            this._index = index;
            this._header = header.ToDataHead() ;
            this._owner = owner;
        }
        public int Index { get { return this._index; } }
        /// <summary>この型が有効であるか</summary>
        public bool IsValid { get { return this._index >= 0; } }
        public RecordSelector RecordSelector { get { return this._owner; } }
        /// <summary>
        /// Returns the text at Index, or null when Index is outside the record. Arrays and lists
        /// are indexed directly with a bounds check; any other sequence is walked by
        /// ElementAtOrDefault, which also gives null out of range. Example: Index 2 on {"a","b"}
        /// gives null, and on {"a","b","c"} gives "c".
        /// </summary>
        protected string ExtractValue( IEnumerable<string> record )
        {
            var arr = record as string[] ;
            if ( arr != null )
                return 0 <= this.Index && this.Index < arr.Length ? arr[this.Index] : null ;
            var list = record as IList<string> ;
            if ( list != null )
                return 0 <= this.Index && this.Index < list.Count ? list[this.Index] : null ;
            return record.ElementAtOrDefault( this.Index ) ;
        }
        //------------------------------
        //[DataHead methods]
        public sealed override string Name
        {
            get { return this._header.Name; }
        }
        public sealed override Type ValueType
        { get { return this._header.ValueType; } }
        public sealed override IEnumerable<KeyValuePair<string, string>> GetOtherHeaders()
        { return this._header.GetOtherHeaders(); }
        public sealed override string ToString()
        {
            // Joins the index, the type string and the name with single spaces.
            return this.Index + " " + this.ValueType.ToTypeString() + " " + this.Name ;
        }
        //------------------------------
        //[Select]
        public ColumnSelector<TResult> Select<TResult>
                (   Func<object, TResult> selector, IDataHead head = null, TResult @default = default(TResult), Func<TResult, IList<string>, string> setter = null )
        {
            Checker.ArgumentNotNull( selector );

            // When no head is given, one is built from the default value. The registered function
            // runs ToValueBase on the whole line and then the caller's selector, so the new column
            // reads from this column's converted value.
            var result =
                this.RecordSelector.AddSelector<TResult>(
                        head ?? this.ToDataValue(@default),
                        line => selector(this.ToValueBase( line )),
                        @default,
                        setter  );
            return result;
        }
    }
}
