/*
 * Three head collections share DataHeadSetCore and each supplies only ColumnCount and GetItem. The
 * generic DataHeadSet<T> copies its heads into a read-only array once, at construction.
 * DataHeadSet turns every IDataHead into a DataHead before handing it to that generic base.
 * DataColumnSet keeps no copy and reads its columns from a DataTableCore on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Runtime.Serialization;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Data
{
    /// <summary>
    /// DataHeadが格納するオブジェクトを示します。
    /// </summary>
    [Serializable]
    public class DataHeadSet<T> : DataHeadSetCore<T>
        where T : class, IDataHead
    {
        /// <summary>
        /// The source sequence is enumerated once, into an array, so later changes to that sequence
        /// never reach this set.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<T> _collection;

        /// <include file="Comments/EXTRACTED_COMMENT.xml" path='Ex1/*'/>
        public DataHeadSet(IEnumerable<T> labels)
        {
            Checker.ArgumentNotNull(labels);
            _collection = labels.Where().ToArray().ToReadOnlyCollection();
        }
        
        /// <summary>
        /// An index outside 0 to ColumnCount - 1 makes the read-only collection throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T this[Int32 columnIndex] { get { return GetItem(columnIndex); } }

        public sealed override Int32 ColumnCount { get { return _collection.Count; } }

        protected sealed override T GetItem(Int32 columnIndex)
        {
            return _collection[columnIndex];
        }
    }

    /// <summary>
    /// DataHeadが格納するオブジェクトを示します。
    /// </summary>
    [Serializable]
    public class DataHeadSet : DataHeadSet<DataHead>
    {
        /// <include file="Comments/EXTRACTED_COMMENT.xml" path='Ex1/*'/>
        public DataHeadSet(IEnumerable<IDataHead> labels)
            : base(labels.Where().Select(label => label.ToDataHead()))
        {
        }
    }

    /// <summary>
    /// データテーブル内の列に対するラベルのコレクションを格納します。
    /// </summary>
    [Serializable]
    public class DataColumnSet : DataHeadSetCore<DataColumnCore>
    {
        private readonly DataTableCore _table;
        
        /// <summary>
        /// 指定したデータセットから新しい<see cref="DataColumnSet"/>オブジェクトを初期化します。
        /// </summary>
        /// <param name="table">コレクションを構築するためのデータのストア。</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="table"/>がnull参照です。
        ///</exception>
        public DataColumnSet(DataTableCore table)
        {
            Checker.ArgumentNotNull(table);
            _table = table;
        }

        /// <summary>
        /// The label and typeof(T), the requested element type, are passed together to the base
        /// lookup, whose result is typed as DataColumn&lt;T&gt;.
        /// </summary>
        public DataColumn<T> GetColumn<T>(Object label)
        {
            return base.MatchOf<DataColumn<T>>(label, typeof(T));
        }

        public DataColumnCore this[Int32 columnIndex] { get { return GetItem(columnIndex); } }

        /// <summary>
        /// Both the count and the items come from the table on each access, so columns added to or
        /// removed from the table after construction show here.
        /// </summary>
        public sealed override Int32 ColumnCount { get { return _table.ColumnCount; } }

        protected sealed override DataColumnCore GetItem(Int32 columnIndex)
        {
            return _table.GetColumn(columnIndex);
        }
    }
}
