/*
 * Provides the base for matrices whose cells can be written. Every indexer and interface setter
 * goes through the abstract GetItemCore and SetItemCore, so a subclass supplies only storage and
 * dimensions. On top of that come bulk assignment through MatrixCalculator, writable row and
 * column vector views, a lazily created lock object, and inversion. Inversion either returns a
 * setter delegate from MatrixCalculator or, in AssignInverse, invokes it at once on this matrix.
 */
using System;
using System.Collections.Generic;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// 行と列の長さと値をセットできる行列。
    /// </summary>
    /// <typeparam name="T">値の型。</typeparam>
    [Serializable]
    public abstract class MatrixAssignable<T> : Matrix<T>, IIOMatrix<T>, IMatrixSetter<T>
    {
        /// <summary>
        /// 行列のスレッドセーフ取得用のオブジェクト。
        /// </summary>
        [NonSerialized]
        private object _sync_root;

        /// <summary>
        /// 指定したインデックスにある値を設定する。
        /// </summary>
        /// <param name="value">挿入する値。</param>
        /// <param name="i">画素値の設定を行う行のインデックス。</param>
        /// <param name="j">画素値の設定を行う列のインデックス。</param>
        protected abstract void SetItemCore(T value, int i, int j);

        /// <summary>
        /// <see cref="MatrixAssignable{T}"/>の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="type">行列のデータがどの性質を保持しているか。</param>
        protected MatrixAssignable(ValuesAssignType assignType, TensorTypes type)
            : base(assignType, type)
        {
            // Only Original and Pipe are allowed, so a writable matrix is never Constant, Cross or
            // Cash; MatrixFunctionAssignable inherits this restriction.
            Checker.ArgumentTrue(assignType == ValuesAssignType.Original ||
                assignType == ValuesAssignType.Pipe);
        }

        /// <summary>
        /// 行と列のインデックスを指定して、この行列内の値を設定する。
        /// </summary>
        /// <param name="i">行のインデックス。</param>
        /// <param name="j">列のインデックス。</param>
        /// <returns>インデックスの行と列にある値を返す。</returns>
        public T this[int i, int j]
        {
            // Both accessors go straight to the Core methods with no checks here; bounds and
            // orientation rules belong to the subclass.
            get { return GetItemCore(i, j); }
            set
            {
                SetItemCore(value, i, j);
            }
        }

        /// <summary>
        /// インデックスから値を取得する。
        /// </summary>
        /// <param name="index">行と列のインデックス。</param>
        /// <returns>指定したインデックスにある値を返す。</returns>
        public T this[Indexes2 index]
        {
            get { return GetItemCore(index.I, index.J); }
            set { SetItemCore(value, index.I, index.J); }
        }

        /// <summary>
        /// 値を設定する。
        /// </summary>
        /// <param name="i">画素値の設定を行う画素の行番号。</param>
        /// <param name="j">画素値の設定を行う画素の列番号。</param>
        T IMatrixSetter<T>.this[int i, int j]
        {
            set { SetItemCore(value, i, j); }
        }

        /// <summary>
        /// 値を設定する。
        /// </summary>
        /// <param name="i">インデックス。</param>
        T IKeyValueSetter<Indexes2, T>.this[Indexes2 i]
        {
            set { SetItemCore(value, i.I, i.J); }
        }

        /// <summary>
        /// この行列が保持している要素の辞書を取得する。
        /// </summary>
        IDictionary<Indexes2, T> IComposite<IDictionary<Indexes2, T>>.Base
        {
            get
            {
                // Rebuilt on each read by pairing every index from the Indexes enumeration with
                // its current cell value.
                return ((IComposite<IDictionary<Indexes2, T>>)this.ReturnAs<IKeyCollection<Indexes2>>().Indexes
                    .ZipValue(key => GetItemCore(key.I, key.J))
                    .ToIOCollection()).Base;
            }
        }

        /// <summary>
        /// スレッドセーフに値を設定かつ取得できるかを取得する。
        /// trueの場合、値が変更されない限り<see cref="SyncRoot"/>を使用した同期は必要ない。
        /// </summary>
        public virtual bool IsSynchronized { get { return false; } }

        /// <summary>
        /// 行列のスレッドセーフなメソッドを作成するロックオブジェクトを取得する。
        /// </summary>
        public object SyncRoot
        {
            get
            {
                // Creation happens under lock(this), so concurrent first callers all receive the
                // same object; once set it is never replaced.
                lock (this)
                {
                    if (_sync_root == null)
                        _sync_root = new object();
                }
                return _sync_root;
            }
        }

        #region メソッド

        /// <summary>
        /// 指定した行番号の列を行列から取得する。
        /// 添え字は行列から取得した段階で0になる。
        /// </summary>
        /// <param name="i">行列内の行番号。</param>
        public VectorAssignable<T> VectorI(int i)
        {
            // This has the same signature as Matrix<T>.VectorI and so hides it. A call through a
            // MatrixAssignable reference gets a writable VectorAssignable, while a call through a
            // Matrix<T> reference gets the base Vector.
            var vector = OperationInfoVector<T>.Info.NewVector(this, i, true);
            return vector;
        }

        /// <summary>
        /// 指定した列番号の行を行列から取得する。
        /// 添え字は行列から取得した段階で0になる。
        /// </summary>
        /// <param name="j">行列内の列番号。</param>
        public VectorAssignable<T> VectorJ(int j)
        {
            var vector = OperationInfoVector<T>.Info.NewVector(this, j, false);
            return vector;
        }

        /// <summary>
        /// 行列に値を設定する。
        /// </summary>
        /// <param name="a">設定する値。</param>
        public virtual void Assign(IMatrix<T> a)
        {
            Checker.ArgumentNotNull(a, 1);
            // Copies a's values into this matrix through MatrixCalculator, after null has been
            // rejected.
            MatrixCalculator.AssignValues(this, a);
        }

        /// <summary>
        /// 行列に値を設定する。
        /// </summary>
        /// <param name="values">結果を代入するデリゲート。</param>
        public virtual void AssignValues(Func<int, int, T> values)
        {
            Checker.ArgumentNotNull(values, 1);
            MatrixCalculator.AssignValues(this, values);
        }

        /// <summary>
        /// 逆行列に値を代入し、代入する遅延関数を返す。
        /// </summary>
        /// <param name="value">逆行列の生成元。この行列を逆行列に変換して代入する場合は null。</param>
        /// <returns>この行列のディメンションが逆行列の計算後に変化する場合は、逆行列計算後の行数。<para>
        /// 逆行列が存在せず0以下が返された場合は、逆行列の計算が正確に行われていない可能性がある。</para></returns>
        public virtual Func<int> InverseSetter(Matrix<T> value, out IIOVector<int> pivotx, out IIOVector<int> pivoty,
            MatrixInverseMethod method, T epsilon = default(T))
        {
            // Returns MatrixCalculator's setter unchanged; epsilon defaults to default(T) when not
            // given.
            var setter = MatrixCalculator.InverseSetter(this, value, out pivotx, out pivoty, method, epsilon);
            return setter;
        }

        /// <summary>
        /// 逆行列に値を代入し、計算した逆行列が存在するかの判定も行う。
        /// </summary>
        /// <param name="value">逆行列の生成元。この行列を逆行列に変換して代入する場合は null。</param>
        /// <returns>この行列のディメンションが逆行列の計算後に変化する場合は、逆行列計算後の行数。<para>
        /// 逆行列が存在せず0以下が返された場合は、逆行列の計算が正確に行われていない可能性がある。</para></returns>
        public int AssignInverse(Matrix<T> value = null)
        {
            IIOVector<int> pivotx, pivoty;
            // A null value means invert this matrix itself. The setter is invoked immediately, its
            // returned row count is passed back, and the pivots are discarded.
            var dim = InverseSetter(value ?? this, out pivotx, out pivoty,
                OperationInfoMatrix<T>.Info.DefaultInverseMethod)();
            return dim;
        }
        #endregion
    }
}
