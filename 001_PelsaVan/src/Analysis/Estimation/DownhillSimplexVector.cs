/*
 * Stores one vertex of a downhill simplex: a copy of the model function, the parameter vector
 * taken from that function, and the last cost computed for them. Costs are refreshed only by
 * UadateValue or by AssignValues with calcurate set. Otherwise Cost is whatever was last stored or
 * copied.
 */
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Data;
using PelsaVan.Numerics;

using Checker = PelsaVan.Checker;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// ダウンヒルシンプレックス法で最小を求める時のベクトルを表します。
    /// これは多次元の組を前提とし、値はコストを表します。
    /// A point is retaind with a cost value and the parameters.
    /// This is preconditioned to be multiple dimention, and value is cost.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DownhillSimplexVector<T> : PelsaVanCore.NonElement
    {
        T _cost;
        VectorAssignable<T> _parameter;
        IModelFunction<T> _function;

        internal DownhillSimplexVector(IModelFunction<T> function)
        {
            // The function is copied before its parameters are taken, and each vertex holds the
            // copy it made.
            _function = function.Copy();
            Checker.NotNull(_function);

            // The parameters come from the function itself, which must implement
            // IVector<IIOValue<T>>. The cost stays at default(T) until a calculation is run.
            _parameter = TypeInference.ReturnAs<IVector<IIOValue<T>>>(_function).ToVector();
            _cost = default(T);
        }
        internal DownhillSimplexVector(DownhillSimplexVector<T> copy)
            : this(copy._function.Copy())
        {
            // Parameter values and the cost are taken from the source without re-evaluating the
            // function.
            _parameter.Assign(copy._parameter);
            _cost = copy._cost;
        }

        internal void UadateValue()
        {
            _cost = _function.Calculate();
        }
        internal void SwapValues(DownhillSimplexVector<T> other)
        {
            // All three fields are exchanged together, so each vertex keeps its parameters paired
            // with the function they came from and the cost computed for them.
            TypeInference.Swap(ref _cost, ref other._cost);
            TypeInference.Swap(ref _parameter, ref other._parameter);
            TypeInference.Swap(ref _function, ref other._function);
        }
        internal void AssignValues(DownhillSimplexVector<T> other, bool calcurate)
        {
            _parameter.Assign(other._parameter);
            if (calcurate)
            {
                _cost = _function.Calculate();
            }
            else
            {
                // Without calcurate, the other vertex's cost is taken as is, and it matches these
                // parameters only if it was current for them.
                _cost = other.Cost;
            }
        }

        /// <summary>
        /// コスト値を取得します。
        /// </summary>
        public T Cost { get { return _cost; } }
        /// <summary>
        /// 記録値のベクトルを取得します。
        /// </summary>
        internal VectorAssignable<T> Parameters { get { return _parameter; } }
        /// <summary>
        /// フィッティング関数を取得します。
        /// </summary>
        internal IModelFunction<T> Function { get { return _function; } }

        public override string ToString()
        {
            return _function.ModelName + "Simplex";
        }

    }
}
