/*
 * Builds, from a model scheme and candidate data vectors, the cached data values and
 * parameter–data pairs a model function evaluates, and gives a default additive calculation over
 * them. The public constructor turns the candidates into a value factory. The private constructor
 * first lets the base class bind the scheme's parameters to an array. It then creates cached
 * values for every coefficient target, used data head and non-scheme head, and pairs each
 * coefficient parameter with its matching cached values. SetIndex forwards a row position to every
 * cached value, and Calculate reads the current values of the type-T items.
 */
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>モデル関数の計算で使用するデータと関係の基底クラスです。</summary>
    /// <typeparam name="T">パラメータの型引数。</typeparam>
    public abstract partial class ModelData<T> : ModelParameterValuesArray<T>, IModelFunction<T>
    {
        #region fields

        /// <summary>モデルのスキーマ。</summary>
        private readonly ModelScheme _scheme;
        /// <summary>スキーマで使用していないアイテムのヘッドセット。</summary>
        private readonly DataHeadSet _non_scheme;
        /// <summary>このモデルで使用しているデータ ベクトルの値のヘッドセット。</summary>
        private readonly DataHeadSet<ModelValueCashed> _cashed_values;
        /// <summary>このモデルのスキーマで使用していないデータの値のヘッドセット。</summary>
        private readonly DataHeadSet<IDataValue<T>> _non_scheme_values;
        /// <summary>このクラスが指定型式で実行してよい計算対象データ値のヘッドセット。</summary>
        private readonly DataHeadSet<IDataValue<T>> _calc_cashed_values;
        /// <summary>このクラスによって処理されるダミー パラメータの列挙。</summary>
        private readonly ReadOnlyCollection<IModelParameterValue<T>> _param_dummys;
        /// <summary>このクラスによって処理される係数パラメータとデータの値の値の組みの列挙。</summary>
        private readonly ReadOnlyCollection<ModelParameterValueDataPair<T>> _param_pairs;
        /// <summary>このクラスによって指定の計算方法で処理される係数パラメータと計算対象データの値の値の組みの列挙。</summary>
        private readonly ReadOnlyCollection<ModelParameterValueDataPair<T, T>> _param_calc_pairs;
        /// <summary>このクラスが保持しているデータで試行できる最大のデータ数。</summary>
        private readonly int _data_count;

        #endregion

        /// <summary>モデルのスキーマを取得します。</summary>
        public ModelScheme Scheme
        {
            get { return _scheme; }
        }

        /// <summary>モデルの名前を取得します。</summary>
        public string ModelName
        {
            get { return _scheme.ModelName; }
        }

        /// <summary>スキーマで使用していないアイテムのヘッドセットを取得します。</summary>
        public DataHeadSet NonSchemeHeads
        {
            get { return _non_scheme; }
        }

        /// <summary>このモデルで使用しているデータ ベクトルの値のヘッドセットを取得します。</summary>
        public DataHeadSetCore CashedValues
        {
            get { return _cashed_values; }
        }

        /// <summary>このモデルのスキーマで使用していないデータの値のヘッドセットを取得します。</summary>
        public DataHeadSet<IDataValue<T>> CalculationTypeNonSchemeValues
        {
            get { return _non_scheme_values; }
        }

        /// <summary>このモデルが指定型式で実行してよい計算対象データ値のヘッドセットを取得します。</summary>
        public DataHeadSet<IDataValue<T>> CalculationTypeCashedValues
        {
            get { return _calc_cashed_values; }
        }

        /// <summary>このモデルによって処理されるダミー パラメータの列挙を取得します。</summary>
        public ReadOnlyCollection<IModelParameterValue<T>> DummyParameters
        {
            get { return _param_dummys; }
        }

        /// <summary>このモデルによって処理される係数パラメータとデータの値の値の組みの列挙を取得します。</summary>
        public ReadOnlyCollection<ModelParameterValueDataPair<T>> ParameterPairs
        {
            get { return _param_pairs; }
        }

        /// <summary>このモデルによって指定の計算方法で処理される係数パラメータと計算対象データの値の値の組みの列挙を取得します。</summary>
        public ReadOnlyCollection<ModelParameterValueDataPair<T, T>> ParameterCalculationTypePairs
        {
            get { return _param_calc_pairs; }
        }

        #region constructor

        /// <summary>ModelData クラスのインスタンスをコピー コンストラクタを使用して初期化します。<paramref name="copy"/> は参照されません。</summary>
        /// <param name="copy">データのコピーを作成する元のインスタンス。</param>
        /// <exception cref="ArgumentNullException"><paramref name="copy"/> が null です。</exception>
        protected ModelData(ModelData<T> copy) : this(copy.Candicates().ToArray(), copy.Scheme, copy.NonSchemeHeads, copy.Base, int.MaxValue) { }

        /// <summary>ModelData クラスのインスタンスを初期化します。<paramref name="nonScheme"/> は参照されません。</summary>
        /// <param name="candicates">評価データとして使用するデータ ベクトルの列挙。</param>
        /// <param name="scheme">モデルのスキーマ。</param>
        /// <param name="nonScheme">スキーマで設定されていないアイテムのヘッドの列挙。</param>
        /// <param name="initialValues">パラメータの値の初期値を設定する列挙。</param>
        /// <param name="dataCount">データの大長さ。</param>
        protected ModelData(IEnumerable<IDataVector> candicates, ModelScheme scheme, IEnumerable<IDataHead> nonScheme, IEnumerable<T> initialValues, int dataCount)
            : this(ValueMaker(candicates), scheme, scheme, null, nonScheme, dataCount, initialValues) { }

        /// <summary>
        /// Materializes the candidates once into a head set and returns a factory that closes over
        /// it; the factory takes the instance as an argument because cached values need this
        /// instance's parameters, which exist only after the base constructor has run.
        /// </summary>
        private static Func<IDataHead, ParameterUsage, ModelData<T>, ModelValueCashed> ValueMaker(IEnumerable<IDataVector> candicates)
        {
            var set = candicates.ToDataHeadSet();
            return (head, usage, self) => ModelValueCashed.MakeDataValue(head, set, self.AsParameters(), usage);
        }

        /// <summary>ModelData クラスのインスタンスを初期化します。<paramref name="nonScheme"/> は参照されません。</summary>
        /// <param name="nonScheme">スキーマで設定されていないアイテムのヘッドの列挙。</param>
        /// <param name="scheme">モデルのスキーマ。</param>
        /// <param name="parameters">初期化に使用するパラメータの IModelParameterValue 列。</param>
        /// <param name="dataCount">データの大長さ。</param>
        private ModelData(Func<IDataHead, ParameterUsage, ModelData<T>, ModelValueCashed> valueMaker, ModelScheme scheme, IEnumerable<IModelParameter> arrayParameters, IEnumerable<IModelParameterValue<T>> parameters, IEnumerable<IDataHead> nonScheme, int dataCount, IEnumerable<T> initialValues)
            : base(arrayParameters, initialValues, parameters)
        {
            _scheme = scheme;
            // The `??` branch is taken only when nonScheme is null, so a missing argument goes
            // through ToEmpty. The heads are converted with ToDataHead here, so the caller's
            // sequence is not kept.
            _non_scheme = (nonScheme ?? nonScheme.ToEmpty()).Where().Select(head => head.ToDataHead()).ToDataHeadSet();
            // Wraps the scheme as a one-element starting sequence for SelectAll over SubModels;
            // the next step walks every model produced.
            var models = scheme.Cash().Repeat(1).SelectAll(sub => sub.SubModels);
            // Coefficient targets are built with their parameter's usage, and data heads and
            // non-scheme heads with ParameterUsage.None. The non-scheme concatenation sits inside
            // the per-model lambda, so those heads are produced once per model before
            // ModelValueCashed.Distinct merges the results.
            _cashed_values = ModelValueCashed.Distinct(models.SelectMany(sub => sub.SelectMany(param => param.CoefficientTargets.Select(head => valueMaker(head, param.Usage, this))).Concat(sub.UsingDataHeads.Select(head => valueMaker(head, ParameterUsage.None, this)))
                                                                .Concat(_non_scheme.Select(head => valueMaker(head, ParameterUsage.None, this)))));
            // Dummy parameters are not paired with data; Calculate adds their values directly.
            _param_dummys = AsParameters().Where(param => param.Usage == ParameterUsage.Dummy).ToArray().ToReadOnlyCollection();
            var _params = AsParameters().Where(param => param.Usage.IsCoefficient());
            // Each parameter here came from the scheme through the base constructor, so First
            // finds its scheme entry. Each coefficient target that matches a cached value yields
            // one pair, and targets without a match are dropped, so a parameter with two matched
            // targets gives two pairs.
            _param_pairs = _params.SelectMany(param => scheme.Where(p => ModelParameter.Equals(p, param)).First().CoefficientTargets
                                                             .Select(target => ModelValueCashed.Matching(_cashed_values, target, ParameterUsage.None))
                                                             .Where(cashed => cashed != null)
                                                             .Select(cashed => ModelParameterValueDataPair<T>.FromData(cashed, param)))
                          .ToArray().ToReadOnlyCollection();
            // The `as` cast gives null for pairs that are not ModelParameterValueDataPair<T, T>;
            // only same-type pairs take part in Calculate's multiply step.
            _param_calc_pairs = _param_pairs.Select(param => param as ModelParameterValueDataPair<T, T>).Where().ToArray().ToReadOnlyCollection();
            // Takes the minimum of every cached value's count and the argument. For example,
            // counts 120 and 100 with dataCount int.MaxValue (as the copy constructor passes) give
            // 100. With no cached values, the argument itself is the result.
            _data_count = _cashed_values.Select(cashed => cashed.DataCount).ConcatItem(dataCount).Min();
            // Only scheme data heads whose value type is exactly T are summed directly by
            // Calculate.
            var calcHeads = _scheme.UsingDataHeads.Where(value => value.ValueType == typeof(T));
            _calc_cashed_values = calcHeads.Select(value => ModelValueCashed.Matching(_cashed_values, value, ParameterUsage.None) as IDataValue<T>).ToDataHeadSet();
            var nonHeads = _non_scheme.Where(value => value.ValueType == typeof(T));
            // Built the same way as the scheme set, but Calculate never reads it; it is exposed
            // only through CalculationTypeNonSchemeValues.
            _non_scheme_values = nonHeads.Select(value => ModelValueCashed.Matching(_cashed_values, value, ParameterUsage.None) as IDataValue<T>).ToDataHeadSet();
        }

        #endregion

        /// <summary>このスキーマによって解析に使用されているが、このクラスで使用されていないパラメータの列挙を返します。</summary>
        /// <returns>このクラスで使用されていない、スキーマで決定されているパラメータ。</returns>
        private IEnumerable<IModelParameter> UndefinedParameters(ModelScheme scheme)
        {
            // Returns scheme parameters with no equal entry among this instance's parameters;
            // ToArray snapshots the result so the nested query runs once.
            var parameters = scheme.Where(param => !AsParameters().Where(value => ModelParameter.Equals(value, param)).Any()).ToArray();
            return parameters;
        }

        /// <summary>このクラスで保持しているパラメータの中で、<paramref name="scheme"/>で使用されているパラメータの列挙を返します。</summary>
        /// <returns>このクラスで使用されている、スキーマで決定されているパラメータ。</returns>
        private IEnumerable<IModelParameterValue<T>> DefinedParameterValues(ModelScheme scheme)
        {
            // Keeps the scheme order and returns the first equal held value for each scheme
            // parameter, dropping parameters that have no value here.
            var parameters = scheme.Select(param => AsParameters().Where(value => ModelParameter.Equals(value, param)).FirstOrDefault())
                                   .Where(value => value != null).ToArray();
            return parameters;
        }

        /// <summary>このクラスに保持されているデータで、評価データとして使用可能なデータ値の列挙を返します。</summary>
        /// <returns>このクラスに保持されているデータで、評価データとして使用可能なデータ値の列挙。</returns>
        protected virtual IEnumerable<IDataVector> Candicates()
        {
            // Feeds the copy constructor. Each pair's data value is cast explicitly to
            // ModelValueCashed, so a pair holding another kind of value would throw
            // InvalidCastException; the vectors are then rebuilt through ValueMaker for the copy.
            return ParameterPairs.Select(param => (ModelValueCashed)param.DataValue).Concat(_cashed_values).Select(value => value.DataVector());
        }

        #region method

        /// <summary>試行できるデータ長さを取得します。</summary>
        public int DataCount
        {
            get { return _data_count; }
        }

        /// <summary>条件式の数を取得します。</summary>
        public virtual int ConditionDim
        {
            // Subclasses override this and ModelType; the base has no conditions and minimizes
            // cost.
            get { return 0; }
        }

        /// <summary>このモデルの推定のタイプを取得します。</summary>
        public virtual ModelEstimatingType ModelType
        {
            get { return ModelEstimatingType.CostMinimization; }
        }

        /// <summary>このクラスによる計算結果を取得します。</summary>
        public virtual T Calculate()
        {
            // Sums the type-T cached values, the dummy parameter values, and data times
            // coefficient for each same-type pair. For example, a cached value 2, a dummy 0.5 and
            // a pair with data 3 and coefficient 4 give 2 + 0.5 + 12 = 14.5.
            T result = zero;
            foreach (var value in CalculationTypeCashedValues)
                result = @add(result, value.Value);
            foreach (var param in DummyParameters)
                result = @add(result, param.Value);
            foreach (var param in ParameterCalculationTypePairs)
                result = @add(result, mul(param.DataValue.Value, param.Parameter.Value));
            return result;
        }
        /// <summary>計算の手順をログに書き込みます。</summary>
        /// <param name="tableWriter">使用する IO.TableWriter クラスのインスタンス。</param>
        public virtual void WriteInformation(IO.TableWriter tableWriter)
        { }

        #endregion

        /// <summary>
        /// Field initializers run before any constructor body, so these operators are ready
        /// whenever Calculate is called.
        /// </summary>
        protected readonly T zero = PelsaVan.OperationInfo.Zero<T>();
        protected readonly Func<T, T, T> add = OperationInfo.Func<T>.Add;
        protected readonly Func<T, T, T> mul = OperationInfo.Func<T>.Multiply;

        /// <summary>このクラスで必要としているアイテムのインデックスをセットします。</summary>
        /// <param name="index">計算で使用する0から始まるインデックス。</param>
        /// <param name="groupStart">計算するグループのスタートインデックス。</param>
        /// <param name="groupCount">計算するグループの数。</param>
        protected void SetIndex(int index, int groupStart = 0, int groupCount = int.MaxValue)
        {
            // Moves every cached value, including non-scheme ones, to the same row, so all values
            // read afterwards come from one position within the given group range.
            foreach (var cashed in _cashed_values)
            {
                cashed.SetIndex(index, groupStart, groupCount);
            }
        }

        /// <summary>この型名を表す文字列を返します。</summary>
        public override string ToString()
        {
            // Appends "Data" to the scheme's model name, overriding the array form of the
            // parameter vector.
            return ModelName + "Data";
        }

        /// <summary>推定結果からスキーマで使用するアイテム以外を取得します。</summary>
        public virtual IEnumerable<IMinimizationResult<T>> SubordinateResults
        {
            // The base reports no subordinate results; derived models override this to expose
            // extra results.
            get { return Enumerable.Empty<IMinimizationResult<T>>(); }
        }

        /// <summary>このインスタンスのコピーを作成します。</summary>
        public abstract IModelFunction<T> Copy();
    }
}
