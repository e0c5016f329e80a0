/*
 * Pairs a model parameter value with the same cached model value viewed as a typed data value,
 * which DataValue exposes.
 */
using PelsaVan.Numerics;
using PelsaVan.Data;

using Checker = PelsaVan.Checker;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// データ値とパラメータ値より構成されるモデル値です。
    /// </summary>
    /// <typeparam name="TData">データ値の型です。</typeparam>
    /// <typeparam name="TParam">値を表す型です。</typeparam>
    public sealed class ModelParameterValueDataPair<TData, TParam> : ModelParameterValueDataPair<TParam>
    {
        readonly IDataValue<TData> _data;
        /// <summary>
        /// データ値を取得します。
        /// </summary>
        public IDataValue<TData> DataValue { get { return _data; } }

        internal ModelParameterValueDataPair(ModelValueCashed data, IModelParameterValue<TParam> param)
            : base(data, param)
        {
            // The cast throws if data does not implement IDataValue<TData>. A null data stays null
            // here and is rejected by the check below.
            _data = (IDataValue<TData>)data;
            Checker.ArgumentNotNull(_data);
        }
    }
}
