/*
 * Minimizes a model function with a downhill simplex search over Dim+1 vertices, each a
 * DownhillSimplexVector that holds a parameter vector and its cost. Callers first set up the
 * vertices through one of the initial-value methods, which evaluate and sort them. They then call
 * UpdateResult, which runs CalculationCount rounds of reflect, expand, contract or shrink steps.
 * Two scratch vectors, _new and _mirror, hold candidate points between evaluations, and each round
 * re-sorts the vertices by cost through this object's own comparer. The result object is refreshed
 * from vertex 0 after each initialization and after each run.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics;

#endregion

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// 
    /// <para>[ 多次元単体法 ] 種類 : [数値計算の手法]</para>
    /// <para>指定された関数の最小値の推定に使用されます</para>
    /// <para>型引数 'T' は <see cref="ValueInfo.Information&lt; T&gt;()"/> プロパティで四則演算ができる必要があります</para>
    /// </summary>
    public class DownhillSimplexMethod<T> : NonElement, IMinimizationMethod<T>, IComparer<DownhillSimplexVector<T>>
{

    internal readonly IComparer<T> _t_comparer;
    internal readonly Func<T, T, T> _add;
    internal readonly Func<T, T, T> _mul;
    internal readonly Func<T, T, T> _sub;
    internal readonly Func<T, T, T> _div;

    internal readonly T _x_n;
    internal readonly T _cost_zero;
    internal readonly T _two;

    internal readonly T _one;
    internal readonly T _zero;

    private T _lambda_1, _lambda_2;
    private T _lambda_1_sub, _lambda_2_sub;

    private T _epsilon_mul, _epsilon_add;
    private int _calculation_count;

    private readonly DownhillSimplexVector<T> _new;
    private readonly DownhillSimplexVector<T> _mirror;
    private readonly DownhillSimplexVector<T>[] _simplex_list;
    internal readonly DownhillSimplexResult<T> _result;

    /// <summary>
    /// Orders vertices by cost alone, so sorting with this comparer puts the lowest-cost vertex at
    /// index 0 and the highest at the end. UpdateResult and the initializers rely on that order.
    /// </summary>
    int IComparer<DownhillSimplexVector<T>>.Compare(DownhillSimplexVector<T> x, DownhillSimplexVector<T> y)
    {
        return _t_comparer.Compare(x.Cost, y.Cost);
    }

    /// <summary>
    /// 操作用のパラメータλ１を取得又は設定します
    /// </summary>
    public T ParameterLambda1
    {
        get { return _lambda_1; }
        set
        {
            // Only values strictly between zero and one are accepted; anything else is dropped
            // silently and the old value stays. The paired _sub value is recomputed on every
            // accepted change.
            if (_t_comparer.Compare(_zero, value) < 0 && _t_comparer.Compare(value, _one) < 0)
            {
                _lambda_1 = value;
                _lambda_1_sub = _sub(_one, _lambda_1);
            }
        }
    }

    /// <summary>
    /// 操作用のパラメータλ２を取得又は設定します
    /// </summary>
    public T ParameterLambda2
    {
        get { return _lambda_2; }
        set
        {
            // Only values greater than one are accepted; others are ignored. The paired 1 - λ2 is
            // negative, for example -1 for the default of 2, and weights the worst vertex when
            // expanding.
            if (_t_comparer.Compare(_one, value) < 0)
            {
                _lambda_2 = value;
                _lambda_2_sub = _sub(_one, _lambda_2);
            }
        }
    }

    /// <summary>
    /// 勾配計算時に使用乗数値εを取得又は設定します
    /// </summary>
    public T EpsilonForGradientMul
    {
        get { return _epsilon_mul; }
        set
        {
            // Only values strictly between zero and one are accepted.
            if (_t_comparer.Compare(_zero, value) < 0 && _t_comparer.Compare(value, _one) < 0)
            {
                _epsilon_mul = value;
            }
        }
    }

    /// <summary>
    /// 勾配計算時に使用加値εを取得又は設定します
    /// </summary>
    public T EpsilonForGradientAdd
    {
        get { return _epsilon_add; }
        set
        {
            // Uses the same open-interval rule as the multiplier: values outside (0, 1) leave the
            // current value unchanged.
            if (_t_comparer.Compare(_zero, value) < 0 && _t_comparer.Compare(value, _one) < 0)
            {
                _epsilon_add = value;
            }
        }
    }

    /// <summary>
    /// 行列の判定に使用する許容誤差εを取得します
    /// </summary>
    public T Epshilon
    {
        // Converted from a constant on the non-generic DownhillSimplexMethod class on every read;
        // there is no setter.
        get { return OperationInfo.ConstReal<T>(DownhillSimplexMethod.__calc_epshilon); }
    }

    /// <summary>
    /// 計算の回数を取得又は設定します
    /// </summary>
    public int CalculationCount
    {
        get { return _calculation_count; }
        // Values below 1 are raised to 1, so UpdateResult always runs at least one round.
        set { _calculation_count = value.LimitMin(1); }
    }



    /// <summary>
    /// Exposes the scratch vector _new, whose contents are overwritten by every initializer attempt
    /// and every UpdateResult round.
    /// </summary>
    internal           DownhillSimplexVector<T> Cash { get { return _new; } }

    internal DownhillSimplexVector<T> Simplex(int index)
    {
        return _simplex_list[index];
    }

    /// <summary>
    /// Equals Dim + 1, the vertex count built by the public constructor and kept by the copy
    /// constructor.
    /// </summary>
    internal int SimplexDim
    {
        get { return _simplex_list.Length; }
    }

    /// <summary>
    /// 演算の結果を表す <see cref="IMinimizationResult&lt; T&gt;"/> を取得します
    /// </summary>
    public IMinimizationResult<T> Result
    {
        get { return _result; }
    }

    /// <summary>
    /// 現在の <see cref="IMinimizationMethod&lt; T&gt;"/> オブジェクトの完全コピーを生成します
    /// </summary>
    /// <returns>現在の <see cref="IMinimizationMethod&lt;T&gt;"/> オブジェクトの完全コピーを表わす <see cref="IMinimizationMethod&lt;T&gt;"/> オブジェクト</returns>
    public IMinimizationMethod<T> Copy()
    {
        // The copy starts from the current vertices, scratch vectors, tuning values and result
        // rather than from the constructor defaults.
        return new DownhillSimplexMethod<T>(this);
    }

    #region Coding
    /// <summary>
    /// 指定されたオブジェクトの値をコピーして <see cref="DownhillSimplexMethod&lt; T&gt;"/> クラスの
    /// 新しいインスタンスを初期化します
    /// </summary>
    private DownhillSimplexMethod(DownhillSimplexMethod<T> copy)
    {
        // The arithmetic delegates and constants come from OperationInfo for T, not from the copy;
        // only the state further down is taken from it.
        _t_comparer = OperationInfo.Info<T>();
        _add = OperationInfo.Func<T>.Add;
        _mul = OperationInfo.Func<T>.Multiply;
        _sub = OperationInfo.Func<T>.Subtract;
        _div = OperationInfo.Func<T>.Divide;
        _two = OperationInfo.ConstInt<T>(2);

        _one = OperationInfo.One<T>();
        _zero = OperationInfo.Zero<T>();

        // The tuned lambda, epsilon and count values are taken from the copy.
        Checker.ArgumentNotNull(copy, 1, null);
        _lambda_1 = copy._lambda_1;
        _lambda_2 = copy._lambda_2;

        _lambda_1_sub = copy._lambda_1_sub;
        _lambda_2_sub = copy._lambda_2_sub;

        _epsilon_mul = copy._epsilon_mul;
        _epsilon_add = copy._epsilon_add;

        _calculation_count = copy._calculation_count;

        _x_n = copy._x_n;
        _cost_zero = copy._cost_zero;

        // Each vector is rebuilt through DownhillSimplexVector's copy constructor, and the result
        // is re-created bound to the new instance, so the two methods hold separate vector
        // objects.
        _new = new DownhillSimplexVector<T>(copy._new);
        _mirror = new DownhillSimplexVector<T>(copy._mirror);

        _simplex_list = copy._simplex_list.Select(smp => new DownhillSimplexVector<T>(smp)).ToArray();
        _result = new DownhillSimplexResult<T>(this, copy._result);
    }

    /// <summary>
    /// 指定されたオブジェクトを使用して <see cref="DownhillSimplexMethod&lt; T&gt;"/> クラスの
    /// 新しいインスタンスを初期化します
    /// </summary>
    /// <param name="function">初期値を取得する関数</param>
    public DownhillSimplexMethod(IModelFunction<T> function)
    {
        _t_comparer = OperationInfo.Info<T>();
        _add = OperationInfo.Func<T>.Add;
        _mul = OperationInfo.Func<T>.Multiply;
        _sub = OperationInfo.Func<T>.Subtract;
        _div = OperationInfo.Func<T>.Divide;
        _two = OperationInfo.ConstInt<T>(2);

        _one = OperationInfo.One<T>();
        _zero = OperationInfo.Zero<T>();

        // Each _sub default equals one minus its lambda (1 - 0.4 = 0.6 and 1 - 2 = -1). The
        // property setters keep that pairing whenever a new lambda is accepted.
        _lambda_1 = OperationInfo.ConstReal<T>(0.4);
        _lambda_2 = OperationInfo.ConstReal<T>(2);

        _lambda_1_sub = OperationInfo.ConstReal<T>(0.6);
        _lambda_2_sub = OperationInfo.ConstReal<T>(-1);

        _epsilon_mul = OperationInfo.ConstReal<T>(0.001);
        _epsilon_add = OperationInfo.ConstReal<T>(0.001);

        _calculation_count = 100;

        Checker.ArgumentNotNull(function, 1, null);

        // The simplex holds Dim+1 vertices. The centroid of all but the worst divides by Dim.
        _x_n = OperationInfo.ConstInt<T>(function.Dim);

        _new = new DownhillSimplexVector<T>(function);
        // The cost at the all-zero parameter vector is evaluated once and kept as CostZero.
        _new.Function.Assign(_zero.Cash().Repeat(function.Dim).ToVectorCopy());
        _new.UadateValue();
        _cost_zero = _new.Cost;

        _mirror = new DownhillSimplexVector<T>(function);
        // Creates one vertex per parameter plus one. Their costs are not evaluated here; the
        // UpdateInitialValues overloads evaluate and sort them.
        _simplex_list = Enumerable.Range(0, function.Dim + 1)
                                   .Select((_) => new DownhillSimplexVector<T>(function))
                                   .ToArray();
        _result = new DownhillSimplexResult<T>(this, function);
    }
    #endregion

    /// <summary>
    /// 関数の引数を表すベクトルを取得します
    /// </summary>
    /// <param name="index">取得するベクトルのインデックス</param>
    /// <returns>取得したベクトル</returns>
    public Vector<T> this[int index]
    {
        // Indexes follow the order of the last sort, so index 0 is the lowest-cost vertex as of
        // that sort.
        get { return _simplex_list[index].Parameters; }
    }

    /// <summary>
    /// 引数と関連したコストを取得します
    /// </summary>
    /// <param name="index">取得するベクトルのインデックス</param>
    /// <returns>引数と関連したコスト</returns>
    public T Cost(int index)
    {
        return _simplex_list[index].Cost;
    }

    /// <summary>
    /// 推定した引数の標準偏差を取得します
    /// </summary>
    /// <param name="index">取得する標準偏差のインデックス</param>
    /// <returns>推定した引数の標準偏差</returns>
    public T EstimatedStandardDivision(int index)
    {
        // Takes the square root of the variance of one parameter across all Dim+1 vertices. It
        // measures how far the simplex still spreads along that axis, and it falls toward zero as
        // the vertices converge.
        var div = OperationInfo.Func<T>.Sqrt(_simplex_list
                                                .Select((s) => s.Parameters[index])
                                                    .Variance());

        return div;
    }

    #region UpdateInitialValues
    /// <summary>
    /// 現在のインスタンスの初期値を更新します
    /// </summary>
    /// <remarks>手動で初期値を更新する場合はこのメソッドを使用します</remarks>
    public void UpdateInitialValues()
    {
        // Re-evaluates every vertex's cost, then sorts so the lowest cost comes first before it is
        // published.
        for (int i = 0; i < _simplex_list.Length; i++)
        {
            _simplex_list[i].UadateValue();
        }
        _simplex_list.Sort(this);
        _result.Update(_simplex_list[0]);
    }

    /// <summary>
    /// 指定したメソッドを使用してこのインスタンスの初期値を更新します
    /// </summary>
    /// <param name="initializer">初期化の操作を行うメソッド</param>
    /// <param name="assignAllower">
    /// 初期値を割り当てを許可するメソッド
    /// <para>指定した場合</para>
    /// <para>	メソッドを通過した初期値のみ採用し</para>
    /// <para>	<paramref name="assignTryCount" /> で指定した回数分が限界回数となります</para>
    /// <para>指定しない（省略もしくは null）場合</para>
    /// <para>	全ての初期化を採用します</para>
    /// </param>
    /// <param name="assignTryCount">
    /// <para>割り当てを試みる回数</para>
    /// <para>値が 1 より小さい場合は 1 として扱われます</para>
    /// </param>
    /// <returns>
    /// <para>初期値を一つでも割り当てられた場合は true</para>
    /// <para>それ以外の場合は false</para>
    /// </returns>
    public bool UpdateInitialValues(Predicate<VectorAssignable<T>, int> initializer, 
                                    Predicate<T, T> assignAllower = null,
                                    int assignTryCount = 1)
    {
        Checker.ArgumentNotNull(initializer, 1, null);

        bool assigned = false;
        assignTryCount = assignTryCount.LimitMin(1);

        for (int i = 0; i < _simplex_list.Length; i++)
        {
            for (int count = 0; count < assignTryCount; count++)
            {
                // Each attempt restarts from the vertex's current values, so a rejected candidate
                // never carries over into the next attempt.
                _new.AssignValues(_simplex_list[i], false);

                // The initializer edits the scratch parameters for vertex i. If it returns false,
                // the attempt is skipped without evaluation, but it still counts toward
                // assignTryCount.
                if (initializer(_new.Parameters, i))
                {
                    _new.UadateValue();

                    // The allower receives the vertex's current cost first and the candidate's
                    // cost second; for example, (old, cand) => cand < old keeps only improvements.
                    // With no allower, every evaluated candidate is accepted.
                    if (assignAllower == null || assignAllower(_simplex_list[i].Cost, _new.Cost))
                    {
                        // The first accepted candidate replaces the vertex and ends its attempts.
                        // A vertex with no accepted candidate keeps its old values and cost.
                        _simplex_list[i].AssignValues(_new, false);
                        assigned = true;
                        break;
                    }
                }
            }
        }

        // Sorting happens even when nothing was assigned, so the result always reflects the
        // current lowest-cost vertex.
        _simplex_list.Sort(this);
        _result.Update(_simplex_list[0]);
        return assigned;
    }

    /// <summary>
    /// 指定した初期値生成式を使用してこのインスタンスの初期値を更新します
    /// </summary>
    /// <param name="valuesMaker">初期値を返す式</param>
    public void UpdateAllValues(Func<int, T> valuesMaker)
    {
        Checker.ArgumentNotNull(valuesMaker, 1, null);

        // Builds one point from valuesMaker(parameter index) and evaluates it once.
        for (int i = 0; i < _new.Parameters.Dim; i++)
        {
            _new.Parameters[i] = valuesMaker(i);
        }

        _new.UadateValue();

        // Every vertex receives the same point and cost, so no sort is needed and
        // EstimatedStandardDivision is zero for every index.
        for (int i = 0; i < _simplex_list.Length; i++)
        {
            _simplex_list[i].AssignValues(_new, false);
        }

        _result.Update(_simplex_list[0]);
    }
    #endregion

    /// <summary>
    /// 関数の引数を推定し結果を取得可能状態にします
    /// </summary>
    /// <returns>常に false</returns>
    public bool UpdateResult()
    {
        // Index of the worst vertex after sorting; i_l - 1 is the second worst.
        int i_l = _simplex_list.Length - 1;
        // dim is the number of parameters per vertex and i_l is the vertex count minus one; both
        // equal the model's Dim.
        int dim = _mirror.Parameters.Dim;

        for (int i = 0; i < _calculation_count; i++)
        {
            // コストの小さい順に順序付けます
            _simplex_list
                .Sort(this)
                ;


            // _mirror is reset to zero and then accumulates the sum of every vertex except the
            // worst. The next loop turns that sum into the centroid by dividing by _x_n.
            for (int k = 0; k < dim; k++)
            {
                _mirror.Parameters[k] = _zero;
            }
            for (int k = 0; k < i_l; k++)
            {
                for (int j = 0; j < dim; j++)
                {
                    _mirror.Parameters[j] = _add(_mirror.Parameters[j], 
                                                 _simplex_list[k].Parameters[j]);
                }
            }
            // Reflection of the worst vertex: 2*mean(other vertices) - worst. For example, with a
            // mean of 3 and worst at 5, the mirror point is 1.
            for (int j = 0; j < dim; j++)
            {
                _mirror.Parameters[j] = _sub(
                                            _mul(
                                                _div(_mirror.Parameters[j], _x_n), 
                                                _two), 
                                        _simplex_list[i_l].Parameters[j]);
            }

            _mirror.UadateValue();

            // The reflection did not beat the worst vertex, so contract to λ1·mirror +
            // (1−λ1)·worst, a point between them. With λ1 = 0.4, mirror 1 and worst 5, this gives
            // 0.4 + 3 = 3.4.
            if (_t_comparer.Compare(_mirror.Cost, _simplex_list[i_l].Cost) >= 0)
            {
                for (int k = 0; k < dim; k++)
                {
                    _new.Parameters[k] = _add(
                                           _mul(_lambda_1, _mirror.Parameters[k]),
                                           _mul(_lambda_1_sub, _simplex_list[i_l].Parameters[k]));
                }

                _new.UadateValue();

            }
            else
            {
                // The reflection beat the worst vertex, so try expanding to λ2·mirror +
                // (1−λ2)·worst. With λ2 = 2, mirror 1 and worst 5, this gives 2 - 5 = -3, twice as
                // far from the worst vertex as the mirror point.
                for (int k = 0; k < dim; k++)
                {
                    _new.Parameters[k] = _add(
                                           _mul(_lambda_2, _mirror.Parameters[k]),
                                           _mul(_lambda_2_sub, _simplex_list[i_l].Parameters[k]));
                }

                _new.UadateValue();

                // Keeps the plain reflection instead of the expansion in two cases. The first is
                // when the mirror cost is no lower than (best − (1−λ2)·worst)/λ2, which for λ2 = 2
                // is the midpoint of best and worst cost (best 1 and worst 9 give 5). The second
                // is when the expanded point costs more than the worst vertex. The swap places the
                // mirror's values in _new.
                if (_t_comparer.Compare(_mirror.Cost, _div(_sub(_simplex_list[0].Cost,
                                                              _mul(_lambda_2_sub, _simplex_list[i_l].Cost)
                                                              ), _lambda_2)) >= 0 ||
                    _t_comparer.Compare(_new.Cost, _simplex_list[i_l].Cost) > 0)
                {
                        _new.SwapValues(_mirror);
                }
            }

            // A candidate no better than the second-worst vertex is discarded, and every vertex
            // except the best is pulled halfway toward the best and re-evaluated. Otherwise the
            // candidate takes the worst slot. This needs at least two vertices, since i_l - 1 is
            // used as an index.
            if (_t_comparer.Compare(_new.Cost, _simplex_list[i_l - 1].Cost) >= 0)
            {
                for (int k = 1; k < _simplex_list.Length; k++)
                {
                    for (int j = 0; j < dim; j++)
                    {
                        // Halves the distance to the best vertex: a coordinate of 6 with the best
                        // at 2 moves to 4.
                        _simplex_list[k].Parameters[j] = _div( 
                                                            _add(_simplex_list[k].Parameters[j],
                                                                 _simplex_list[0].Parameters[j]),
                                                         _two);
                    }
                    _simplex_list[k].UadateValue();
                }
            }
            else
            {
                // Swapping puts the candidate into the worst slot. _new receives the old worst
                // values, which the next round overwrites before use.
                _new.SwapValues(_simplex_list[i_l]);
            }
        }
        // Publishes the vertex at index 0 after the final round.
        _result.Update(_simplex_list[0]);
        return false;
    }

    /// <summary>
    /// このオブジェクトを表す文字列を返します
    /// </summary>
    /// <returns>このオブジェクトを表す文字列</returns>
    public override string ToString()
    {
        // The text is the type name, a space, and the model name of vertex 0's function.
        string result = this.ToTypeString() + "\u0020" +
                        _simplex_list[0].Function.ModelName;

        return result;
    }
}
}
