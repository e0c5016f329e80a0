/*
 * Extension methods that render containers as short strings, build and fill one- and
 * two-dimensional arrays, walk arrays of any rank as nested sequences, classify collections by
 * TensorTypes index and edit bits, and convert or wrap sequences into IIOList, dictionary,
 * expanding-list and read-only forms. The index-based fillers on IList and T[,] share one range
 * rule: a negative begin means 0, a negative count means the whole length, and the end is clamped
 * to the target's size. The conversions rely on chains of IComposite wrappers. GetBase and
 * GetBaseCore follow Base links down to the deepest layer that passes a test, and the conversions
 * reuse such a layer before they build a new Veiled wrapper. EditMode and IndexMode reduce a
 * collection or a TensorTypes value to the two masks declared at the top, and that result decides
 * which wrapper kind is built.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Numerics;
using PelsaVan.Text;
using PelsaVan;

namespace PelsaVan.Collections.Generic
{
    ///<summary>インターフェイスや追加する機能に対して拡張メソッドを定義しています。</summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Keeps only the index-structure bits of a TensorTypes value; IndexMode(TensorTypes)
        /// applies it, and GetBase compares types through it.
        /// </summary>
        const TensorTypes IndexModeMask = TensorTypes.SortedList | TensorTypes.Dictionary;
        /// <summary>
        /// Keeps only the editability bits; EditMode(TensorTypes) applies it, so the switches over
        /// edit modes below see at most these two flags.
        /// </summary>
        const TensorTypes EditModeMask  = TensorTypes.IsFixedSize | TensorTypes.IsReadOnly;



        #region Provide Method

        #region Object

        /// <summary>
        /// The static members of object are hidden behind forwarding versions marked
        /// EditorBrowsable Never, so they stay out of member lists for this extension class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
            { return object.Equals(objA, objB); }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
            { return object.ReferenceEquals(objA, objB); }

        #endregion


        #region Parts

        /// <summary>
        /// Gives a one-line summary rather than the full contents: the first element in brackets,
        /// plus the total Dim when there is more than one item. For example, Dim 3 with a first
        /// item of 7 gives "[7] + 3 Items".
        /// </summary>
        public static string ToOutString<T>(this IDimension<T> container)
        {
            if (container == null)
                { return "null"; }
            int Dim = container.Dim;
            string result = "";
            if (Dim > 0)
            {
                // A null head prints as "null", and a ToString that returns null prints as an
                // empty string, so the brackets always appear.
                T head = container.FirstOrDefault();
                result = '[' + (head == null ? "null" : head.ToString() ?? "") + ']';
                if (Dim > 1)
                    { result += " + " + Dim.ToString() + " Items"; }
            }
            else
                { result = "No Item"; }
            return result;
        }

        /// <summary>
        /// Prints the whole chain the node sits in, with this node's value in brackets. For a list
        /// of 1, 2, 3 and the middle node, the result is "1 [2] 3 &lt;&lt;&lt; List[3]". A detached
        /// node gets no List suffix.
        /// </summary>
        public static string ToOutString<T>(this LinkedListNode<T> node)
        {
            if (node == null)
                { return "null"; }
            // The builder comes from StaticStringBuilder.Take, and the final string is produced by
            // ReturnString, so each Take here is paired with that call.
            StringBuilder str = StaticStringBuilder.Take();
            str.Append(node.Value);
            str.Insert(0, '[');
            // Previous values are inserted at the front while walking backwards, which keeps them
            // in list order to the left of the bracket.
            for (LinkedListNode<T> prev = node.Previous; prev != null; prev = prev.Previous)
            {
                str.Insert(0, ' ');
                str.Insert(0, prev.Value);
            }
            str.Append(']');
            for (LinkedListNode<T> next = node.Next; next != null; next = next.Next)
            {
                str.Append(' ');
                str.Append(next.Value);
            }
            if (node.List != null)
            {
                str.Append(" <<< List[");
                str.Append(node.List.Count);
                str.Append(']');
            }
            return StaticStringBuilder.ReturnString(str);
        }

        #endregion


        #region Array

        /// <summary>
        /// Stores the same item in every slot, so for a reference type all slots share one
        /// instance. The length must be zero or more.
        /// </summary>
        public static T[] LengthArray<T>(this int length, T item)
        {
            Checker.ArgumentTrue(length >= 0);
            T[] result = new T[length];
            result.SetValues<T>(_ => item);
            return result;
        }

        /// <summary>
        /// Calls the getter once per slot, in index order, so each slot can receive a fresh value.
        /// </summary>
        public static T[] LengthArray<T>(this int length, Func<T> itemGetter)
        {
            Checker.ArgumentTrue(length >= 0);
            T[] result = new T[length];
            result.SetValues<T>(_ => itemGetter());
            return result;
        }

        /// <summary>
        /// The getter receives each slot's index. For length 3 and i =&gt; i * i, the result is [0,
        /// 1, 4].
        /// </summary>
        public static T[] LengthArray<T>(this int length, Func<int, T> itemGetter)
        {
            Checker.ArgumentTrue(length >= 0);
            var result = new T[length];
            result.SetValues(itemGetter);
            return result;
        }

        /// <summary>
        /// Writes itemGetter(i) for each i from begin up to the clamped end. For Count 5, begin 3
        /// and count 10, end is min(5, 13) = 5, so only indexes 3 and 4 are written. The list
        /// itself is not null-checked.
        /// </summary>
        public static void SetValues <T>(this IList<T> array, Func<int, T> itemGetter, int begin = -1, int count = -1)
        {
            Checker.ArgumentNotNull(itemGetter);
            if (count  < 0) { count = array.Count; }
            if (begin  < 0) { begin = 0;           }
            int end = Math.Min(array.Count, begin + count);
            for (int I = begin; I < end; I++)
                { array[I] = itemGetter(I); }
        }

        /// <summary>
        /// Copies items in order from begin until either the items or the clamped range run out.
        /// For begin 1, count 2 and items a, b, c, slots 1 and 2 get a and b.
        /// </summary>
        public static void SetValues<T>(this IList<T> array, IEnumerable<T> items, int begin = -1, int count = -1)
        {
            Checker.ArgumentNotNull(items);
            if (count  < 0) { count = array.Count; }
            if (begin  < 0) { begin = 0;           }
            int I = begin - 1;
            int end = Math.Min(array.Count, begin + count);
            // MoveNext runs before the range test, so one extra item is pulled when the range
            // fills first. The using block disposes the enumerator on every exit.
            using (var Enum = items.GetEnumerator())
            while (Enum.MoveNext() && ++I < end)
                { array[I] = Enum.Current; }
        }

        #endregion


        #region Matrix

        /// <summary>
        /// Builds a square length by length matrix with the same item in every cell.
        /// </summary>
        public static T[,] LengthArrayMatrix<T>(this int length, T item)
        {
            Checker.ArgumentTrue(length >= 0);
            var result = new T[length, length];
            result.SetValues((_, __) => item);
            return result;
        }

        /// <summary>
        /// Builds a square matrix, calling the getter once per cell in row-major order.
        /// </summary>
        public static T[,] LengthArrayMatrix<T>(this int length, Func<T> itemGetter)
        {
            Checker.ArgumentTrue(length >= 0);
            var result = new T[length, length];
            result.SetValues((_, __) => itemGetter());
            return result;
        }

        /// <summary>
        /// Builds a square matrix whose cells receive their own row and column indexes.
        /// </summary>
        public static T[,] LengthArrayMatrix<T>(this int length, Func<int, int, T> itemGetter)
        {
            Checker.ArgumentTrue(length >= 0);
            var result = new T[length, length];
            result.SetValues(itemGetter);
            return result;
        }

        /// <summary>
        /// Fills a rectangular block row by row with itemGetter(r, c).
        /// </summary>
        public static void SetValues <T>
            (this T[,] matrix, Func<int, int, T> itemGetter, int beginR = -1, int countR = -1, int beginC = -1, int countC = -1)
        {
            Checker.ArgumentNotNull(itemGetter);
            // A negative count falls back to matrix.Length, which is the total cell count and so
            // at least as large as either dimension. The GetLength clamps below trim it to the
            // real size.
            if (countR < 0) { countR = matrix.Length; }
            if (beginR < 0) { beginR = 0            ; }
            if (countC < 0) { countC = matrix.Length; }
            if (beginC < 0) { beginC = 0            ; }
            int endR = Math.Min(matrix.GetLength(0), beginR + countR);
            int endC = Math.Min(matrix.GetLength(1), beginC + countC);
            for (int r = beginR; r < endR; r++)
                for (int c = beginC; c < endC; c++)
                    { matrix[r, c] = itemGetter(r, c); }
        }

        /// <summary>
        /// Fills the block column by column: the row index advances first, and when it passes endR
        /// it wraps to beginR and the column advances. For a 2 by 2 matrix and items a, b, c, d,
        /// the cells [0,0], [1,0], [0,1] and [1,1] get them in that order, and any fifth item stops
        /// the loop.
        /// </summary>
        public static void SetValues<T>
            (this T[,] matrix, IEnumerable<T> items, int beginR = -1, int countR = -1, int beginC = -1, int countC = -1)
        {
            Checker.ArgumentNotNull(items);
            if (countR < 0) { countR = matrix.Length; }
            if (beginR < 0) { beginR = 0            ; }
            if (countC < 0) { countC = matrix.Length; }
            if (beginC < 0) { beginC = 0            ; }
            int endR = Math.Min(matrix.GetLength(0), beginR + countR);
            int endC = Math.Min(matrix.GetLength(1), beginC + countC);
            int r = beginR - 1;
            int c = beginC;
            foreach (var item in items)
            {
                if (++r >= endR)
                {
                    r = beginR;
                    if (++c >= endC)
                        { break; }
                }
                matrix[r, c] = item;
            }
        }

        /// <summary>
        /// Treats each inner sequence as one row, starting at beginR and beginC. Rows past endR and
        /// items past endC are dropped. A short row leaves the remaining cells of that row
        /// unchanged.
        /// </summary>
        public static void SetValues<T>
            (this T[,] matrix, IEnumerable<IEnumerable<T>> lines, int beginR = -1, int countR = -1, int beginC = -1, int countC = -1)
        {
            Checker.ArgumentNotNull(lines);
            if (countR < 0) { countR = matrix.Length; }
            if (beginR < 0) { beginR = 0            ; }
            if (countC < 0) { countC = matrix.Length; }
            if (beginC < 0) { beginC = 0            ; }
            int endR = Math.Min(matrix.GetLength(0), beginR + countR);
            int endC = Math.Min(matrix.GetLength(1), beginC + countC);
            int r = beginR - 1;
            foreach (var line in lines)
            {
                if (++r >= endR)
                    { break; }
                int c = beginC - 1;
                foreach (var item in line)
                {
                    if (++c >= endC)
                        { break; }
                    matrix[r, c] = item;
                }
            }
        }

        /// <summary>
        /// Yields one lazy row for each element of source1, pairing it with every element of
        /// source2. For [1, 2] and [10, 20] with addition, the rows are [11, 21] and [12, 22].
        /// </summary>
        public static IEnumerable<IEnumerable<TResult>> Select
        <TSource1, TSource2, TResult>
            (this IEnumerable<TSource1> source1, IEnumerable<TSource2> source2, Func<TSource1, TSource2, TResult> selector)
        {
            // This is an iterator, so these checks run only when enumeration starts. source2 is
            // enumerated again each time a row is enumerated.
            Checker.ArgumentNotNull(source2);
            Checker.ArgumentNotNull(selector);
            foreach (var _1 in source1)
                { yield return source2.Select(_2 => selector(_1, _2)); }
        }

        /// <summary>
        /// Unlike the lazy projections here, this one runs eagerly. It builds a new matrix of the
        /// same shape, so later changes to the source do not reach the result.
        /// </summary>
        public static TResult[,] Select<TSource, TResult>(this TSource[,] matrix, Func<TSource, TResult> selector)
        {
            Checker.NotNull(matrix);
            Checker.NotNull(selector);
            int dim0 = matrix.GetLength(0), dim1 = matrix.GetLength(1);
            TResult[,] result = new TResult[dim0, dim1];
            for (int i = 0; i < dim0; i++)
                for (int j = 0; j < dim1; j++)
                    { result[i, j] = selector(matrix[i, j]); }
            return result;
        }

        /// <summary>
        /// The source is enumerated twice: once here to count rows and measure the longest row, and
        /// again by SetValues. The width is that of the longest row, so a shorter row keeps default
        /// values at its end. For rows [1, 2] and [3], cell [1,1] stays 0.
        /// </summary>
        public static TSource[,] ToArrayMatrix<TSource>(this IEnumerable<IEnumerable<TSource>> source)
        {
            int loop_length = 0;
            int dim0 = 0;
            foreach (var row in source)
            {
                loop_length = Math.Max(loop_length, row.Count());
                dim0++;
            }
            var result = new TSource[dim0, loop_length];
            result.SetValues(source);
            return result;
        }

        /// <summary>
        /// The source is counted once and then enumerated again by the column-filling SetValues
        /// overload. The row count rounds up: 5 items with a width of 2 give 5 / 2 = 2, plus 1 for
        /// the remainder, which is 3 rows.
        /// </summary>
        public static TSource[,] ToArrayMatrix<TSource>(this IEnumerable<TSource> source, int loop_length)
        {
            // The width comes from TypeInference.LimitMin with 1 as its second argument, and it is
            // used both as the divisor and as the column count.
            int length = TypeInference.LimitMin(loop_length, 1);
            int Dim1 = source.Count();
            Dim1 = Dim1 / length + (Dim1 % length == 0 ? 0 : 1);
            var result = new TSource[Dim1, length];
            // This resolves to the IEnumerable<T> overload, which fills down columns first. With 5
            // items in a 3 by 2 matrix, items 0 to 2 go to column 0, items 3 and 4 go to column 1,
            // and [2,1] keeps its default.
            result.SetValues(source);
            return result;
        }

        /// <summary>
        /// Yields each row as its own lazy sequence. Both dimensions are read when enumeration
        /// starts.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetValues<T>(this T[,] array)
        {
            for (int line_dim = array.GetLength(0), columnDim = array.GetLength(1), i = 0; i < line_dim; i++)
                { yield return array.GetLineValuesEnum(i, columnDim); }
        }

        /// <summary>
        /// Like GetValues, but every cell passes through the selector. The selector is only checked
        /// once enumeration starts.
        /// </summary>
        public static IEnumerable<IEnumerable<TResult>> GetValues<TSource, TResult>(this TSource[,] array, Func<TSource, TResult> selector)
        {
            Checker.ArgumentNotNull(selector);
            for (int line_dim = array.GetLength(0), columnDim = array.GetLength(1), i = 0; i < line_dim; i++)
                { yield return array.GetLineValuesEnum(i, columnDim, selector); }
        }

        /// <summary>
        /// Walks the main diagonal up to the smaller dimension, so a 2 by 3 matrix yields [0,0] and
        /// [1,1].
        /// </summary>
        public static IEnumerable<T> GetDiagValues<T>(this T[,] array)
        {
            int dim = Math.Min(array.GetLength(0), array.GetLength(1));
            for (int i = 0; i < dim; i++)
                { yield return array[i, i]; }
        }

        /// <summary>
        /// A row index outside the matrix gives an empty sequence instead of an exception. The
        /// column count is read here, before any enumeration.
        /// </summary>
        public static IEnumerable<T> GetLineValues<T>(this T[,] array, int lineIndex)
        {
            int columnDim = array.GetLength(1);
            return (lineIndex < 0 || array.GetLength(0) <= lineIndex ?
                   Enumerable.Empty<T>() :
                   array.GetLineValuesEnum(lineIndex, columnDim));
        }

        /// <summary>
        /// Has no bounds check of its own; callers pass a row index and column count already
        /// checked against the matrix.
        /// </summary>
        private static IEnumerable<T> GetLineValuesEnum<T>(this T[,] array, int lineIndex, int columnDim)
        {
            for (int i = 0; i < columnDim; i++)
                { yield return array[lineIndex, i]; }
        }

        /// <summary>
        /// The projecting twin of the helper above, with the same precondition on the row index and
        /// column count.
        /// </summary>
        private static IEnumerable<TResult> GetLineValuesEnum<TSource, TResult>
            (this TSource[,] array, int lineIndex, int columnDim, Func<TSource, TResult> selector)
        {
            for (int i = 0; i < columnDim; i++)
                { yield return selector(array[lineIndex, i]); }
        }

        #endregion


        #region Multiple Rank Array

        /// <summary>
        /// Yields the length of each rank in order, such as 2 then 3 for an int[2,3].
        /// </summary>
        public static IEnumerable<int> GetDimensions(this Array array)
        {
            for (int i = 0; i < array.Rank; i++)
               { yield return array.GetLength(i); }
        }

        /// <summary>
        /// Returns nested sequences with one level per rank, all reading from a single shared
        /// enumerator of the array, which walks it in row-major order. Each inner sequence must
        /// therefore be enumerated fully and once, in order, before the next. Skipping or
        /// re-enumerating one shifts or repeats the elements the later ones see.
        /// </summary>
        public static IEnumerable GetValues(this Array array)
        {
            int[] dim = array.GetDimensions().ToArray();
            if (dim.Length == 0)
                { return Enumerable.Empty<object>(); }
            return GetValuesCheck(array.GetEnumerator(), dim, dim.Length - 1);
        }

        private static IEnumerable GetValuesCheck(IEnumerator enumor, int[] dim, int rank)
        {
            // A positive rank adds another nesting level. Rank 0 makes a leaf that reads as many
            // elements as the last dimension holds.
            return (rank > 0 ? GetValues(enumor, dim, rank) : GetValues(enumor, dim[dim.Length - 1]));
        }

        /// <summary>
        /// The item count at this level is the dimension rank steps from the end. For int[2,3], dim
        /// is [2,3] and rank starts at 1, so the outer level yields dim[0] = 2 leaves of dim[1] = 3
        /// elements each.
        /// </summary>
        private static IEnumerable GetValues(IEnumerator enumor, int[] dim, int rank)
        {
            for (int i = 0; i < dim[dim.Length - 1 - rank]; i++)
                { yield return GetValuesCheck(enumor, dim, rank - 1); }
        }

        /// <summary>
        /// Reads up to length elements from the shared enumerator and stops early if it runs out.
        /// </summary>
        private static IEnumerable GetValues(IEnumerator enumor, int length)
        {
            for (int i = 0; i < length && enumor.MoveNext(); i++)
                { yield return enumor.Current; }
        }

        #endregion


        /// <summary>
        /// Maps the list's runtime type to index bits. An IIOList reports its own Type reduced to
        /// those bits, the three keyed BCL collections report their named flags, and
        /// TensorTypes.None is passed as the fallback value.
        /// </summary>
        public static TensorTypes IndexMode<T>(this IList<T> list)
        {
            return TypeInference.TypeSwitch(TypeInference.Cash(list), TensorTypes.None)
               .Case<IIOList<T>>(cash => cash.Type.IndexMode())
               .Case<SortedDictionary<int, T>>(_ => TensorTypes.SortedDictionary)
               .Case<Dictionary<int, T>>(_ => TensorTypes.Dictionary)
               .Case<SortedList<int, T>>(_ => TensorTypes.SortedList)
               .Result;
        }

        /// <summary>
        /// Does the same mapping as the list overload for any key type, with IIOKeyValueCollection
        /// reporting its own Type.
        /// </summary>
        public static TensorTypes IndexMode<TKey, TValue>(this IDictionary<TKey, TValue> dict)
        {
            return TypeInference.TypeSwitch(TypeInference.Cash(dict), TensorTypes.None)
               .Case<IIOKeyValueCollection<TKey, TValue>>(cash => cash.Type.IndexMode())
               .Case<SortedDictionary<TKey, TValue>>(_ => TensorTypes.SortedDictionary)
               .Case<Dictionary<TKey, TValue>>(_ => TensorTypes.Dictionary)
               .Case<SortedList<TKey, TValue>>(_ => TensorTypes.SortedList)
               .Result;
        }

        public static TensorTypes IndexMode(this TensorTypes type) { return type & IndexModeMask; }

        /// <summary>
        /// Derives edit bits from what the object reports. IDimension uses its Type, an Array is
        /// fixed size only, a non-generic IList contributes each flag it reports, a read-only
        /// ICollection counts as both flags, ISyncCollection is fixed size, and any other type is
        /// treated as both fixed size and read-only.
        /// </summary>
        public static TensorTypes EditMode<T>(this IEnumerable<T> items)
        {
            return TypeInference.TypeSwitch(TypeInference.Cash(items))
               .Case<IDimension, TensorTypes>(cash => cash.Type.EditMode())
               .Case<Array>(_ => TensorTypes.IsFixedSize)
               .Case<IList>(list => (list.IsFixedSize ? TensorTypes.IsFixedSize : 0) | (list.IsReadOnly ? TensorTypes.IsReadOnly : 0))
               .Case<ICollection<T>>(collection => (collection.IsReadOnly ? TensorTypes.IsFixedSize | TensorTypes.IsReadOnly : 0))
               .Case<ICollection<KeyValuePair<int, T>>>(dict => (dict.IsReadOnly ? TensorTypes.IsFixedSize | TensorTypes.IsReadOnly : 0))
               .Case<ISyncCollection>(_ => TensorTypes.IsFixedSize)
               .Default(() => TensorTypes.IsFixedSize | TensorTypes.IsReadOnly);
        }

        public static TensorTypes EditMode(this TensorTypes type) { return type & EditModeMask; }

        /// <summary>
        /// Read-only implies fixed size here, so a value with only IsReadOnly set still answers
        /// true.
        /// </summary>
        public static bool IsFixedSize(this TensorTypes type)
        {
            return IsReadOnlyValue(type) || (type & TensorTypes.IsFixedSize) != 0;
        }

        public static bool IsReadOnlyValue(this TensorTypes type) { return (type & TensorTypes.IsReadOnly) != 0; }

        #endregion


        #region IList

        /// <summary>
        /// Only ISyncCollection and the non-generic IList can report synchronization; any other
        /// collection answers false.
        /// </summary>
        public static bool IsSynchronized(this IEnumerable list)
        {
            return TypeInference.TypeSwitch(TypeInference.Cash(list), false)
               .Case<ISyncCollection>(cast => cast.IsSynchronized)
              .Case<IList>(cast => cast.IsSynchronized)
              .Result;
        }

        /// <summary>
        /// Falls back to the collection object itself as the lock root when neither interface
        /// supplies one.
        /// </summary>
        public static object SyncRoot(this IEnumerable list)
        {
            return TypeInference.TypeSwitch(TypeInference.Cash(list), TypeInference.ReturnAs((object)list))
               .Case<ISyncCollection>(cast => cast.SyncRoot)
               .Case<IList>(cast => cast.SyncRoot)
               .Result;
        }

        /// <summary>
        /// Copies items into the target starting at arrayIndex and silently drops whatever does not
        /// fit. For arrayIndex 2, Count 4 and items a, b, c, slots 2 and 3 get a and b. The target
        /// must not report IsReadOnly through EditMode.
        /// </summary>
        public static void CopyTo<T>(this IEnumerable<T> items, IList<T> array, int arrayIndex)
        {
            Checker.ArgumentNotNull(array);
            Checker.ArgumentInnerRange(array, arrayIndex, 1);
            Checker.ArgumentTrue(!array.EditMode().IsReadOnlyValue());
            Checker.NotNull(items);
            // The index starts one below arrayIndex and is pre-incremented. The >= 0 test skips
            // leading items while the running index is still negative.
            arrayIndex--;
            foreach (T item in items)
            {
                if (++arrayIndex >= 0)
                {
                    if (arrayIndex >= array.Count)
                        { break; }
                    array[arrayIndex] = item;
                }
            }
        }
        /// <summary>
        /// Compares with object.Equals, so a null item matches a null element. The position is
        /// counted in enumeration order.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            Checker.NotNull(items);
            int index = 0;
            foreach (T Item in items)
            {
                if (object.Equals(Item, item))
                    { return index; }
                index++;
            }
            return -1;
        }

        #endregion


        #region KeyCollection

        /// <summary>
        /// Valid integer keys are exactly 0 through Dim - 1, so a negative key or a key equal to
        /// Dim gives false.
        /// </summary>
        public static bool ContainsKeyCore(this IKeyCollection<int> collection, int key)
        {
            Checker.NotNull(collection);
            return 0 <= key && key < collection.Dim;
        }

        /// <summary>
        /// Lists the same dense key range that ContainsKeyCore accepts.
        /// </summary>
        public static IEnumerable<int> IndexesCore(this IKeyCollection<int> collection)
        {
            Checker.NotNull(collection);
            return Enumerable.Range(0, collection.Dim);
        }

        #endregion


        #region KeyValueGetter

        /// <summary>
        /// Lazily projects the collection's Indexes through its indexer, so values come out in
        /// Indexes order and reflect the collection's state at enumeration time.
        /// </summary>
        public static IEnumerable<T> ValuesCore<TKey, T>(this IKeyValueCollection<TKey, T> collection)
        {
            Checker.NotNull(collection);
            return collection.Indexes.Select(index => collection[index]);
        }

        /// <summary>
        /// The null check comes from ValuesCore, which this calls.
        /// </summary>
        public static IEnumerator<T> GetEnumeratorCore<TKey, T>(this IKeyValueCollection<TKey, T> collection)
            { return collection.ValuesCore().GetEnumerator(); }

        #endregion


        #region KeyValueSetter

        /// <summary>
        /// Removes and returns the value at the first key in Indexes. An empty collection fails the
        /// state check with the message "Count 0 List". The value is read before removeAt runs,
        /// because afterwards the key may no longer resolve.
        /// </summary>
        public static T GetRemovedCore<TKey, T>(this IKeyValueCollection<TKey, T> collection, Action<TKey> removeAt)
      {
            Checker.NotNull(collection);
            Checker.StateTrue(collection.Dim > 0, 1, "Count 0 List");
            TKey index = collection.Indexes.First();
            T result = collection[index];
            removeAt(index);
            return result;
        }

        #endregion


        #region DictionaryGetter

        /// <summary>
        /// Pairs each key from Indexes with its current value through ZipValue.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> GetPairs<TKey, TValue>(this IKeyValueCollection<TKey, TValue> collection)
        {
            Checker.NotNull(collection);
            return collection.Indexes.ZipValue(index => collection[index]);
        }

        /// <summary>
        /// Hands out the pair sequence's enumerator, so each pair's value is read through the
        /// indexer.
        /// </summary>
        public static IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorPairCore<TKey, TValue>(this IKeyValueCollection<TKey, TValue> collection)
        {
            Checker.NotNull(collection);
            var result = collection.GetPairs().GetEnumerator();
            return result;
        }

        /// <summary>
        /// The key must appear in Indexes, which is searched linearly, and the stored value must
        /// match by object.Equals. Because of the short-circuit, the indexer is never called for an
        /// absent key.
        /// </summary>
        public static bool ContainsCore<TKey, TValue>(this IKeyValueCollection<TKey, TValue> collection, KeyValuePair<TKey, TValue> item)
        {
            Checker.NotNull(collection);
            bool result = collection.Indexes.Contains(item.Key) && object.Equals(collection[item.Key], item.Value);
            return result;
        }

        /// <summary>
        /// Looks the key up twice, once with ContainsKey and once with the indexer. On a miss the
        /// out value is default(T).
        /// </summary>
        public static bool TryGetValueCore<TKey, T>(this IDictionary<TKey, T> collection, TKey key, out T value)
        {
            Checker.NotNull(collection);
            if (collection.ContainsKey(key))
            {
                value = collection[key];
                return true;
            }
            value = default(T);
            return false;
        }

        #endregion


        #region IList<T>

        /// <summary>
        /// Calls the two-argument predicate with the searched item first and the list element
        /// second, returning the first index where it holds, or -1.
        /// </summary>
        public static int IndexOf <T>(this IList<T> list, T item, Predicate<T, T> equals)
        {
            Checker.ArgumentNotNull(equals);
            for (int i = 0; i < list.Count; i++)
                { if (equals(item, list[i])) return i; }
            return -1;
        }

        /// <summary>
        /// Writes items only to keys from Indexes that lie within begin and end inclusive, in
        /// Indexes order, and stops when either side runs out. For keys 0 to 5, begin 2, end 4 and
        /// items x, y, keys 2 and 3 are set.
        /// </summary>
        public static void SetValues<T>(this IKeyValueSetter<int, T> collection, IEnumerable<T> items, int begin = int.MinValue, int end = int.MaxValue)
        {
            Checker.ArgumentNotNull(items);
            var indexes = collection.Indexes.Where(i => begin <= i && i <= end);
            var pair    = items.Zip(indexes, (Item, Index) => new { Item, Index, });
            foreach (var item in pair)
                { collection[item.Index] = item.Item; }
        }

        #endregion


        #region ISequenceSetter<T>

        /// <summary>
        /// Hands container.Add to Eval over the items.
        /// </summary>
        public static void AddRange<T>(this ISequenceSetter<T> container, IEnumerable<T> items)
        {
            Checker.ArgumentNotNull(items);
            items.Eval(container.Add);
        }

        #endregion


        #region IEnumerable<KeyValuePair<TK, TV>>

        /// <summary>
        /// Sorted BCL dictionaries already hold their values in key order, so their Values are
        /// returned directly. Anything else, including a null result from the switch, is ordered by
        /// key with OrderBy and then projected to its values.
        /// </summary>
        public static IEnumerable<TValue> GetSortedValues<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> collection)
        {
            Checker.NotNull(collection);
            return TypeInference.TypeSwitch(TypeInference.Cash(collection), (IEnumerable<TValue>)null)
               .Case<SortedDictionary<TKey, TValue>>(d => d.Values)
               .Case<SortedList<TKey, TValue>>(d => d.Values)
               .Result
                       ?? collection.OrderBy(pair => pair.Key).SelectValue();
        }

        #endregion


        #region IIOList<T>

        /// <summary>
        /// The explicit cast throws InvalidCastException when the list does not also implement
        /// IComposite&lt;IList&lt;T&gt;&gt;.
        /// </summary>
        public static IList<T> GetBaseAsList<T>(this IIOList<T> items)
        {
            return TypeInference.ReturnAs<IComposite<IList<T>>>((IComposite<IList<T>>)items).Base;
        }

        /// <summary>
        /// As with GetBaseAsList, the explicit cast throws when the list is not an IComposite over
        /// an integer-keyed dictionary.
        /// </summary>
        public static IDictionary<int, T> GetBaseAsDictionary<T>(this IIOList<T> items)
        {
            return TypeInference.ReturnAs<IComposite<IDictionary<int, T>>>((IComposite<IDictionary<int, T>>)items).Base;
        }

        /// <summary>
        /// Follows Base links down the composite chain and returns the innermost enumerable,
        /// stopping at a layer that is not composite or whose Base is null.
        /// </summary>
        internal static IEnumerable<T> GetBase<T>(this IEnumerable<T> items)
        {
            var cast = items as IComposite<IEnumerable<T>>;
            if (cast != null && cast.Base != null)
                { return cast.Base.GetBase(); }
            return items;
        }

        /// <summary>
        /// Accepts a layer only when both its index bits and its edit bits equal those requested.
        /// </summary>
        private static TList GetBase<T, TList>(this IEnumerable<T> items, TensorTypes editIndexMode) where TList : class, IList<T>
        {
            return items.GetBase<T, TList>(lst => lst.IndexMode() == editIndexMode.IndexMode() && lst.EditMode() == editIndexMode.EditMode());
        }

        /// <summary>
        /// Returns the deepest layer that is a TList and passes checkBase, or null when none does.
        /// A match at this layer yields only when nothing deeper matches. For example, with wrapper
        /// A and wrapper B both matching over C, B is returned.
        /// </summary>
        private static TList GetBase<T, TList>(this IEnumerable<T> items, Predicate<TList> checkBase) where TList : class, IEnumerable
        {
            var castItem = items as TList;
            if (castItem != null && checkBase(castItem))
            {
                return items.GetBaseCore<T, TList>(checkBase) ?? castItem;
            }
            else
            {
                return items.GetBaseCore<T, TList>(checkBase);
            }
        }

        /// <summary>
        /// Stops at a layer that is not composite, or at one whose Base is itself, so a
        /// self-wrapping layer ends the walk instead of recursing forever.
        /// </summary>
        private static TList GetBaseCore<T, TList>(this IEnumerable items, Predicate<TList> checkBase) where TList : class, IEnumerable
        {
            var composite = items as IComposite<IEnumerable<T>>;
            if (composite == null || object.ReferenceEquals(items, composite.Base))
                { return null; }
            else
                { return composite.Base.GetBase<T, TList>(checkBase); }
        }

        #endregion


        #region IIOList<T>, IIOKeyValueCollection<int, T>

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static IIOList<T> ToIOList<T>(this IEnumerable<T> items, TensorTypes editModeMask = TensorTypes.None)
        {
            Checker.NotNull(items);
            // Prefers a list: either the items themselves, or the base list of the deepest IIOList
            // found in the composite chain.
            var list = items as IList<T> ?? TypeInference.Cash(items.GetBase<T, IIOList<T>>(io_list => true)).IfNotNull(cash => cash.GetBaseAsList(), null);
            if (list != null) { return list.ToIOList(editModeMask); }

            // Next tries a dictionary keyed by int. Its values are taken in key order, so keys and
            // gaps are lost: {5: a, 2: b} becomes [b, a].
            var dict = items as IDictionary<int, T> ?? TypeInference.Cash(items.GetBase<T, IIOKeyValueCollection<int, T>>(io_list => true)).IfNotNull(cash => ((IComposite<IDictionary<int, T>>)cash).Base, null);
            if (dict != null) { return dict.GetSortedValues().ToIOList(editModeMask); }

            // Only the edit bits of the mask count. Both fixed-size branches copy the items into a
            // new array, so later changes to the source do not show.
            switch (editModeMask.EditMode())
            {
            case TensorTypes.None:
                return Containers.IOList(items);
            case TensorTypes.IsFixedSize:
                return new VeiledListArray<T>(items.ToArray());
            default:
                return new VeiledListArrayOut<T>(items.ToArray());
            }
        }

        /// <summary>
        /// For each edit mode, reuses the deepest IIOList layer that already satisfies it, and
        /// otherwise wraps the deepest plain IList layer. That layer is at least the list itself,
        /// because the list passes the always-true check.
        /// </summary>
        private static IIOList<T> ToIOList<T>(this IList<T> list, TensorTypes editModeMask = TensorTypes.None)
        {
            switch (editModeMask.EditMode())
            {
            case TensorTypes.None:
                return list.GetBase<T, IIOList<T>>(check => true)
                      ?? new VeiledList<T>(list.GetBase<T, IList<T>>(check => true));
            case TensorTypes.IsFixedSize:
                return list.GetBase<T, IIOList<T>>(check => check.Type.IsFixedSize())
                      ?? new VeiledListArray<T>(list.GetBase<T, IList<T>>(check => true));
            default:
                return list.GetBase<T, IIOList<T>>(check => check.Type.IsReadOnlyValue())
                      ?? new VeiledListArrayOut<T>(list.GetBase<T, IList<T>>(check => true));
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static IIOKeyValueCollection<TKey, TValue> ToIOCollection<TKey, TValue>
            (this IEnumerable<KeyValuePair<TKey, TValue>> items, TensorTypes indexMode = TensorTypes.None)
        {
            // Copies the pairs into a new dictionary built by Containers for the given index mode,
            // then wraps that copy, so the result does not track the source.
            var dict = Containers.Dictionary<TKey, TValue>(indexMode);
            foreach (var item in items)
                { dict.Add(item); }
            return new VeiledDictionary<TKey, TValue>(dict);
        }

        /// <summary>
        /// Builds an array as long as the largest key plus one, and fills slots with no pair with
        /// insortValues.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<KeyValuePair<int, T>> collection, T insortValues)
        {
            var dict = collection as IDictionary<int, T>;
            if(dict != null)
            {
                // For a dictionary, Keys.Max throws on an empty key set. Each slot from 0 to the
                // maximum is taken from ElementAtOrDefault with insortValues as the fallback.
                var result2 = new T[dict.Keys.Max() + 1];
                for (int i = 0; i < result2.Length; i++)
                    { result2[i] = dict.ElementAtOrDefault(i, insortValues); }
                return result2;
            }

            // This path enumerates the collection twice and expects keys in ascending order. A key
            // that arrives out of order is still written to its slot but fills no gap.
            var  result  = new T[collection.SelectKey().Max()   + 1];
            var  current = TypeInference.Cash(insortValues).WithKey(-1);
            using (var Enum = collection.GetEnumerator())
            {
                // The starting pair carries key -1, so this loop skips pairs with negative keys.
                // If the collection ends while skipping, the array is returned as it stands.
                while(current.Key < 0)
                {
                    if (!Enum.MoveNext())
                        { return result; }
                    current = Enum.Current;
                }
                for (int L = 0; L < current.Key; L++)
                    { result[L] = insortValues; }
                result[current.Key] = current.Value;
                while (Enum.MoveNext())
                {
                    // Fills the gap between the previous key and the current one. For pairs (1, a)
                    // and (3, b) with fill x, the result is [x, a, x, b].
                    for (int I = current.Key + 1, L = Enum.Current.Key; I < L; I++)
                        { result[I] = insortValues; }
                    result[Enum.Current.Key] = Enum.Current.Value;
                    current = Enum.Current;
                }
            }
            return result;
        }

        public static ExpandingList<T> ToExpandingList<T>
            (this IEnumerable<T> items,
             Func<int, T> @default = null,
             TensorTypes editMode = TensorTypes.GrowUp,
             IDataHead head = null)
        {
            // An ExpandingList is returned as is, so the default getter, edit mode and head
            // arguments are ignored in that case.
            var castItems = items as ExpandingList<T>;
            if (castItems != null)
                { return castItems; }
            // With no default getter supplied, missing elements come from default(T).
            return ExpandingList<T>.Create(@default ?? (_ => default(T)), items, head, editMode);
        }

        #endregion


        #region Wrap

        /// <summary>
        /// Reuses the deepest IIOList layer that is already read-only. Otherwise it wraps the
        /// deepest plain IList layer, or failing that the composite base list, in a
        /// VeiledListArrayOut.
        /// </summary>
        public static IIOList<T> ToReadOnly<T>(this IIOList<T> items)
        {
            Checker.NotNull(items);
            return items.GetBase<T, IIOList<T>>(list => list.Type.IsReadOnlyValue())
                    ?? TypeInference.ReturnAs<IIOList<T>>(
                       new VeiledListArrayOut<T>(items.GetBase<T, IList<T>>(list => true) ?? items.GetBaseAsList()));
        }

        /// <summary>
        /// Reuses the deepest dictionary layer reporting IsReadOnly. Otherwise it wraps the
        /// dictionary in a BCL ReadOnlyDictionary, which is a view, so changes to the source still
        /// show through it.
        /// </summary>
        public static IDictionary<TKey, TValue> ToReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            Checker.NotNull(dictionary);
            return dictionary.GetBase<KeyValuePair<TKey, TValue>, IDictionary<TKey, TValue>>(check => check.IsReadOnly)
                    ?? new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }

        #endregion


        #region IList<T> -> Special

        /// <summary>
        /// Returns seven views of one list. Each slot holds the list itself when it already has
        /// that type, and otherwise a wrapper where one is built; the observable slots stay null
        /// for a list that is not an ObservableCollection.
        /// </summary>
        public static Tuple
           <IIOList    <T>,
            IVector    <T>,
            ReadOnlyCollection<T>,
            ReadOnlyObservableCollection<T>,
            ObservableCollection<T>,
            VectorAssignable<T>,
            Vector<T>> CastOrWrap<T>(this IList<T> list)
        {
            Checker.ArgumentNotNull(list);
            var io_list   = list as IIOList    <T>;
            var vector    = list as IVector    <T>;
            var read_only = list as ReadOnlyCollection<T>;
            var r_o_obse  = list as ReadOnlyObservableCollection<T>;
            var obse_colz = list as ObservableCollection<T>;
            var into_ref  = list as Vector<T>;
            var assignble = list as VectorAssignable<T>;
            
            // The edit mode picks the IIOList wrapper kind in the same way as ToIOList, but here
            // the list is wrapped directly without searching its composite chain.
            var editMode = list.EditMode();
            if (io_list == null)
            {
                switch (editMode)
                {
                case TensorTypes.None        : io_list = new VeiledList     <T>(list); break;
                case TensorTypes.IsFixedSize : io_list = new VeiledListArray<T>(list); break;
                default                      : io_list = new VeiledListArrayOut<T>(list); break;
                }
            }
            // A writable ObservableCollection gets a read-only observable view, which then also
            // serves as the read-only collection and, if it implements IVector, as the vector.
            if (r_o_obse == null && obse_colz != null)
            {
                r_o_obse = obse_colz.ToReadOnlyObservable();
                read_only = read_only ?? r_o_obse;
                vector = vector ?? r_o_obse as IVector<T>;
            }
            if (read_only == null)
            {
                read_only = list.ToReadOnlyCollection();
                vector = vector ?? read_only as IVector<T>;
            }
            // With no existing Vector, one comes from ToVectorRefered and also fills the
            // assignable slot if it is one. When the list is already a Vector, a separate
            // ToVectorRefered result is used only for the assignable slot.
            if (into_ref == null)
            {
                into_ref = list.ToVectorRefered();
                assignble = assignble ?? into_ref as VectorAssignable<T>;
            }
            else
            {
                assignble = assignble ?? list.ToVectorRefered() as VectorAssignable<T>;
            }
            // The vector slot falls back to the Vector view last, after the read-only views have
            // had their chance.
            vector = vector ?? into_ref;

            // The tuple lists the assignable view before the plain Vector, matching the order of
            // the declared type arguments rather than the order they were built here.
            var result = Tuple.Create
                (io_list, vector, read_only, r_o_obse, obse_colz, assignble, into_ref);
            return result;
        }

        /// <summary>
        /// Takes a snapshot of the list's current contents into a new array and wraps it as fixed
        /// size, so later changes to the source are not reflected.
        /// </summary>
        public static IIOList<T> CashAndFixSize<T>(this IIOList<T> list)
        {
            Checker.NotNull(list);
            return new VeiledListArray<T>(list.ToArray());
        }

        /// <summary>
        /// Wraps the original list together with the converter rather than copying it, and neither
        /// argument is checked here.
        /// </summary>
        public static IIOList<T> ToConvertedList<T, TOriginal>(this IList<TOriginal> original, IValueConverter<T, TOriginal> converter)
        {
            return new VeiledConvertedList<T, TOriginal>(original, converter);
        }

        #endregion
    }
}
