/*
 * Pairs a lazy source matrix with the target matrix that will receive its full result. The source
 * is either an existing matrix or a MatrixReadonly view whose Base points back to this object,
 * which is how AssignerTo finds the delegate maker behind an operation result. Setting
 * AssignedValue turns the maker into a concrete assign delegate. Assign allocates a target of the
 * source's size when none was set, then invokes that delegate.
 */
using System;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// 演算を行う行列の計算と、演算結果を代入する行列への代入式を格納するオブジェクト。
    /// </summary>
    /// <typeparam name="T">行列の各要素の型。</typeparam>
    public sealed class MatrixAssigner<T> : NonElement
    {
        #region フィールド

        /// <summary>
        /// Rebuilt from _assign_maker whenever a different target is set; null until then.
        /// </summary>
        private Func<int> _assign;
        private MatrixAssignable<T> _assigned;
        private readonly Matrix<T> _source;
        private readonly Func<MatrixAssignable<T>, Func<int>> _assign_maker;

        #endregion フィールド

        public MatrixAssigner<T> Clone()
        {
            // Shares maker and source but starts with no target, so the copy can be pointed at a
            // different matrix without affecting this one.
            return new MatrixAssigner<T>(_assign_maker, _source);
        }

        internal MatrixAssigner(Func<MatrixAssignable<T>, Func<int>> assignMaker, Matrix<T> source)
        {
            // The default maker copies the source into the target via MatrixAssignable.Assign and
            // reports the target's DimI.
            _assign_maker = assignMaker ?? (matrix => {
                Checker.ArgumentNotNull(matrix, 1);
                return () => { matrix.Assign(source); return matrix.DimI; };
            });
            _source = source;
        }

        /// <summary>
        /// <see cref="MatrixAssigner{T}"/>の新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="assignMaker">
        /// 演算の結果を代入する行列オブジェクトを引数0に指定し、演算結果を代入するデリゲートを戻り値に返す、
        /// 代入デリゲート生成デリゲート。
        /// </param>
        /// <param name="dimI"><see cref="Matrix{T}.DimI"/>。</param>
        /// <param name="dimJ"><see cref="Matrix{T}.DimJ"/>。</param>
        /// <param name="getter">
        /// 行の添え字を引数1に、列の添え字を引数2に指定した時の値。
        /// 添え字が最大値を超えている場合の引数通過時処理はそれぞれの<see cref="Matrix{T}"/>の作成クラスに依存する。
        /// </param>
        /// <param name="type">行列のデータがどの性質を保持しているか。</param>
        public MatrixAssigner(Func<MatrixAssignable<T>, Func<int>> assignMaker,
            Func<int> dimI, Func<int> dimJ, Func<int, int, T> getter, ValuesAssignType assignType, TensorTypes type)
        {
            Checker.ArgumentNotNull(assignMaker, 1);
            // Without a getter, cells cannot be computed one by one: each read runs Assign and
            // reads the target, and the type becomes Cash so NeedCash always caches such a matrix.
            if (getter == null)
            {
                getter = (i, j) => { Assign(); return AssignedValue[i, j]; };
                assignType = ValuesAssignType.Cash;
            }
            _assign_maker = assignMaker;
            _source = new MatrixReadonly(this, dimI, dimJ, getter, assignType, type);
        }

        internal Func<int> AssignFunc()
        {
            return _assign;
        }

        /// <summary>
        /// 演算を行う値を持つ<see cref="Matrix{T}"/>のインスタンスを取得する。
        /// </summary>
        public Matrix<T> SourceValue { get { return _source; } }

        /// <summary>
        /// 演算結果の代入に使用する、代入される側の行列。
        /// </summary>
        public MatrixAssignable<T> AssignedValue
        {
            get { return _assigned; }
            set
            {
                if (value == null) return;
                // The target may be smaller than the source but not larger: for a 2x3 source a 2x2
                // target passes and a 3x3 target fails.
                Checker.ArgumentTrue(value.DimI <= _source.DimI, 1);
                Checker.ArgumentTrue(value.DimJ <= _source.DimJ, 1);
                // Setting the same target again keeps the existing delegate instead of rebuilding
                // it.
                if (object.ReferenceEquals(value, _assigned)) return;
                _assigned = value;
                _assign = _assign_maker(_assigned);
            }
        }

        /// <summary>
        /// 演算結果の代入を行う。
        /// </summary>
        /// <returns>演算結果が代入された結果の行列型オブジェクト。</returns>
        public int Assign()
        {
            // The first call without a target allocates one of the source's current size; the
            // delegate's int result, the row count under the makers shown, is then returned.
            if (AssignedValue == null)
                AssignedValue = OperationInfoMatrix<T>.Info.NewMatrix(_source.DimI, _source.DimJ);
            return _assign();
        }

        /// <summary>このインスタンスの完全修飾名を含む、文字列を返します。</summary>
        /// <returns>このインスタンスの完全修飾名を含む、文字列</returns>
        public sealed override string ToString()
        {
            return _assigned == null ? "null" :
                AssignedValue.ToString();
        }

        #region サポートクラス

        /// <summary>
        /// A read-only view whose Base links back to its assigner; Matrix.AssignerTo detects this
        /// type so it can reuse the assigner's maker.
        /// </summary>
        internal class MatrixReadonly : MatrixFunction<T>, IComposite<MatrixAssigner<T>>
        {
            private readonly MatrixAssigner<T> _assigner;

            internal MatrixReadonly(MatrixAssigner<T> assigner,
                Func<int> dimI, Func<int> dimJ, Func<int, int, T> getter, ValuesAssignType assignType, TensorTypes type)
                : base(dimI, dimJ, getter, assignType, type)
            {
                this._assigner = assigner;
            }

            public MatrixAssigner<T> Base { get { return _assigner; } }
        }

        #endregion // サポートクラス
    }
}
