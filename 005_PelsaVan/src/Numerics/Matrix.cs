/*
 * Matrix results are built lazily. MultiplyMatrix, Transpose, Inverse and the Calculate overloads
 * compute nothing up front; they return a read-only matrix whose cells are worked out from the
 * operands each time they are read. Results made through MatrixAssigner also carry a delegate
 * maker. Once it is given a target MatrixAssignable, that maker writes the whole result into the
 * target, and Eval and AssignerTo drive this path, allocating a target when none is given. Each
 * matrix records a ValuesAssignType, and NeedCash compares an operand's type with its consumer's
 * type to decide whether the operand is first cached through Matrixs.CashValues.
 */
using System;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// 行列。行列に対する演算と分割を行う抽象クラス。
    /// </summary>
    /// <typeparam name="T">行列の各要素の値の型。</typeparam>
    [Serializable]
    public abstract class Matrix<T> : MatrixSquareOperatorCore<Matrix<T>, T, TensorModel.DimensionFree>
    {
        /// <summary>
        /// Capability flags; the constructor always adds Evaluate and FastIndexer to whatever the
        /// subclass passes.
        /// </summary>
        private readonly TensorTypes _type;
        /// <summary>
        /// The ValuesAssignType given at construction; NeedCash reads it to decide whether this
        /// matrix is cached before another operation assigns from it.
        /// </summary>
        private readonly ValuesAssignType _assign_type;

        /// <summary>
        /// ベクトルを行列に暗黙変換し、<see cref="ToMatrix"/> で変換する。
        /// </summary>
        /// <param name="value">変換するベクトル。</param>
        public static implicit operator Matrix<T>(Vector<T> value)
        {
            // Uses the default dimToDimI of true; the ~ operator on Vector passes false instead.
            return value.ToMatrix();
        }

        /// <summary>
        /// 行列の演算式を評価し、その結果を<see cref="MatrixAssignable{T}"/>型のインスタンスとして返す演算子。
        /// </summary>
        /// <param name="value">演算式を評価するベクトルの式。</param>
        public static MatrixAssignable<T> operator !(Matrix<T> value)
        {
            // !expr forces evaluation exactly like Eval, returning a newly assigned
            // MatrixAssignable that holds the computed values.
            return value.Eval();
        }

        /// <summary>
        /// <see cref="Matrix{T}"/>の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="type">行列のデータがどの性質を保持しているか。</param>
        protected Matrix(ValuesAssignType assignType, TensorTypes type)
        {
            _type = type | TensorTypes.Evaluate | TensorTypes.FastIndexer;
            _assign_type = assignType;
        }

        /// <summary>
        /// 行列それ自身を表す<see cref="Matrix{T}"/>型のオブジェクトを取得する。
        /// </summary>
        public sealed override Matrix<T> Cast
        {
            get { return this; }
        }

        /// <summary>
        /// 行列のデータがどの性質を保持しているか。取得する。
        /// </summary>
        public sealed override TensorTypes Type
        {
            get { return _type; }
        }

        /// <summary>
        /// この行列オブジェクトが持っているデータ値の割り込み方の種類を取得する。
        /// </summary>
        public ValuesAssignType AssignType { get { return _assign_type; } }

        /// <summary>
        /// 現在の行列の行列式の計算の遅延性を取得する。
        /// </summary>
        public virtual Func<T> DeterminantDelegate()
        {
            // Determinant is sealed and only invokes the delegate returned here, so a subclass
            // changes how the determinant is computed by overriding this method.
            return MatrixCalculator.DeterminantDelegate<T>(this);
        }

        /// <summary>
        /// 行列式を求める。
        /// </summary>
        public sealed override T Determinant()
        {
            return DeterminantDelegate().Invoke();
        }

        /// <summary>
        /// 行列積を求める。
        /// </summary>
        /// <param name="value">右から乗算する行列。</param>
        public sealed override Matrix<T> MultiplyMatrix(Matrix<T> value)
        {
            Checker.ArgumentNotNull(value, 1);
            // Inner dimensions must match: a 2x3 left operand needs a right operand with DimI 3,
            // and the result is then 2 x value.DimJ.
            Checker.ArgumentTrue(DimJ == value.DimI);
            var add = OperationInfo.Func<T>.Add;
            var mul = OperationInfo.Func<T>.Multiply;
            // The per-cell getter reads both operands at read time, so the result reflects later
            // changes to their values. Example for 2x3 times 3x2: cell (0,1) is
            // this[0,0]*value[0,1] + this[0,1]*value[1,1] + this[0,2]*value[2,1]. Aggregate has no
            // seed, so it throws on the empty range when DimJ is 0. Cross type means NeedCash
            // caches this result when it feeds a Cross consumer.
            var matrix = new MatrixAssigner<T>(
                result => AssignerMultiplyMatrix(result, value),
                () => DimI,
                () => value.DimJ,
                (i, j) => Enumerable.Range(0, DimJ)
                    .Select(k => mul(this[i, k], value[k, j]))
                    .Aggregate(add),
                ValuesAssignType.Cross, TensorTypes.High);
            // The caller gets the MatrixReadonly view; Eval or AssignerTo on it reaches this
            // assigner through Base and runs AssignerMultiplyMatrix instead of reading cell by
            // cell.
            return matrix.SourceValue;
        }

        /// <summary>
        /// 行列の逆行列を求める。
        /// </summary>
        public sealed override Matrix<T> Inverse()
        {
            // Only square matrices are accepted, so the swapped DimJ/DimI size delegates below are
            // equal.
            Checker.ArgumentTrue(DimI == DimJ);
            // With a null getter the MatrixAssigner constructor substitutes one that runs Assign
            // before reading AssignedValue and marks the result Cash, so any cell read triggers
            // the full inversion into a target matrix.
            var matrix = new MatrixAssigner<T>(AssignerInverse,
                () => DimJ,
                () => DimI,
                null,
                ValuesAssignType.Cash, TensorTypes.High);
            return matrix.SourceValue;
        }

        /// <summary>
        /// 行列の転置をする。
        /// </summary>
        public sealed override Matrix<T> Transpose()
        {
            // Transpose stays lazy: cell (i,j) reads this[j,i], so a 2x3 matrix gives a 3x2 view
            // whose [2,0] reads this[0,2]. As a Pipe it is cached by NeedCash only when its
            // consumer is not another Pipe.
            var matrix = new MatrixAssigner<T>(AssignerTranspose,
                () => DimJ,
                () => DimI,
                (i, j) => this[j, i],
                ValuesAssignType.Pipe, TensorTypes.High);
            return matrix.SourceValue;
        }

        /// <summary>
        /// 行列の代入元が値をキャッシュしなければならないかの判定。
        /// </summary>
        /// <param name="value">行列の代入元が持つデータ値の割り込み方。</param>
        /// <param name="nextAssign">この行列が値を代入する先の<see cref="ValuesAssignType"/>。</param>
        /// <returns>値をキャッシュしなければならない場合は true。</returns>
        protected virtual bool NeedCash(ValuesAssignType value, ValuesAssignType nextAssign)
        {
            // Constant and Original are read in place, Cash always caches, and Pipe and Cross
            // cache unless the consumer is a Pipe; any other value falls through to false.
            // Example: a transposed matrix (Pipe) used as a multiplication operand (next Cross) is
            // cached, while NeedCash(Pipe, Pipe) is false.
            switch (value)
            {
            case ValuesAssignType.Constant:
            case ValuesAssignType.Original:
                return false;
            case ValuesAssignType.Cash:
                return true;
            case ValuesAssignType.Pipe:
                return nextAssign != ValuesAssignType.Pipe;
            case ValuesAssignType.Cross:
                return nextAssign != ValuesAssignType.Pipe;
            }
            return false;
        }

        /// <summary>
        /// 特定の行列と乗算する演算の代入デリゲート。
        /// </summary>
        /// <param name="result">演算結果の代入先の行列。</param>
        /// <param name="value">乗算する行列。</param>
        /// <returns>代入を行うデリゲート。</returns>
        protected virtual Func<int> AssignerMultiplyMatrixCore(
            MatrixAssignable<T> result, Matrix<T> value)
        {
            // The multiplication runs only when the returned delegate is invoked; the delegate
            // then reports result.DimI, the same row-count convention as the other assign
            // delegates.
            return () =>
            {
                MatrixCalculator.AssignMultiply(result, this, value, OperationInfo.Info<T>());
                return result.DimI;
            };
        }

        /// <summary>
        /// 転置演算の代入デリゲート。
        /// </summary>
        /// <param name="result">演算結果の代入先の行列。</param>
        /// <returns>代入を行うデリゲート。</returns>
        protected virtual Func<int> AssignerTransposeCore(MatrixAssignable<T> result)
        {
            // Deferred like the multiply core; writes the transpose of this into result when
            // invoked and returns result.DimI.
            return () =>
            {
                MatrixCalculator.AssignTranspose(result, this);
                return result.DimI;
            };
        }

        /// <summary>
        /// Builds the assign delegate for a product. Each operand whose type needs caching is
        /// replaced through ref by the matrix that CashValues hands back, and the delegates ca and
        /// cb it returns are combined with the multiply delegate by MakeFunc. The core is called on
        /// left rather than this, so a cached replacement's override is the one used.
        /// </summary>
        private Func<int> AssignerMultiplyMatrix(
            MatrixAssignable<T> result, Matrix<T> value)
        {
            var left = this;
            Func<int> ca = null;
            Func<int> cb = null;
            if (NeedCash(AssignType, ValuesAssignType.Cross))
                ca = Matrixs.CashValues(ref left);
            if (NeedCash(value.AssignType, ValuesAssignType.Cross))
                cb = Matrixs.CashValues(ref value);
            var func = left.AssignerMultiplyMatrixCore(result, value);
            return Matrixs.MakeFunc(func, ca, cb);
        }

        /// <summary>
        /// Same caching step as multiplication but for the single operand; passing Cross as the
        /// consumer means a Pipe or Cross source is cached here.
        /// </summary>
        private Func<int> AssignerTranspose(MatrixAssignable<T> result)
        {
            var left = this;
            Func<int> ca = null;
            if (NeedCash(AssignType, ValuesAssignType.Cross))
                ca = Matrixs.CashValues(ref left);
            var func = left.AssignerTransposeCore(result);
            return Matrixs.MakeFunc(func, ca, null);
        }

        /// <summary>
        /// Hands the inversion to the target's InverseSetter with the default inverse method; the
        /// pivot vectors it outputs are not used here.
        /// </summary>
        private Func<int> AssignerInverse(MatrixAssignable<T> result)
        {
            IIOVector<int> pivotx, pivoty;
            return result.InverseSetter(this, out pivotx, out pivoty,
                OperationInfoMatrix<T>.Info.DefaultInverseMethod);
        }

        /// <summary>
        /// 演算と代入を行い、その値を返す。
        /// </summary>
        /// <returns>代入後の行列。</returns>
        public MatrixAssignable<T> Eval()
        {
            // AssignerTo with no target leaves AssignedValue null, so Assign allocates a matrix of
            // the source's dimensions before running the delegate, and that new matrix is
            // returned.
            var assigner = AssignerTo();
            assigner.Assign();
            return assigner.AssignedValue;
        }

        /// <summary>
        /// 演算結果を代入する際に動作するデリゲートを含む<see cref="MatrixAssigner{T}"/>を作る。
        /// </summary>
        /// <param name="result">即座に演算結果を代入する場合は、値として演算結果を持つ行列を渡す。</param>
        /// <returns>代入を行うデリゲートを含むオブジェクトを作って返す。</returns>
        public MatrixAssigner<T> AssignerTo(MatrixAssignable<T> result = null)
        {
            MatrixAssigner<T> ret = null;
            // An operation result is a MatrixReadonly tied to its MatrixAssigner. Cloning keeps
            // its delegate maker but not its target, so evaluating here does not retarget the
            // assigner behind that view. Any other matrix is wrapped with the default maker, which
            // copies it through Assign.
            var roElm = this as MatrixAssigner<T>.MatrixReadonly;
            if (roElm != null)
                ret = roElm.Base.Clone();
            else
                ret = new MatrixAssigner<T>(null, this);
            // The setter ignores null, so with no argument the target is left for Assign to
            // allocate.
            ret.AssignedValue = result;
            return ret;
        }

        #region メソッド

        protected sealed override Matrix<T> ConstValues(Func<int, int, T> values)
        {
            Checker.ArgumentNotNull(values, 1);
            // A Constant result whose size follows this matrix's DimI and DimJ at read time; the
            // values come from the delegate, not from this matrix's cells.
            var matrix = Matrixs.Function(() => DimI, () => DimJ,
                (i, j) => values(i, j), ValuesAssignType.Constant);
            return matrix;
        }

        /// <summary>
        /// 各セルの値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <typeparam name="TResult">結果の行列の各セルの値の型。</typeparam>
        /// <param name="calc">計算する式。引数1に自身のセルの値、引数2に行番号、引数3に列番号、戻り値に結果の値が渡される。</param>
        /// <returns>計算結果が入っている<see cref="Matrix{T}"/>型の値。</returns>
        public Matrix<TResult> Calculate<TResult>(Func<T, int, int, TResult> calc)
        {
            Checker.ArgumentNotNull(calc, 1);
            // Lazy element-wise map: each read calls calc with the current cell value and its
            // indexes, and nothing is stored.
            var matrix = Matrixs.Function(() => DimI, () => DimJ,
                (i, j) => calc(this[i, j], i, j), ValuesAssignType.Pipe);
            return matrix;
        }

        /// <summary>
        /// 各セルの値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <typeparam name="TResult">結果の行列の各セルの値の型。</typeparam>
        /// <param name="calc">計算する式。引数1に自身のセルの値、戻り値に結果の値が渡される。</param>
        /// <returns>計算結果が入っている<see cref="Matrix{T}"/>型の値。</returns>
        public Matrix<TResult> Calculate<TResult>(Func<T, TResult> calc)
        {
            Checker.ArgumentNotNull(calc, 1);
            var matrix = Matrixs.Function(() => DimI, () => DimJ,
                (i, j) => calc(this[i, j]), ValuesAssignType.Pipe);
            return matrix;
        }

        /// <summary>
        /// 各セルの値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <typeparam name="TB">この行列の各セルの値。</typeparam>
        /// <typeparam name="TResult">結果の行列の各セルの値の型。</typeparam>
        /// <param name="b">演算を行う行列。</param>
        /// <param name="calc">計算する式。引数1, 2にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Matrix{T}"/>型の値。</returns>
        public Matrix<TResult> Calculate<TB, TResult>(Matrix<TB> b, Func<T, TB, TResult> calc)
        {
            Checker.ArgumentNotNull(calc, 1);
            // The size is the overlap of the operands, re-read on each access: a 3x4 with a 2x5
            // gives 2x4, so no cell outside either operand is read.
            var matrix = Matrixs.Function(() => Math.Min(DimI, b.DimI), () => Math.Min(DimJ, b.DimJ),
                (i, j) => calc(this[i, j], b[i, j]), ValuesAssignType.Pipe);
            return matrix;
        }

        /// <summary>
        /// 各セルの値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <typeparam name="TB">この行列の各セルの値。</typeparam>
        /// <typeparam name="TC">この行列の各セルの値。</typeparam>
        /// <typeparam name="TResult">結果の行列の各セルの値の型。</typeparam>
        /// <param name="b">演算を行う行列。</param>
        /// <param name="c">演算を行う行列。</param>
        /// <param name="calc">計算する式。引数1, 2, 3にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Matrix{T}"/>型の値。</returns>
        public Matrix<TResult> Calculate<TB, TC, TResult>(Matrix<TB> b, Matrix<TC> c, Func<T, TB, TC, TResult> calc)
        {
            Checker.ArgumentNotNull(calc, 1);
            // Same overlap rule taken across all three operands.
            var matrix = Matrixs.Function(() => Math.Min(Math.Min(DimI, b.DimI), c.DimI), () => Math.Min(Math.Min(DimJ, b.DimJ), c.DimJ),
                (i, j) => calc(this[i, j], b[i, j], c[i, j]), ValuesAssignType.Pipe);
            return matrix;
        }

        /// <summary>
        /// 各セルの値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <param name="calc">計算する式。引数1に自身のセルの値、戻り値に結果の値が渡される。</param>
        /// <returns>計算結果が入っている<see cref="Matrix{T}"/>型の値。</returns>
        public sealed override Matrix<T> Calculate(Func<T, T> calc)
        {
            // Forwards to the generic overload with TResult = T, so the sealed override shares the
            // lazy Pipe implementation.
            return Calculate<T>(calc);
        }

        /// <summary>
        /// 各セルの値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <param name="b">演算を行う行列。</param>
        /// <param name="calc">計算する式。引数1, 2にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Matrix{T}"/>型の値。</returns>
        public sealed override Matrix<T> Calculate(Matrix<T> b, Func<T, T, T> calc)
        {
            return Calculate<T, T>(b, calc);
        }
        /// <summary>
        /// 各セルの値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <param name="b">演算を行う行列。</param>
        /// <param name="c">演算を行う行列。</param>
        /// <param name="calc">計算する式。引数1, 2, 3にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Matrix{T}"/>型の値。</returns>
        public sealed override Matrix<T> Calculate(Matrix<T> b, Matrix<T> c, Func<T, T, T, T> calc)
        {
            return Calculate<T, T, T>(b, c, calc);
        }
        /// <summary>
        /// 行列積を求める。
        /// </summary>
        /// <param name="value">右から乗算する行列。</param>
        public sealed override Matrix<T> MultiplyMatrixSquare(Matrix<T> value)
        {
            // For Matrix<T> the square product is the ordinary product, and the dimension check in
            // MultiplyMatrix still applies.
            return MultiplyMatrix(value);
        }

        /// <summary>
        /// 行列積を求める。
        /// </summary>
        /// <param name="value">左から乗算する行列。</param>
        protected sealed override Matrix<T> MultiplyMatrixSquareLeftCore(Matrix<T> value)
        {
            // Operand order is reversed: value is the left factor and this is the right.
            return value.MultiplyMatrix(this);
        }

        /// <summary>
        /// 指定した行番号の列を行列から取得する。
        /// 添え字は行列から取得した段階で0になる。
        /// </summary>
        /// <param name="i">行列内の行番号。</param>
        public Vector<T> VectorI(int i)
        {
            // Returns a vector view built by OperationInfoVector; VectorI passes true and VectorJ
            // passes false for the flag.
            var vector = OperationInfoVector<T>.Info.NewVector(this, i, true);
            return vector;
        }

        /// <summary>
        /// 指定した列番号の行を行列から取得する。
        /// 添え字は行列から取得した段階で0になる。
        /// </summary>
        /// <param name="j">行列内の列番号。</param>
        public Vector<T> VectorJ(int j)
        {
            var vector = OperationInfoVector<T>.Info.NewVector(this, j, false);
            return vector;
        }
        #endregion
    }
}
