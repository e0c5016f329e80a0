/*
 * Builds a ModelScheme for choosing among labelled options. Each option label selects, by name
 * suffix, the T-typed data heads that become model parameters and the bool data heads that mark
 * whether that option is selectable. The public constructors resolve the result head and the
 * labels, falling back to the distinct values of a string result vector. A private constructor
 * then hands the parameters, the selectability heads and the result head to the base. Afterwards,
 * stored tuples map each label to the deduplicated heads and parameters the base kept.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Data;
using PelsaVan.Collections.Generic;

#endregion

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// ある共同データの群のうち、一部の情報が選択可能な <see cref="ModelScheme"/> を表します
    /// </summary>
    /// <typeparam name="T">選択可能な情報のデータ型</typeparam>
    public partial class SelectionModel<T> : ModelScheme
    {
        /// <summary>
        /// 
        /// <para>指定した共通データ オブジェクト 、選択される共通データ ラベル、結果のデータ ラベル、名前から <see cref="SelectionModel&lt;T&gt;"/> の
        /// 新しいインスタンスを初期化します</para>
        /// 
        /// <para>名前具体例 : Linear(x_selectable)</para>
        /// 
        /// </summary>
        /// <param name="data">使用する共通（外部）データ</param>
        /// <param name="selectableList">選択可能な共通データのラベル群</param>
        /// <param name="resultLabel">使用可能なデータ群の中で結果を対象とされたラベル</param>
        /// <param name="name">モデルの名前。null の場合は &quot;{ .... }&quot; が利用されます</param>
        public SelectionModel(DataHeadSet<IDataHead> data, IEnumerable<string> selectableList = null, string resultLabel = null, string name = null)
            : this(name,
                   data,
                   data.MatchOf((resultLabel ?? "result")),
                   (selectableList ?? selectableList.ToEmpty()).ToArrayCast<string>())
        {
        }

        /// <summary>
        /// 
        /// <para>指定した共通データ オブジェクト 、選択の確認データ オブジェクト、名前から <see cref="SelectionModel&lt;T&gt;"/> の
        /// 新しいインスタンスを初期化します</para>
        /// 
        /// <para>名前具体例 : Linear(x_selectable)</para>
        /// 
        /// </summary>
        /// <param name="data">使用される共通データ</param>
        /// <param name="selectionResult">使用可能なデータ群の中で結果を対象とされたデータ</param>
        /// <param name="name">モデルの名前。null の場合は &quot;{ .... }&quot; が利用されます</param>
        public SelectionModel(DataHeadSet<IDataHead> data, IDataVector<string> selectionResult, string name = null)
            : this(name,
                   data,
                   selectionResult,
                   selectionResult.Where().Distinct().ToArray())
        {
        }

        /// <summary>
        /// 選択肢ごとに、名前が選択肢のラベルで終わる <typeparamref name="T"/> 型のデータを係数の対象とするパラメータと、
        /// 同じく名前が選択肢のラベルで終わる bool 型の選択可能性のデータを組み立てます。
        /// 選択肢のラベルが与えられない場合は、結果のデータの値の種類を選択肢とします。
        /// </summary>
        private SelectionModel(string name, DataHeadSet<IDataHead> data, IDataHead result, string[] selectables)
            : this(name, data, result, selectables.Length > 0 || !(result is IDataVector<string>) ? selectables : ((IDataVector<string>)result).Where().Distinct().ToArray(), true)
        {
        }

        /// <summary>
        /// The trailing bool only gives this constructor a signature distinct from the
        /// four-argument one. The default name lists the labels, giving "{ car, bus }" for labels
        /// car and bus. The result head is appended to the used data after the selectability heads.
        /// </summary>
        private SelectionModel(string name, DataHeadSet<IDataHead> data, IDataHead result, string[] selectables, bool _)
            : base(name ?? "{ " + string.Join(", ", selectables) + " }",
                   Pairs<T>(data, selectables).Select(ToModelParameterCore),
                   null,
                   Pairs<bool>(data, selectables).Select(pair => pair.Value).ConcatItem(result))
        {
            // Runs after the base constructor because ToParamTupleCore searches this model's own,
            // already deduplicated parameters. Pairs is enumerated again here, in the same order
            // as for the base call.
            _params = Pairs<T>(data, selectables).Select(ToParamTupleCore).ToArray().ToReadOnlyCollection();
            _selectable = Pairs<bool>(data, selectables).Select(ToSelectableTupleCore).ToArray().ToReadOnlyCollection();
            // Maps the given result head to its matching entry in UsingDataHeads, so Result refers
            // to the stored head.
            _result = UsingDataHeads.MatchOf(result).ToDataHead();
        }

        private static IEnumerable<KeyValuePair<string, IDataHead>> Pairs<S>(IEnumerable<IDataHead> data, string[] selectables)
        {
            // A head whose name ends with more than one label, such as x_minibus with labels bus
            // and minibus, is paired once with each label.
            return selectables.SelectMany(key => GetVector<S>(key, data).Select(head => head.WithKey(key)));
        }

        private static IEnumerable<IDataHead> GetVector<S>(string key, IEnumerable<IDataHead> data)
        {
            // Matches only heads whose value type is exactly S, which lets the same suffix pick
            // out T-typed coefficient data and bool selectability data separately. Null heads are
            // skipped.
            var result = data.Where((head) => head != null && 
                                              head.ValueType == typeof(S) && 
                                              head.Name.EndsWith(key));

            return result;
        }

        private static string GetParameterName(KeyValuePair<string, IDataHead> pair)
        {
            // Strips the label from the end of the head's name; for example, price_car with label
            // car gives price_. GetVector ensures the suffix is present.
            var param_name = pair.Value.Name.Substring(0, pair.Value.Name.Length - pair.Key.Length);

            return param_name;
        }

        /// <summary>
        /// Each tuple holds the option label, the stored data head and the parameter whose
        /// coefficient targets include that head.
        /// </summary>
        private readonly ReadOnlyCollection<Tuple<string, DataHead, IModelParameter>> _params;
        private readonly ReadOnlyCollection<Tuple<string, DataHead>> _selectable;
        private readonly DataHead _result;

        /// <summary>
        /// パラメータ情報を取得します
        /// </summary>
        public ReadOnlyCollection<Tuple<string, DataHead, IModelParameter>> Parameters
        {
            get { return _params; }
        }

        /// <summary>
        /// 選択可能な共通データ情報群を取得します
        /// </summary>
        public ReadOnlyCollection<Tuple<string, DataHead>> Selectable
        {
            get { return _selectable; }
        }

        /// <summary>
        /// 選択の結果に対応する共通データ情報を取得します
        /// </summary>
        public DataHead Result
        {
            get { return _result; }
        }

        private static IModelParameter ToModelParameterCore(KeyValuePair<string, IDataHead> pair)
        {
            // Builds the parameter from the head's name prefix, the type T and the head itself,
            // then returns it as IModelParameter.
            return EstimationExtensions.ToModelParameter(GetParameterName(pair), typeof(T), pair.Value).ReturnAs<IModelParameter>();
        }

        private Tuple<string, DataHead, IModelParameter> ToParamTupleCore(KeyValuePair<string, IDataHead> pair)
        {
            // Looks up the stored head among all parameters' coefficient targets, along with the
            // first parameter that targets it. First throws if no parameter targets the head.
            return Tuple.Create(pair.Key,
                                this.SelectMany((param) => param.CoefficientTargets)
                                    .ToDataHeadSet()
                                    .MatchOf(pair.Value)
                                    .ToDataHead(),
                                this.First((param) => param.CoefficientTargets.Contains(pair.Value)));
        }

        private Tuple<string, DataHead> ToSelectableTupleCore(KeyValuePair<string, IDataHead> pair)
        {
            // Maps the bool head to its matching entry in UsingDataHeads.
            return Tuple.Create(pair.Key,
                                UsingDataHeads.MatchOf(pair.Value).ToDataHead());
        }
    }
}
