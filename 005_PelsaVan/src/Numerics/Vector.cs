using System;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// ベクトル。ベクトルに対する演算と分割を行う抽象クラス。
    /// </summary>
    /// <typeparam name="T">ベクトルの各要素の値の型。</typeparam>
    [Serializable]
    public abstract class Vector<T> : NumbersOperator<Vector<T>, T>, IVector<T>
    {
        /// <summary>
        /// Holds the constructor flags with FastIndexer always added.
        /// </summary>
        private readonly TensorTypes _type;

        /// <summary>
        /// ベクトルの次数を取得する。
        /// </summary>
        public abstract int Dim { get; }

        protected abstract T GetItemCore(int i);

        /// <summary>
        /// ベクトルを行列に転置変換する。
        /// </summary>
        /// <param name="value">変換するベクトル。</param>
        public static Matrix<T> operator ~(Vector<T> value)
        {
            // ToMatrix(false) places the elements along the other axis from the implicit
            // conversion, which passes the default of true.
            var matrix = value.ToMatrix(false);
            return matrix;
        }

        /// <summary>
        /// <see cref="Vector{T}"/>の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="type">ベクトルのデータがどの性質を保持しているか。</param>
        protected Vector(TensorTypes type)
        {
            this._type = type | TensorTypes.FastIndexer;
        }

        /// <summary>
        /// ベクトルのデータがどの性質を保持しているか。取得する。
        /// </summary>
        public TensorTypes Type
        {
            get { return _type; }
        }

        /// <summary>
        /// ベクトルそれ自身を表す<see cref="Vector{T}"/>型のオブジェクトを取得する。
        /// </summary>
        public sealed override Vector<T> Cast
        {
            get { return this; }
        }

        /// <summary>
        /// インデックスから値を取得する。
        /// </summary>
        /// <param name="index">要素のインデックス。</param>
        /// <returns>指定したインデックスにある値を返す。</returns>
        public T this[int index]
        {
            get { return GetItemCore(index); }
        }

        /// <summary>
        /// ベクトルの内積をする式のデリゲートを連ねて取得する。
        /// </summary>
        /// <param name="value">乗算するベクトル。</param>
        /// <returns>内部で作成した演算の式を返す。</returns>
        public virtual Func<T> FuncMultiplyDeterminal(Vector<T> value)
        {
            // The delegate keeps both vectors and reads their current values each time it is
            // invoked.
            return () => MatrixCalculator.Multiply(this, value, OperationInfo.Info<T>());
        }

        /// <summary>
        /// ベクトルの内積をする。
        /// </summary>
        /// <param name="value">乗算するベクトル。</param>
        /// <returns>計算後の値。</returns>
        public T MultiplyDeterminal(Vector<T> value)
        {
            Checker.ArgumentNotNull(value, 1);
            // Inner product needs equal lengths; Calculate instead truncates to the shorter
            // length.
            Checker.ArgumentTrue(Dim == value.Dim);
            return FuncMultiplyDeterminal(value)();
        }

        /// <summary>
        /// 各要素の値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <typeparam name="TResult">結果のベクトルの各要素の値の型。</typeparam>
        /// <param name="calc">計算する式。引数1に自身の要素の値、戻り値に結果の値が渡される。</param>
        /// <returns>計算結果が入っている<see cref="Vector{T}"/>型の値。</returns>
        public Vector<TResult> Calculate<TResult>(Func<T, TResult> calc)
        {
            // The result is a lazy view; calc runs on every element read and is not null-checked.
            var vector = Matrixs.Function(() => Dim,
                i => calc(this[i]));
            return vector;
        }

        /// <summary>
        /// 各要素の値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <typeparam name="TB">この行列の各要素の値。</typeparam>
        /// <typeparam name="TResult">結果のベクトルの各要素の値の型。</typeparam>
        /// <param name="b">演算を行う行列。</param>
        /// <param name="calc">計算する式。引数1, 2にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Vector{T}"/>型の値。</returns>
        public Vector<TResult> Calculate<TB, TResult>(Vector<TB> b, Func<T, TB, TResult> calc)
        {
            var vector = Matrixs.Function(() => Math.Min(Dim, b.Dim),
                i => calc(this[i], b[i]));
            return vector;
        }

        /// <summary>
        /// 各要素の値を指定した式で計算し、結果を行列で返す。
        /// </summary>
        /// <typeparam name="TB">この行列の各要素の値。</typeparam>
        /// <typeparam name="TC">この行列の各要素の値。</typeparam>
        /// <typeparam name="TResult">結果のベクトルの各要素の値の型。</typeparam>
        /// <param name="b">演算を行う行列。</param>
        /// <param name="c">演算を行う行列。</param>
        /// <param name="calc">計算する式。引数1, 2, 3にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Vector{T}"/>型の値。</returns>
        public Vector<TResult> Calculate<TB, TC, TResult>(Vector<TB> b, Vector<TC> c, Func<T, TB, TC, TResult> calc)
        {
            var vector = Matrixs.Function(() => Math.Min(Math.Min(Dim, b.Dim), c.Dim),
                i => calc(this[i], b[i], c[i]));
            return vector;
        }

        /// <summary>
        /// ベクトルの角要素別に、指定した式の計算を行い、結果の新しいベクトルを得る。
        /// </summary>
        /// <param name="calc">計算する式。引数1に自身の要素の値、戻り値に結果の値が渡される。</param>
        /// <returns>計算結果が入っている<see cref="Vector{T}"/>型の値。</returns>
        public sealed override Vector<T> Calculate(Func<T, T> calc)
        {
            return Calculate<T>(calc);
        }

        /// <summary>
        /// ベクトルの角要素別に、指定した式の計算を行い、結果の新しいベクトルを得る。
        /// </summary>
        /// <param name="b">演算を行うベクトル。</param>
        /// <param name="calc">計算する式。引数1, 2にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Vector{T}"/>型の値。</returns>
        public sealed override Vector<T> Calculate(Vector<T> b, Func<T, T, T> calc)
        {
            return Calculate<T, T>(b, calc);
        }

        /// <summary>
        /// ベクトルの角要素別に、指定した式の計算を行い、結果の新しいベクトルを得る。
        /// </summary>
        /// <param name="b">演算を行うベクトル。</param>
        /// <param name="c">演算を行うベクトル。</param>
        /// <param name="calc">計算する式。引数1, 2, 3にそれぞれの行列の値が渡され、戻り値は結果の値として出力される。</param>
        /// <returns>計算結果が入っている<see cref="Vector{T}"/>型の値。</returns>
        public sealed override Vector<T> Calculate(Vector<T> b, Vector<T> c, Func<T, T, T, T> calc)
        {
            return Calculate<T, T, T>(b, c, calc);
        }

        /// <summary>
        /// ベクトル形式の値を行列形式の値に変換する。
        /// </summary>
        /// <param name="dimToDimI">次元をDimIベクトルとするなら true。Dimベクトルならfalse。</param>
        /// <returns>変換後の<see cref="Matrix{T}"/>型の値。</returns>
        public virtual Matrix<T> ToMatrix(bool dimToDimI = true)
        {
            var matrix = OperationInfoMatrix<T>.Info.NewMatrix(this, dimToDimI);
            return matrix;
        }

        /// <summary>
        /// このベクトルと特定のベクトルとの初期値の大きさを比較する。
        /// 0は必要条件の時のみ使用する。
        /// </summary>
        /// <param name="other">比較するベクトル。</param>
        protected virtual int CompareToPrior(Vector<T> other)
        {
            // Returning 0 means no prior ordering, so CompareTo falls through to an
            // element-by-element comparison.
            return 0;
        }

        /// <summary>
        /// ベクトルのハッシュコードを取得する。
        /// 0は必要条件の時のみ使用する。
        /// </summary>
        protected virtual int GetHashCodeCore()
        {
            return 0;
        }

        /// <summary>
        /// このベクトルと<paramref name="other"/>を比較して、並び順が前後どちらかを判別する。
        /// <para>大きい値を持つと判断した場合は 1 を返す。</para>
        /// <para>等しい値を持っていると判断した場合は 0 を返す。</para>
        /// <para>小さい値を持つと判断した場合は -1 を返す。</para>
        /// </summary>
        /// <param name="other">比較の対象。</param>
        public sealed override int CompareTo(Vector<T> other)
        {
            // Null sorts before every vector.
            if (other == null) return 1;
            int num;
            // Length dominates: any shorter vector orders first. The result is the length
            // difference, not just -1 or 1, e.g. lengths 2 and 5 give -3.
            if ((num = Dim - other.Dim) != 0)
                return num;
            // A subclass ordering is checked before elements, so it takes priority over element
            // values.
            if ((num = CompareToPrior(other)) != 0)
                return num;
            var func = OperationInfo.Info<T>();
            for (int i = 0; i < Dim; i++)
                if ((num = func.Compare(this[i], other[i])) != 0)
                    return num;
            return 0;
        }

        /// <summary>ベクトルのハッシュコードを計算する。</summary>
        /// <returns>このインスタンスのハッシュコード。 32 ビット符号付き整数値。</returns>
        public sealed override int GetHashCode()
        {
            // With the default core of 0, vectors of the same length share a hash code, and
            // element values never affect it.
            return GetHashCodeCore() ^ Dim.GetHashCode();
        }
        public override string ToString()
        {
            return "Dim = " + Dim;
        }

        #region インターフェイスの実装
        /// <summary>
        /// 要素のインデックスを列挙する。
        /// </summary>
        public System.Collections.Generic.IEnumerable<int> Indexes
        {
            get { return this.IndexesCore(); }
        }

        /// <summary>
        /// 列挙子を返す。
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.GetEnumeratorCore();
        }

        /// <summary>
        /// 列挙子を返す。
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            return this.GetEnumeratorCore();
        }
        #endregion
    }
}
