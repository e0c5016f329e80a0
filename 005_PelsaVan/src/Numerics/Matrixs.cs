/*
 * Builds vectors and matrices for the library. Most results are live views defined by a dimension
 * delegate, a getter and an optional setter, so they follow their source and, when a setter
 * exists, write back into it. Other methods copy the data instead. The static constructor
 * registers the double matrix and vector operation info before any member runs. ToVectorRefered
 * picks a wrapper by the runtime type of its input. The generators (repeat, concat, select,
 * flatten, diagonal) all go through FunctionCheck, which returns a read-only vector when no setter
 * can be built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics
{
    public static class Matrixs
    {
        #region Matrix and Vector Constructor
        /// <summary>
        /// Both methods only forward to object. `new` hides the inherited statics, and
        /// EditorBrowsable.Never keeps them out of completion lists for Matrixs.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] public new static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

        /// <summary>
        /// Runs once, before the first use of any member, so the Matrix&lt;double&gt; and
        /// Vector&lt;double&gt; operation info is in place for every factory call.
        /// </summary>
        static Matrixs() { Setting(); }
        public static void Setting()
        {
            OperationInfo<Matrix<double>>.InformationItemSet<PelsaVan.ComponentModel.OperationInfoMatrix>();
            OperationInfo<Vector<double>>.InformationItemSet<PelsaVan.ComponentModel.OperationInfoVector>();
        }

        /// <summary>
        /// Creation is handed to the per-type OperationInfoVector&lt;T&gt;.Info, so the concrete
        /// vector class depends on what is registered for T.
        /// </summary>
        public static VectorAssignable<T> NewVector<T>(int dim) { return PelsaVan.ComponentModel.OperationInfoVector<T>.Info.NewVector(dim); }

        public static MatrixAssignable<T> NewMatrix<T>(int dimI, int dimJ) { return PelsaVan.ComponentModel.OperationInfoMatrix<T>.Info.NewMatrix(dimI, dimJ); }

        // OperationInfo   Extension Method
        public static VectorAssignable<T> ToVector<T>(this IVector<IIOValue<T>> vector)
        {
            // When the IfIs branch yields a vector from the composite's base T[] array, that
            // vector is used. Otherwise each element is reached through its Value, so writes go to
            // the IIOValue items themselves.
            return vector.Cash().IfIs<PelsaVan.ComponentModel.IComposite<T[]>, VectorAssignable<T>>(array => array.Base.ToVector())
                ?? Function<T>(
                () => vector.Dim,
                i => vector[i].Value,
                (i, value) => vector[i].Value = value,
                TensorTypes.ComponentWarp);
        }
        public static VectorAssignable<T> ToVector<T>(this T[] array)
        {
            return PelsaVan.ComponentModel.OperationInfoVector<T>.Info.NewVector(array);
        }
        public static MatrixAssignable<T> ToMatrix<T>(this T[,] array)
        {
            return PelsaVan.ComponentModel.OperationInfoMatrix<T>.Info.NewMatrix(array);
        }

        // Collection Extension Method
        public static Vector<T> ToVectorRefered<T>(this IEnumerable<T> items)
        {
            Checker.ArgumentNotNull(items, 1);
            // Cases are tried in order and the first match wins. A Vector<T> comes back as is,
            // with no copy. A read-only IList gets no setter, so FunctionCheck returns a read-only
            // view. When no case gives a result, MakeVector wraps the plain enumerable.
            return TypeInference
                .TypeSwitch(items.Cash(), default(Vector<T>))
                .Case<Vector<T>>(TypeInference.ReturnAs<Vector<T>>)
                .Case<T[]>(array => array.ToVector())
                .Case<PelsaVan.ComponentModel.IComposite<T[]>>(array_base => array_base.Base.Cash().IfNotNull(array => array.ToVector()))
                .Case<IKeyValueCollection<int, T>>(vector => FunctionCheck<T>(() => vector.Dim, vector.Getter(), vector.Cash().IfIs<IKeyValueSetter<int, T>, Action<int, T>>(cast => cast.Setter()), TensorTypes.ComponentWarp))
                .Case<IList<T>>(list => FunctionCheck<T>(() => list.Count, i => list[i], list.IsReadOnly ? null : new Action<int, T>((i, value) => list[i] = value), TensorTypes.ComponentWarp | list.IndexMode()))
                .Result ?? MakeVector();

            // Keeps one enumerator and its position between Getter calls, so forward reads cost
            // one MoveNext each.
            Vector<T> MakeVector()
            {
                var cash_index = -1;
                var cash = default(IEnumerator<T>);
                // The start value comes from IDimension when available; otherwise Count()
                // enumerates the whole sequence once.
                var dim = items.Cash().IfIs<IDimension, int>(cast => cast.Dim, () => items.Count());
                T Getter(int i)
                {
                    // A read behind the current position restarts enumeration. Example: after
                    // reading index 2, reading index 1 creates a new enumerator and steps twice.
                    if (cash == null || i < cash_index)
                    {
                        cash = items.GetEnumerator();
                        cash_index = -1;
                    }
                    while (cash_index < i)
                    {
                        // The sequence ended early, so dim shrinks to the items actually seen.
                        // Example: Count said 5 but only 3 items exist; asking for index 4 sets
                        // dim to 3 and returns ConstInvalid.
                        if (!cash.MoveNext()) { dim = cash_index + 1; return OperationInfo.ConstInvalid<T>(); }
                        ++cash_index;
                        // Lets dim grow if the sequence now yields more items than first counted.
                        dim = Math.Max(dim, cash_index + 1);
                    }
                    return cash.Current;
                };
                return Function<T>(() => dim, i => Getter(i));
            }
        }
        /// <summary>
        /// Copies into a new array, so later changes to items do not show in the vector.
        /// </summary>
        public static VectorAssignable<T> ToVectorCopy<T>(this IEnumerable<T> items) { return items.ToArray().ToVector(); }
        public static MatrixAssignable<T> ToMatrixCopy<T>(this IMatrix<T> matrix)
        {
            Checker.ArgumentNotNull(matrix, 1);
            var array = new T[matrix.DimI, matrix.DimJ];
            // Copies element by element into a new array of the same shape, so the result does not
            // depend on matrix afterwards.
            for (var i = 0; i < matrix.DimI; ++i) { for (var j = 0; j < matrix.DimJ; ++j) { array[i, j] = matrix[i, j]; } }
            return array.ToMatrix();
        }

        // Generate
        public static Vector<T> Function<T>(Func<int> dim, Func<int, T> getter) { return new VectorFunction<T>(dim, getter, TensorTypes.ComponentWarp); }

        /// <summary>
        /// A null setter selects the read-only overload; otherwise the result is assignable.
        /// </summary>
        public static Vector<T> FunctionCheck<T>(Func<int> dim, Func<int, T> getter, Action<int, T> setter, TensorTypes type = TensorTypes.ComponentWarp) { return setter == null ? Function(dim, getter) : Function(dim, getter, setter, TensorTypes.ComponentWarp); }
        public static VectorAssignable<T> Function<T>(Func<int> dim, Func<int, T> getter, Action<int, T> setter, TensorTypes type = TensorTypes.ComponentWarp) { return new VectorFunctionAssignable<T>(dim, getter, setter, TensorTypes.ComponentWarp); }

        /// <summary>
        /// These matrix overloads mirror the vector ones and also pass assignType to the matrix
        /// classes.
        /// </summary>
        public static Matrix<T> Function<T>(Func<int> dimI, Func<int> dimJ, Func<int, int, T> getter, ValuesAssignType assignType) { return new MatrixFunction<T>(dimI, dimJ, getter, assignType, TensorTypes.ComponentWarp); }

        public static Matrix<T> FunctionCheck<T>(Func<int> dimI, Func<int> dimJ, Func<int, int, T> getter, Action<int, int, T> setter, ValuesAssignType assignType) { return setter == null ? Function(dimI, dimJ, getter, assignType) : Function(dimI, dimJ, getter, setter, assignType); }
        public static MatrixAssignable<T> Function<T>(Func<int> dimI, Func<int> dimJ, Func<int, int, T> getter, Action<int, int, T> setter, ValuesAssignType assignType = ValuesAssignType.Pipe) { return new MatrixFunctionAssignable<T>(dimI, dimJ, getter, setter, assignType, TensorTypes.ComponentWarp); }

        #endregion

        #region Right Generator
        public static Vector<T> RepeatToVector<T>(this IKeyValueCollection<int, T> vector, int loopCount = -1)
        {
            Checker.ArgumentNotNull(vector, 1);
            // A negative loopCount repeats without end: dim is int.MaxValue, or 0 for an empty
            // source. Each index is passed through BitLogic.ModAdd with the source Dim, so writes
            // land in the shared source element. Zero gives a new empty vector, and one gives a
            // plain view.
            if (loopCount < 0) return FunctionCheck<T>(() => vector.Dim == 0 ? 0 : int.MaxValue, i => vector[BitLogic.ModAdd(i, vector.Dim)], vector.Cash().IfIs<IKeyValueSetter<int, T>, Action<int, T>>(cast => TypeInference.Action<int, T>((i, value) => cast[BitLogic.ModAdd(i, vector.Dim)] = value)));
            else if (loopCount == 0) return NewVector<T>(0);
            else if (loopCount == 1) return vector.ToVectorRefered();
            else return FunctionCheck<T>(() => vector.Dim * loopCount, i => vector[BitLogic.ModAdd(i, vector.Dim)], vector.Cash().IfIs<IKeyValueSetter<int, T>, Action<int, T>>(cast => TypeInference.Action<int, T>((i, value) => cast[BitLogic.ModAdd(i, vector.Dim)] = value)));
        }

        public static Vector<T> ConcatToVector<T>(this IKeyValueCollection<int, T> first, IKeyValueCollection<int, T> second)
        {
            Checker.ArgumentNotNull(first, 1);
            Checker.ArgumentNotNull(second, 1);
            // A setter is built when at least one side is writable. Writing into a read-only side
            // throws NotSupported at write time, not when the vector is built.
            var first_cast = first as IKeyValueSetter<int, T>;
            var second_cast = second as IKeyValueSetter<int, T>;
            var setter = default(Action<int, T>);
            if (first_cast != null || second_cast != null) setter = (i, value) =>
            {
                // The split uses first.Dim at call time. Example: first has 3 items and second has
                // 2; index 4 maps to second[1].
                var cast = i < first.Dim ? first_cast : second_cast;
                if (cast == null) throw Checker.NotSupported(2);
                i = i < first.Dim ? i : i - first.Dim;
                cast[i] = value;
            };
            // The result Type merges the flags of both operands.
            return FunctionCheck(
                () => first.Dim + second.Dim,
                i => i < first.Dim ? first[i] : second[i - first.Dim],
                setter,
                TensorTypes.ComponentWarp | first.Type | second.Type);
        }

        /// <summary>
        /// Writes need both selectorReverse and a writable source. If either is missing, the setter
        /// is null and the view is read-only.
        /// </summary>
        public static Vector<TResult> SelectToVector<T, TResult>(this IKeyValueCollection<int, T> vector, Func<T, TResult> selector, Func<TResult, T> selectorReverse = null)
        {
            Checker.ArgumentNotNull(vector, 1);
            Checker.ArgumentNotNull(selector, 1);
            return FunctionCheck<TResult>(
                () => vector.Dim,
                i => selector(vector[i]),
                selectorReverse.Cash().IfNotNull(rev => vector.Cash().IfIs<IKeyValueSetter<int, T>, Action<int, TResult>>(cast => TypeInference.Action<int, TResult>((i, value) => cast[i] = rev(value)))),
                TensorTypes.ComponentWarp);
        }
        /// <summary>
        /// Like the previous overload, but the selector and its reverse also receive the element
        /// index.
        /// </summary>
        public static Vector<TResult> SelectToVector<T, TResult>(this IKeyValueCollection<int, T> vector, Func<T, int, TResult> selector, Func<TResult, int, T> selectorReverse = null)
        {
            Checker.ArgumentNotNull(vector, 1);
            Checker.ArgumentNotNull(selector, 1);
            return FunctionCheck<TResult>(
                () => vector.Dim,
                i => selector(vector[i], i),
                selectorReverse.Cash().IfNotNull(rev => vector.Cash().IfIs<IKeyValueSetter<int, T>, Action<int, TResult>>(cast => TypeInference.Action<int, TResult>((i, value) => cast[i] = rev(value, i)))),
                TensorTypes.ComponentWarp);
        }
        /// <summary>
        /// Reads call converter.Convert on the source element. Writes also go through
        /// converter.Convert, applied to the TResult value.
        /// </summary>
        public static Vector<TResult> SelectToVector<T, TResult>(this IKeyValueCollection<int, T> vector, IValueConverter<T, TResult> converter)
        {
            Checker.ArgumentNotNull(vector, 1);
            Checker.ArgumentNotNull(converter, 1);
            return FunctionCheck<TResult>(
                () => vector.Dim,
                i => converter.Convert(vector[i]),
                vector.Cash().IfIs<IKeyValueSetter<int, T>, Action<int, TResult>>(cast => TypeInference.Action<int, TResult>((i, value) => cast[i] = converter.Convert(value))),
                TensorTypes.ComponentWarp);
        }
        /// <summary>
        /// Takes the converter typed in the opposite direction. Reads and writes both still go
        /// through converter.Convert.
        /// </summary>
        public static Vector<TResult> SelectToVector<T, TResult>(this IKeyValueCollection<int, T> vector, IValueConverter<TResult, T> converter)
        {
            Checker.ArgumentNotNull(vector, 1);
            Checker.ArgumentNotNull(converter, 1);
            return FunctionCheck<TResult>(
                () => vector.Dim,
                i => converter.Convert(vector[i]),
                vector.Cash().IfIs<IKeyValueSetter<int, T>, Action<int, TResult>>(cast => TypeInference.Action<int, TResult>((i, value) => cast[i] = converter.Convert(value))),
                TensorTypes.ComponentWarp);
        }

        /// <summary>
        /// Flattens in row-major order. Example: with DimJ 3, index 7 reads matrix[2, 1]. The
        /// length is DimI * DimJ, read on each call.
        /// </summary>
        public static Vector<T> SelectManyToVector<T>(this IMatrix<T> matrix) {
            Checker.NotNull(matrix, 1);
            return FunctionCheck(
                () => matrix.DimI * matrix.DimJ,
                i => matrix[i / matrix.DimJ, i % matrix.DimJ],
                matrix.Cash().IfIs<IMatrixSetter<T>, Action<int, T>>(cast => TypeInference.Action<int, T>((i, value) => cast[i / matrix.DimJ, i % matrix.DimJ] = value)),
                TensorTypes.ComponentWarp);
        }

        /// <summary>
        /// Length is the smaller dimension; a 3x5 matrix gives 3 diagonal elements.
        /// </summary>
        public static Vector<T> ReferedDiag<T>(this IMatrix<T> matrix) {
            Checker.NotNull(matrix, 1);
            return FunctionCheck(
                () => Math.Min(matrix.DimI, matrix.DimJ),
                i => matrix[i, i],
                matrix.Cash().IfIs<IMatrixSetter<T>, Action<int, T>>(cast => TypeInference.Action<int, T>((i, value) => cast[i, i] = value)),
                TensorTypes.ComponentWarp);
        }
        #endregion

        #region Utility : Matrix<T>

        /// <summary>
        /// Returns a dimension delegate that first calls cash1 and then cash2 for their side
        /// effects, and then returns func. If only cash2 is given, cash1 is replaced by a no-op
        /// that returns 1.
        /// </summary>
        internal static Func<int> MakeFunc(Func<int> func, Func<int> cash1, Func<int> cash2 = null) {
            if (cash2 != null) {
                cash1 = cash1 ?? (() => 1);
                return () => { cash1(); cash2(); return func(); };
            }
            else if (cash1 != null) return () => { cash1(); return func(); };
            else return func;
        }
        /// <summary>
        /// Rebinds the caller's matrix to the assigner's AssignedValue, creating a new matrix of
        /// the same shape if none is set. It returns AssignFunc for the caller to invoke.
        /// </summary>
        internal static Func<int> CashValues<T>(ref Matrix<T> matrix) {
            var assigner = matrix.AssignerTo();
            if (assigner.AssignedValue == null) assigner.AssignedValue = NewMatrix<T>(matrix.DimI, matrix.DimJ);
            matrix = assigner.AssignedValue;
            return assigner.AssignFunc();
        }
        /// <summary>
        /// Gives the backing T[,] when the matrix is a composite over one; otherwise it gives
        /// whatever IfIs returns for a mismatch.
        /// </summary>
        internal static T[,] GetArray<T>(this IMatrix<T> matrix) {
            return matrix.Cash().IfIs<PelsaVan.ComponentModel.IComposite<T[,]>, T[,]>(matrix_array => matrix_array.Base);
        }
        internal static int Dim<T>(this T[] array) { return array.Length; }
        /// <summary>
        /// Dimension 0 is rows (i) and dimension 1 is columns (j), matching the matrix[i, j]
        /// indexing used throughout.
        /// </summary>
        internal static int DimI<T>(this T[,] array) { return array.GetLength(0); }
        internal static int DimJ<T>(this T[,] array) { return array.GetLength(1); }
        internal static Func<TKey, TValue> Getter<TKey, TValue>(this IKeyValueCollection<TKey, TValue> collection)
        {
            return key => collection[key];
        }
        internal static Action<TKey, TValue> Setter<TKey, TValue>(this IKeyValueSetter<TKey, TValue> collection)
        {
            return (key, value) => collection[key] = value;
        }
        #endregion

        #region Swap
        /// <summary>
        /// Swaps through a temporary, so passing the same position twice leaves the matrix
        /// unchanged.
        /// </summary>
        public static void Swap<T>(this IIOMatrix<T> matrix, int ai, int aj, int bi, int bj)
        {
            var swap = matrix[ai, aj];
            matrix[ai, aj] = matrix[bi, bj];
            matrix[bi, bj] = swap;
        }
        public static void Swap<T>(this IIOVector<T> vector, int a, int b)
        {
            var swap = vector[a];
            vector[a] = vector[b];
            vector[b] = swap;
        }
        #endregion
    }
}
