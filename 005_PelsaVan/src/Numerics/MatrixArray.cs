/*
 * Provides the concrete storage and delegate-backed matrices used under the lazy matrix API.
 * MatrixArray wraps a two-dimensional array, and MatrixArrayVector presents a one-dimensional
 * array as a single row or column. Both are writable and have Original assign type, so NeedCash
 * never caches them. MatrixFunction is the read-only form whose size and cells come from delegates
 * called on every access, and MatrixAssigner's result views derive from it.
 * MatrixFunctionAssignable adds a setter delegate to make the same idea writable.
 */
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// 行と列の要素数を持つ行列のクラス。
    /// </summary>
    /// <typeparam name="T">値の型。</typeparam>
    [Serializable]
    internal class MatrixArray<T> : MatrixAssignable<T>, IComposite<T[, ]>
    {
        #region フィールド

        /// <summary>
        /// 値を格納する多重配列。
        /// </summary>
        private readonly T[, ] _matrix;

        #endregion フィールド

        #region コンストラクタ

        /// <summary>
        /// Keeps the caller's array reference, so outside writes to it show through this matrix and
        /// SetItemCore writes into it; an array of any size, including zero length, is accepted
        /// here.
        /// </summary>
        internal MatrixArray(T[, ] array)
            : base(ValuesAssignType.Original, TensorTypes.Evaluate | TensorTypes.FastIndexer)
        {
            Checker.ArgumentNotNull(array, 1);
            this._matrix = array;
        }

        /// <summary>
        /// 行列オブジェクトの新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="dimI">列ベクトルの要素数。</param>
        /// <param name="dimJ">行ベクトルの要素数。</param>
        internal MatrixArray(int dimI, int dimJ)
            : base(ValuesAssignType.Original, TensorTypes.High)
        {
            // Both sizes must be positive, unlike the array constructor; the new array starts with
            // default(T) in every cell.
            Checker.ArgumentTrue(dimI > 0);
            Checker.ArgumentTrue(dimJ > 0);
            this._matrix = new T[dimI, dimJ];
        }

        #endregion コンストラクタ

        #region プロパティ

        /// <summary>
        /// データを保持している多次元配列を取得する。
        /// </summary>
        public T[, ] Base { get { return _matrix; } }

        /// <summary>
        /// スレッドセーフに値を設定かつ取得できるかを取得する。
        /// trueの場合、値が変更されない限り<see cref="SyncRoot"/>を使用した同期は必要ない。
        /// </summary>
        public sealed override bool IsSynchronized { get { return false; } }

        /// <summary>
        /// 行ベクトルの要素数を取得する。
        /// </summary>
        public sealed override int DimI { get { return _matrix.GetLength(0); } }

        /// <summary>
        /// 列ベクトルの要素数を取得する。
        /// </summary>
        public sealed override int DimJ { get { return _matrix.GetLength(1); } }

        #endregion プロパティ

        /// <summary>
        /// No bounds check of its own; an index outside GetLength raises the array's
        /// IndexOutOfRangeException.
        /// </summary>
        protected sealed override T GetItemCore(int i, int j)
        {
            return _matrix[i, j];
        }

        protected sealed override void SetItemCore(T value, int i, int j)
        {
            _matrix[i, j] = value;
        }
    }

    /// <summary>
    /// 1次元配列を行列として扱うクラス。
    /// </summary>
    /// <typeparam name="T">値の型。</typeparam>
    [Serializable]
    internal class MatrixArrayVector<T> : MatrixAssignable<T>,
        IComposite<T[]>, IIOVector<T>
    {
        #region フィールド

        /// <summary>
        /// When true the array is one row (DimI 1, DimJ Length); when false it is one column (DimI
        /// Length, DimJ 1).
        /// </summary>
        internal readonly bool _transpose;
        private readonly T[] _array;

        #endregion フィールド

        #region コンストラクタ

        /// <summary>
        /// Shares the caller's array rather than copying it, as the two-dimensional wrapper does.
        /// </summary>
        internal MatrixArrayVector(T[] array, bool transpose) :
            base(ValuesAssignType.Original, TensorTypes.Evaluate | TensorTypes.FastIndexer)
        {
            Checker.ArgumentNotNull(array, 1);
            this._array = array;
            this._transpose = transpose;
        }

        /// <summary>
        /// 行列オブジェクトの新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="dim">ベクトルの要素数。</param>
        /// <param name="transpose">
        /// この行列を転置行列として扱い、2次元配列に添え字でアクセスする際、最初の添え字が行番号か、
        /// それとも列番号か。
        /// </param>
        internal MatrixArrayVector(int dim, bool transpose) :
            base(ValuesAssignType.Original, TensorTypes.High)
        {
            Checker.ArgumentTrue(dim > 0);
            this._array = new T[dim];
            this._transpose = transpose;
        }

        #endregion

        /// <summary>
        /// データを保持している多次元配列を取得する。
        /// </summary>
        public T[] Base { get { return _array; } }

        /// <summary>
        /// スレッドセーフに値を設定かつ取得できるかを取得する。
        /// trueの場合、値が変更されない限り<see cref="SyncRoot"/>を使用した同期は必要ない。
        /// </summary>
        public sealed override bool IsSynchronized { get { return false; } }

        /// <summary>
        /// 行ベクトルの要素数を取得する。
        /// </summary>
        public sealed override int DimI
        {
            // Example: a 3-element array with _transpose false is 3x1; with true it is 1x3.
            get { return _transpose ? 1 : _array.Length; }
        }

        /// <summary>
        /// 列ベクトルの要素数を取得する。
        /// </summary>
        public sealed override int DimJ
        {
            get { return _transpose ? _array.Length : 1; }
        }

        protected sealed override T GetItemCore(int i, int j)
        {
            // The fixed index must be 0. For a row view, [0,2] reads _array[2] and [1,0] fails the
            // check; a column view reads _array[i] and requires j to be 0.
            if (_transpose)
            {
                Checker.ArgumentTrue(i == 0);
                return _array[j];
            }
            Checker.ArgumentTrue(j == 0);
            return _array[i];
        }

        /// <summary>
        /// Writes follow the same orientation rule as GetItemCore.
        /// </summary>
        protected sealed override void SetItemCore(T value, int i, int j)
        {
            if (_transpose)
            {
                Checker.ArgumentTrue(i == 0);
                _array[j] = value;
                return;
            }
            Checker.ArgumentTrue(j == 0);
            _array[i] = value;
        }

        #region プロパティ

        /// <summary>
        /// The vector-style indexers ignore orientation and index the array directly.
        /// </summary>
        T IKeyValueCollection<int, T>.this[int index] { get { return _array[index]; } }

        T IKeyValueSetter<int, T>.this[int index] { set { _array[index] = value; } }

        T IIOKeyValueCollection<int, T>.this[int index]
        {
            get { return _array[index]; }
            set { _array[index] = value; }
        }

        System.Collections.Generic.IEnumerable<int> IKeyCollection<int>.Indexes
        {
            get { return this.IndexesCore(); }
        }

        System.Collections.Generic.IDictionary<int, T> IComposite<System.Collections.Generic.IDictionary<int, T>>.Base
        {
            // Built from the index/value pairs on each access, so it reflects the array contents
            // at that moment.
            get { return this.ReturnAs<IKeyValueCollection<int, T>>().GetPairs().ToDictionary(); }
        }

        #endregion プロパティ
    }

    /// <summary>
    /// A read-only matrix defined by three delegates. The constructor adds Readonly to the flags,
    /// and the size delegates run on every access, so the size follows whatever they capture.
    /// </summary>
    internal class MatrixFunction<T> : Matrix<T>
    {
        #region フィールド

        private readonly Func<int> _dim_i;
        private readonly Func<int> _dim_j;
        private readonly Func<int, int, T> _getter;

        #endregion フィールド

        public MatrixFunction(Func<int> dimI, Func<int> dimJ, Func<int, int, T> getter, ValuesAssignType assignType, TensorTypes type)
            : base(assignType, type | TensorTypes.Readonly)
        {
            Checker.ArgumentNotNull(dimI, 2);
            Checker.ArgumentNotNull(dimJ, 2);
            Checker.ArgumentNotNull(getter, 2);
            this._dim_i = dimI;
            this._dim_j = dimJ;
            this._getter = getter;
        }

        public sealed override int DimI { get { return _dim_i(); } }

        public sealed override int DimJ { get { return _dim_j(); } }

        /// <summary>
        /// No bounds check here; range handling is left to the getter delegate.
        /// </summary>
        protected sealed override T GetItemCore(int i, int j)
        {
            return _getter(i, j);
        }
    }

    /// <summary>
    /// The writable counterpart of MatrixFunction: Readonly is cleared from the flags, and the base
    /// constructor accepts only the Original or Pipe assign types.
    /// </summary>
    internal sealed class MatrixFunctionAssignable<T> : MatrixAssignable<T>
    {
        private readonly Func<int> _dim_i;
        private readonly Func<int> _dim_j;
        private readonly Func<int, int, T> _getter;
        private readonly Action<int, int, T> _setter;

        public MatrixFunctionAssignable(
            Func<int> dimI, Func<int> dimJ,
            Func<int, int, T> getter, Action<int, int, T> setter,
            ValuesAssignType assignType, TensorTypes type)
            : base(assignType, type & ~TensorTypes.Readonly)
        {
            Checker.ArgumentNotNull(dimI, 2);
            Checker.ArgumentNotNull(dimJ, 2);
            Checker.ArgumentNotNull(getter, 2);
            Checker.ArgumentNotNull(setter, 2);
            this._dim_i = dimI;
            this._dim_j = dimJ;
            this._getter = getter;
            this._setter = setter;
        }

        public sealed override int DimI { get { return _dim_i(); } }

        public sealed override int DimJ { get { return _dim_j(); } }

        protected sealed override T GetItemCore(int i, int j)
        {
            return _getter(i, j);
        }

        protected sealed override void SetItemCore(T value, int i, int j)
        {
            // The argument order changes here: SetItemCore takes (value, i, j), but the setter
            // delegate receives (i, j, value).
            _setter(i, j, value);
        }
    }
}
