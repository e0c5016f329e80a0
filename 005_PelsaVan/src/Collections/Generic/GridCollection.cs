/*
 * Stores a two-dimensional grid as an ExpandingList of lines, each line itself an ExpandingList of
 * elements. _rows decides whether the outer lines are rows or columns, and every operation maps
 * (column, row) onto (outer, inner) from it. Missing lines come from MakeList and missing or null
 * elements from MakeValue. Inserting or removing along the inner dimension touches every line,
 * while along the outer dimension it touches one line. Row and column labels come from the lines'
 * IDataHead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// “表格型”集合的最通用实现。可编辑、稀疏性、矩阵型的“表格型”集合。
    /// <para>需注意的是，不同维度的键一定不会在枚举值中出现。</para>
    /// </summary>
    /// <typeparam name="T">矩阵系列之一（列/行）中元素的类型。</typeparam>
    public class GridCollection<T>
        : GridCollectionCore<T>
    {
        /// <summary>搁置。</summary>
        private readonly bool _rows;
        /// <summary>二维集合。</summary>
        private readonly ExpandingList<ExpandingList<T>> _grid;

        /// <summary>构造派生自<see cref="IDimension2{T}"/>的表格型数据结构。</summary>
        /// <param name="grid">被构内容𠹌。</param>
        /// <param name="rows">搁置。</param>
        /// <param name="expand">如为<c>true</c>则生成的对象可以自动扩展，反之则出现该问题时自动抛出异常。</param>
        public GridCollection(IEnumerable<IEnumerable<T>> grid, bool rows, bool expand)
        {
            Checker.ArgumentNotNull(grid, 1);
            this._rows = rows;
            // SizeFixed is added when expand is false, and the same mode is passed to each line
            // and to the outer list.
            var mode = Numerics.TensorTypes.Vector;
            if (!expand) mode |= Numerics.TensorTypes.SizeFixed;
            // Each source line is read into a list of its own once (an ExpandingList, such as a
            // table's column, is kept), so the counts hold every line and item from the start.
            this._grid = grid.Select(items => (items as ExpandingList<T> ?? (IList<T>)items.ToList()).ToExpandingList(this.MakeValue, mode)).ToList().ToExpandingList(i => this.MakeList(i), mode);
        }

        /// <summary>构造派生自<see cref="IDimension2{T}"/>的表格型数据结构。</summary>
        /// <param name="rows">搁置。</param>
        public GridCollection(bool rows = true)
            : this(Enumerable.Empty<IEnumerable<T>>(), rows, true) { }

        /// <summary>
        /// 派生类必须要描述出“集合内健/值是否全部有效”这个状态，即该属性。具体的，<br/>
        /// - 当集合为“空”的时候，该属性应该为0。<br/>
        /// - 当集合有键/值却不是“全部有效”的时候，该属性值介于0到<c>.Count</c>之间永远不外。<br/>
        /// - 当集合不为空却又“全部有效”的时候，该属性值等于<c>.Count</c>。<br/>
        /// 那么对于“表格型输出”最关键的一个属性，有且仅有“全部有效”的时候表格行列数值才有意义。
        /// </summary>
        /// <param name="ofColumn">想查询什么多少等于{列(数)/行(数)}。bool值。</param>
        /// <returns>派生类必须保证分别在这三种条件下分别返回:<br/>0或者真正的行（列）数，阴性值，正整数（from 0 to <c>.Count</c>）。</returns>
        public override sealed int ValidCount(bool ofColumn)
        {
            var result = 0;
            // When rows equals ofColumn, the query is for the inner dimension, whose count is the
            // shortest line, since only that many positions exist in every line. Example: row
            // lines of 3 and 5 items give 3 columns and 2 rows; an empty grid gives 0.
            if (!(this._rows ^ ofColumn))
            {
                if (_grid.ValidCount > 0)
                    result = _grid.Take(_grid.ValidCount).Select(line => line.ValidCount).Min();
            }
            else
                result = _grid.ValidCount;
            return result;
        }

        /// <summary>獲取指定位置的對象，或設定指定位置的對象的值。各派生類可自己實現實際效果。</summary>
        public override sealed T this[int columnIndex, int rowIndex]
        {
            get
            {
                T result;
                // With row lines, the row index picks the line and the column index the element;
                // otherwise the roles swap. Reading past an end goes through the ExpandingList
                // indexer, which may create missing lines and elements.
                if (this._rows)
                    result = this._grid[rowIndex][columnIndex];
                else
                    result = this._grid[columnIndex][rowIndex];
                // A null stored element is returned as MakeValue for its position within the line;
                // the stored value itself stays null.
                if (result == null) result = MakeValue(_rows ? columnIndex : rowIndex);
                return result;
            }
            set
            {
                // Null is stored as MakeValue for the inner index instead.
                if (value == null) value = MakeValue(_rows ? columnIndex : rowIndex);
                if (this._rows)
                    _grid[rowIndex][columnIndex] = value;
                else
                    _grid[columnIndex][rowIndex] = value;
            }
        }

        /// <summary>返回某位置上的值的访问类型。默认设置为非只读，设为越界(<see cref="AccessTypes.OutOfRange"/>或<see cref="AccessTypes.Empty"/>)或空值。</summary>
        /// <param name="rowIndex">横向序列索引从0开始。</param>
        /// <param name="columnIndex">纵向序列索引从0开始。</param>
        /// <returns>值的访问类型集。</returns>
        public override sealed AccessTypes Access(int columnIndex, int rowIndex)
        {
            AccessTypes result;
            if (this._rows)
            {
                result = this._grid.Access(rowIndex);
                // An outer line that can't be read yet is not made here, so probing leaves the
                // grid's size as it is; otherwise the outer and inner access flags are intersected.
                if ((result & AccessTypes.CanRead) == 0)
                    return result;
                return result & this._grid[rowIndex].Access(columnIndex);
            }
            else
            {
                // This mirrors the row case, with the column as the outer index.
                var step = this._grid.Access(columnIndex);
                if ((step & AccessTypes.CanRead) == 0)
                    return step;
                return step & this._grid[columnIndex].Access(rowIndex);
            }
        }

        /// <summary>抽象方法。派生类必须以某种途径“描述集合中（哪行/列）某序列的标头数据（属性）”，以获取一个供访问对象“适当异常”的东西。</summary>
        /// <param name="index">指定的行或者列的序号，具体的，<br/>派生类必须范围检查自我判断序列存在性，以便判断传入的参数是否存在。<br/>若存在则返回<see cref="IDataHead"/>对象，否则返回null。</param>
        /// <param name="ofColumn">确定（行/列）的bool值。为真则在参数“index”指定的列中返回<see cref="IDataHead"/>对象（哪行column序列?），否则返回row的。</param>
        /// <returns>参照本方法说明。</returns>
        protected virtual IDataHead Header(int index, bool ofColumn)
        {
            // For the inner dimension every line shares the same positions, so the first line
            // carrying a data head labels it, whatever the index. For the outer dimension, the
            // line at index supplies its own head, and past the end the result is null.
            if (!(this._rows ^ ofColumn))
                return _grid.Take(_grid.ValidCount).Select(row => row.Data)
                    .Where(head => head != null).FirstOrDefault();
            return index < _grid.ValidCount ? _grid[index].Data : null;
        }

        /// <summary>表格型数据结构以某种结构数据预分配自由延展而不“制造”空值的，对象返回的行列的总识别范围所需的值。</summary>
        /// <param name="index">对象返回的行列的总识别范围所需该值的索引，从0开始。</param>
        /// <returns>对象返回的行列的总识别范围所需的默认值。</returns>
        protected virtual T MakeValue(int index)
        {
            return default(T);
        }

        /// <summary>表格型数据结构以某种结构数据分配内部数据结构的补齐、扩充、插入等自由变更的预分配结构（扩大识别范围）中，将引请求生成新的数组。</summary>
        protected virtual ExpandingList<T> MakeList(int lineIndex, IEnumerable<T> items = null)
        {
            // Builds a line from a copy of items (or an empty one) with MakeValue as its default
            // factory.
            return ExpandingList<T>.Create(this.MakeValue, items?.ToList());
        }

        public override bool Addable(bool onColumn)
        {
            return true;
        }

        public override bool Insertable(bool onColumn)
        {
            return true;
        }

        public override void Insert(int index, IEnumerable<T> newLine, bool onColumn)
        {
            if (index < 0)
            {
                // A negative index appends. Along the inner dimension, ZipKey pairs each line
                // (Value) with one item (Key) from newLine, or with MakeValue(i) per line when
                // newLine is null, and the item is added to that line. Along the outer dimension,
                // MakeList builds one new line, which is added.
                if (!(this._rows ^ onColumn))
                    foreach (var item in this._grid.ZipKey(newLine == null ? Enumerable.Range(0, _grid.ValidCount).Select(i => MakeValue(i)) : newLine))
                        item.Value.Add(item.Key);
                else this._grid.Add(MakeList(_grid.ValidCount, newLine));
            }
            else
            {
                // A real index follows the same split: insert at that position in every line, or
                // insert one new line at that outer index.
                if (!(this._rows ^ onColumn))
                    foreach (var item in this._grid.ZipKey(newLine == null ? Enumerable.Range(0, _grid.ValidCount).Select(i => MakeValue(i)) : newLine))
                        item.Value.Insert(index, item.Key);
                else this._grid.Insert(index, MakeList(index, newLine));
            }
        }

        public override bool Removable(bool onColumn)
        {
            return true;
        }

        public override void Remove(int index, bool onColumn)
        {
            // Along the inner dimension the index is removed from every line; otherwise the whole
            // line at that index is removed.
            if (!(this._rows ^ onColumn))
            {
                foreach (var item in _grid)
                    item.RemoveAt(index);
            }
            else
                this._grid.RemoveAt(index);
        }
        /// <summary>对于表格型集合关键的列属性，该方法调用从派生类的可以视为<see cref="IDataHead"/>类型的属性获取标签而返回，若没有则从基类返回。</summary>
        /// <param name="columnIndex">“将调表头标签”的指定的列号。</param>
        /// <returns>对于表格型集合关键的列属性所指定的列的标签，若没有则返回空.</returns>
        public override sealed string LabelOfColumn(int columnIndex)
        {
            // The header's Name is used when Header finds one; otherwise the base label is
            // returned.
            var data = Header(columnIndex, true);
            if (data != null) return data.Name;
            return base.LabelOfColumn(columnIndex);
        }

        /// <summary>对于表格型集合关键的行属性，该方法调用从派生类的可以视为<see cref="IDataHead"/>类型的属性获取标签而返回，若没有则从基类返回。</summary>
        /// <param name="rowIndex">“将调表头标签”的指定的行号。</param>
        /// <returns>对于表格型集合关键的行属性所指定的行的标签，若没有则返回空.</returns>
        public override sealed string LabelOfRow(int rowIndex)
        {
            // Same lookup for rows: the row's header Name if present, else the base row label.
            var data = Header(rowIndex, false);
            if (data != null) return data.Name;
            return base.LabelOfRow(rowIndex);
        }
    }
}
