/*
 * Holds the best point found by a downhill simplex search and derives curvature figures from it on
 * demand. The result keeps its own simplex vertex, which Update overwrites with the best vertex
 * and re-evaluates. A Hessian matrix and a second matrix bound to it by an inverse setter are
 * allocated once in the constructor. HessianUpdate rebuilds both only when Update has cleared the
 * cached flag and a caller asks for a non-quick value.
 */
using System;
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Data;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// NelderMeadMethod での最小値の結果を表します。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DownhillSimplexResult<T> : MinimizationResultCore<T>
    {
        /// <summary>
        /// Supplies the zero cost and the gradient step sizes used whenever a Hessian or a single
        /// Hessian entry is built.
        /// </summary>
        readonly DownhillSimplexMethod<T> _owner;
        readonly DownhillSimplexVector<T> _simplex;
        readonly MatrixAssignable<T> _hessian;

        /// <summary>
        /// Cleared by Update and set once _hessian and _std_inv have been rebuilt for the current
        /// vertex.
        /// </summary>
        bool _std_updated = false;
        readonly Func<int> _std_update_02;
        readonly MatrixAssignable<T> _std_inv;
        private DownhillSimplexResult(DownhillSimplexMethod<T> owner, DownhillSimplexVector<T> simplex)
            : base(simplex.Function)
        {
            _owner = owner;
            _simplex = simplex;

            _hessian = _simplex.Function.NewMatrix();
            _std_inv = _simplex.Function.NewMatrix();

            var tmp0 = _std_inv;
            var tmp_m = _hessian;
            var tmp_m_inv = MatrixInverseMethod.QR;
            IIOVector<int> index_row, index_column;
            T coef = default(T);
            // The returned delegate refills _std_inv from _hessian using QR inversion.
            // HessianUpdate invokes it each time the Hessian is rebuilt, so both matrices must
            // keep these same instances for the life of the object.
            _std_update_02 = tmp0.InverseSetter(tmp_m, out index_row, out index_column, tmp_m_inv, coef);
        }
        internal DownhillSimplexResult(DownhillSimplexMethod<T> owner, IModelFunction<T> function)
            : this(owner, new DownhillSimplexVector<T>(function))
        {
        }
        internal DownhillSimplexResult(DownhillSimplexMethod<T> owner, DownhillSimplexResult<T> copy)
            : this(owner, new DownhillSimplexVector<T>(copy._simplex))
        {
        }

        /// <summary>
        /// 最小値を取得します。
        /// </summary>
        public override sealed T CostMin { get { return _simplex.Cost; } }
        /// <summary>
        /// ゼロのコスト値を取得します。
        /// </summary>
        public override sealed T CostZero { get { return _owner._cost_zero; } }
        /// <summary>
        /// 結果を新しく設定します。
        /// </summary>
        /// <param name="bestSimplex"></param>
        internal void Update(DownhillSimplexVector<T> bestSimplex)
        {
            // Copies the parameters and recomputes the cost through this result's own function
            // rather than taking bestSimplex's cost. Clearing the flag makes the next non-quick
            // request rebuild both matrices.
            _simplex.AssignValues(bestSimplex, true);
            _std_updated = false;
        }
        /// <summary>
        /// 記録値パラメータの標準誤差を求めます。
        /// </summary>
        /// <returns></returns>
        public override sealed T StandardError(int i, bool quick = false)
        {
            // A non-quick call rebuilds the matrices when they are stale, and the diagonal entry
            // of _std_inv for parameter i is then read.
            HessianUpdate(quick);
            // The cost is a negative log-likelihood, so the inverse Hessian is the covariance and
            // the standard error is the root of its diagonal entry.
            var answer = OperationInfo.Func<T>.Sqrt(_std_inv[i, i]);
            return answer;
        }

        /// <summary>
        /// 対角成分近似ヘシアンを求めます。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [EstimationResult(Index = 50, ExpOutput = true)]
        public T HessianDiagonalValue(int index, bool quick = true)
        {
            // When the matrices are stale and quick is set (the default here), only this one
            // diagonal entry is computed from the current cost instead of the whole matrix, and
            // nothing is cached.
            if (!HessianUpdate(quick))
            {
                T tmp = _simplex.Function.MakeHessianValue(index, _owner.EpsilonForGradientMul, _owner.EpsilonForGradientAdd, _simplex.Cost);
                return tmp;
            }

            return _hessian[index, index];
        }
        /// <summary>
        /// Returns true when _hessian and _std_inv are current. With quick set and the cache stale,
        /// it returns false without computing anything, and the caller chooses the fallback.
        /// </summary>
        bool HessianUpdate(bool quick)
        {
            if (!_std_updated)
            {
                if (quick) { return false; }
                // The Hessian is built before the inverse delegate runs, because that delegate
                // reads _hessian.
                _simplex.Function.MakeHessianMatrix(_hessian, _owner.EpsilonForGradientMul, _owner.EpsilonForGradientAdd);

                _std_update_02.Invoke();

                _std_updated = true;
            }
            return true;
        }
        /// <summary>
        /// ヘシアンを求めます。
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        [EstimationResult(Index = 48, ExpOutput = true)]
        public T HessianValue(int i, int j, bool quick)
        {
            // A quick request on a stale cache yields zero rather than triggering the full Hessian
            // build.
            if (!HessianUpdate(quick)) { return OperationInfo.ConstInt<T>(0); }
            return _hessian[i, j];
        }

        public override sealed IModelFunction<T> Copy()
        {
            // The copy gets a new simplex vector built from this one's, along with freshly
            // allocated matrices that have not yet been computed.
            var tmp = new DownhillSimplexResult<T>(_owner, this);
            return tmp;
        }
        public override string ToString()
        {
            return _owner + "Result";
        }
    }
}
