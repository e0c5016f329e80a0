/*
 * Scores a multinomial logit choice model as a negative log-likelihood summed over data rows.
 * LogitModelCore works out, once in its constructor, which cached data values and parameters
 * belong to each alternative key, which cached boolean says whether that alternative is available,
 * and which cached string names the chosen one. ModelDataRecord.Calculate then moves the row index
 * and calls LoopCalculateAggregation once per row, which reads that row's values through those
 * cached objects and adds the row's cost.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;

namespace PelsaVan.Analysis.Estimation
{
    public abstract class LogitModelCore<T> : ModelDataRecord<T>
    {
        public LogitModelCore(IEnumerable<IDataVector> candicates, SelectionModel<T> scheme) : base(candicates, scheme)
        {
            // Groups parameter tuples by alternative key (Item1); for each tuple, First picks the
            // pair whose parameter name matches Item3 and whose data value equals Item2, and
            // throws if none does, so every scheme tuple needs a matching pair.
            var pairings = from tuple in scheme.Parameters
                           group tuple by tuple.Item1
                           into grouping
                           select grouping;
            this._params = pairings.ToDictionary(
                group => group.Key,
                group => group
                    .Select(tuple =>
                        ParameterCalculationTypePairs.First(pair =>
                            pair.Parameter.Name == tuple.Item3.Name &&
                            pair.DataValue.Equals(tuple.Item2)
                        )
                    )
                    .ToArray()
                    .ToReadOnlyCollection()
            ).ToReadOnly();
            // Maps each selectable entry's key to the cached boolean value equal to its Item2; as
            // above, First throws when no cached value matches.
            this._selectable =
                scheme
                .Selectable
                .Select(
                    tuple => TypeInference.Cash<IDataValue<bool>>(
                        CashedValues.Cast
                        .Select(cash => cash as IDataValue<bool>)
                        .Where()
                        .First(cash => cash.Equals(tuple.Item2)))
                        .WithKey(tuple.Item1)
                ).ToDictionary().ToReadOnly();
            this._result =
                CashedValues.Cast
                .Select(cash => cash as IDataValue<string>)
                .Where()
                .First(cash => cash.Equals(scheme.Result));
        }

        private readonly IDictionary<string, ReadOnlyCollection<ModelParameterValueDataPair<T, T>>> _params;
        private readonly IDictionary<string, IDataValue<bool>> _selectable;
        private readonly IDataValue<string> _result;

        public IDictionary<string, ReadOnlyCollection<ModelParameterValueDataPair<T, T>>> ParametersFor { get { return this._params; } }
        public IDictionary<string, IDataValue<bool>> Selectable { get { return this._selectable; } }
        public IDataValue<string> Result { get { return this._result; } }

    }
    public class LogitModel : LogitModelCore<double>
    {
        public LogitModel(IEnumerable<IDataVector> candicates, string resultLabel = null, string name = null) : this(candicates, new SelectionModel<double>(candicates.AsEnumerable<IDataHead>().ToDataHeadSet(), null, resultLabel, name)) { }
        public LogitModel(IEnumerable<IDataVector> candicates, SelectionModel<double> scheme) : base(candicates, scheme)
        {
            this._keys = scheme.Parameters.Select(tuple => tuple.Item1).Distinct().ToArray();
        }

        private readonly string[] _keys;
        /// <summary>
        /// Per-row scratch map from available alternative to its utility, cleared at the start of
        /// each row so alternatives from an earlier row never enter this row's denominator.
        /// </summary>
        private readonly IDictionary<string, double> _utilities = new Dictionary<string, double>();

        protected override double InitializeCalculation() { return 0.0; }
        protected override double LoopCalculateAggregation(double answer, int index)
        {
            this._utilities.Clear();
            var max = double.NaN;
            foreach (var key in this._keys.Where(key => this.Selectable[key].Value))
            {
                this._utilities[key] = 0.0;
                foreach (var pair in this.ParametersFor[key])
                {
                    this._utilities[key] += pair.Parameter.Value * pair.DataValue.Value;
                }
                if (double.IsNaN(max) || max < this._utilities[key]) { max = this._utilities[key]; }
            }
            // No alternative is available, or the chosen one is not: the row's cost is infinite,
            // and later rows subtract only finite terms, so the whole sum stays infinite.
            if (double.IsNaN(max) || !this._utilities.ContainsKey(this.Result.Value))
            {
                return double.PositiveInfinity;
            }
            else
            {
                // Log-probability of the chosen alternative, with the largest utility subtracted
                // before Exp so it cannot overflow. Example: utilities A=1, B=0, chosen A gives
                // max 1, sum exp(0)+exp(-1)=1.368, local = 1-1-ln 1.368 = -0.313, so the cost
                // grows by 0.313.
                var local =
                      this._utilities[this.Result.Value]
                    - max
                    - Math.Log(this._utilities.Values.Select(u => Math.Exp(u - max)).Sum());
                return answer - local;
            }
        }
        public override IModelFunction<double> Copy() { var copy = new LogitModel(this.Candicates(), this.Scheme as SelectionModel<double>); return copy; }
    }
}
