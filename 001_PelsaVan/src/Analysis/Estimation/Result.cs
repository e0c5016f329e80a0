/*
 * Wraps a fitted model function together with the statistics of a minimization.
 * MinimizationResultCore forwards the model members explicitly to the wrapped function, so a
 * result can stand in for the model, and leaves the cost and error accessors abstract.
 * MinimizationResult measures the cost with all parameters at zero when it is built, then restores
 * the fitted values; CostMin equals that zero cost until UpdateCostMin is called.
 * ModelParameterValueDataPair pairs one parameter with a cached data value, shown as their
 * product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis.Estimation
{
    public abstract class MinimizationResultCore<T> : NonElement, IMinimizationResult<T>
    {
        public abstract T CostMin { get; }
        public abstract T CostZero { get; }
        public abstract T StandardError(int i, bool quick = false);
        public abstract IModelFunction<T> Copy();

        private readonly IModelFunction<T> _function;
        public IModelFunction<T> Base { get { return this._function; } }
        public MinimizationResultCore(IModelFunction<T> function)
        {
            Checker.ArgumentNotNull(function);
            this._function = function;
        }

        /// <summary>
        /// These explicit implementations are reached only through the interfaces, not through the
        /// public members of the class.
        /// </summary>
        string IModelFunction<T>.ModelName { get { return this._function.ModelName; } }
        ModelEstimatingType IModelFunction<T>.ModelType{ get { return this._function.ModelType; } }
        int IModelFunction<T>.DataCount { get { return this._function.DataCount; } }
        int IModelFunction<T>.ConditionDim { get { return this._function.ConditionDim; } }
        IEnumerable<IMinimizationResult<T>> IModelFunction<T>.SubordinateResults { get { return this._function.SubordinateResults; } }
        T IModelFunction<T>.Calculate() { return this._function.Calculate(); }
        void IModelFunction<T>.WriteInformation(PelsaVan.IO.TableWriter tableWriter) { this._function.WriteInformation(tableWriter); }
        IModelParameterValue<T> IKeyValueCollection<int, IModelParameterValue<T>>.this[int index] { get { return this._function[index]; } }
        IEnumerable<int> IKeyCollection<int>.Indexes { get { return this._function.Indexes; } }
        IEnumerator<IModelParameterValue<T>> IEnumerable<IModelParameterValue<T>>.GetEnumerator() { return this._function.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this._function.GetEnumerator(); }
        Numerics.TensorTypes IDimension.Type { get { return this._function.Type; } }
        int IDimension.Dim { get { return this._function.Dim; } }

        public override string  ToString()
        {
            return this._function.ModelName + this.ToTypeString();
        }
    }
    public class MinimizationResult<T> : MinimizationResultCore<T>
    {
        private T _min_cost;
        private readonly T _zero_cost;
        private readonly Vector<T> _std_error;

        public MinimizationResult(IModelFunction<T> function) : base(function)
        {
            // The values are saved before zeroing so that Assign can put them back; without the
            // restore the fitted function would be left at zero.
            var params_array = function.Select(param => param.Value).ToArray();
            var zero = OperationInfo.Zero<T>();
            foreach (var param in function) { param.Value = zero; }
            // Cost of the null model with every parameter at zero, kept as the baseline.
            this._zero_cost = function.Calculate();
            this._min_cost = this._zero_cost;
            this._std_error = function.NewVector();
            function.Assign(params_array.ToVector());
        }
        /// <summary>
        /// Wraps the result of Base.Copy() and carries both costs over without recomputing them.
        /// </summary>
        protected MinimizationResult(MinimizationResult<T> copy) : base(copy.Base.Copy())
        {
            this._min_cost = copy._min_cost;
            this._zero_cost = copy._zero_cost;
            this._std_error = copy._std_error.ToVectorCopy();
        }
        public override IModelFunction<T> Copy() { return new MinimizationResult<T>(this); }
        public void UpdateCostMin() { this._min_cost = this.Base.Calculate(); }
        /// <summary>
        /// Returns the stored vector itself, so callers can fill in the errors; StandardError(i,
        /// quick) reads from the same vector and ignores quick.
        /// </summary>
        public Vector<T> StandardError() { return this._std_error; }

        public sealed override T CostMin { get { return this._min_cost; } }
        public sealed override T CostZero { get { return this._zero_cost; } }
        public override T StandardError(int i, bool quick = false) { return this._std_error[i]; }
    }
    public abstract class ModelParameterValueDataPair<TParam> : NonElement
    {
        internal readonly ModelValueCashed _cashed;
        private readonly IModelParameterValue<TParam> _param;

        public IModelParameterValue<TParam> Parameter { get { return this._param; } }
        public IDataHead DataValue { get { return this._cashed; } }

        internal ModelParameterValueDataPair(ModelValueCashed cashed, IModelParameterValue<TParam> param)
        {
            Checker.ArgumentNotNull(cashed); Checker.ArgumentNotNull(param);
            this._cashed = cashed;
            this._param = param;
        }
        internal static ModelParameterValueDataPair<TParam> FromData<TData>(ModelValueCashed data, IModelParameterValue<TParam> param) { return new ModelParameterValueDataPair<TData, TParam>(data, param); }
        internal static ModelParameterValueDataPair<TParam> FromData(ModelValueCashed data, IModelParameterValue<TParam> param) { return Reflection.ModuleInfo.InvokeStaticMethod<ModelParameterValueDataPair<TParam>>(() => FromData<object>(data, param), data.ValueType); }

        public override string ToString() { return this._param.Name + "*" + this._cashed.ToString(); }
    }
}
