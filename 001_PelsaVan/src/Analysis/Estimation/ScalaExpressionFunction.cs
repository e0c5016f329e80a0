/*
 * Turns lambda expressions into functions the estimation code can evaluate.
 * ScalaExpressionFunction compiles a one-argument lambda and acts as its own single parameter, so
 * a minimizer sets Value and calls Calculate to evaluate the lambda at that point.
 * ModelExpressionFunction compiles a two-argument lambda, makes a model parameter for each
 * argument, and evaluates by copying the parameter values into an argument array and invoking the
 * compiled delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.Linq.Expressions;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.ComponentModel;
using PelsaVan.Data;

namespace PelsaVan.Analysis.Estimation
{
    public class ScalaExpressionFunction<T> : NonElement, IScalaFunction<T>, IModelParameterValue<T>
    {
        private readonly Expression<Func<T, T>> _ex;
        private readonly Func<T, T> _func;
        /// <summary>
        /// Starts at default(T), so Calculate before any Value is set evaluates the lambda at zero
        /// for numeric T.
        /// </summary>
        private T _value = default(T);

        public ScalaExpressionFunction(Expression<Func<T, T>> ex)
        {
            Checker.ArgumentNotNull(ex);
            this._ex = ex;
            this._func = this._ex.Compile();
            Checker.ArgumentTrue(this._func != null);
        }

        IModelParameterValue<T> IScalaFunction<T>.Parameter { get { return this; } }
        Type IModelParameter.ParameterType { get { return typeof(T); } }
        ParameterUsage IModelParameter.Usage { get { return ParameterUsage.None; } }
        IEnumerable<IDataHead> IModelParameter.CoefficientTargets { get { yield break; } }
        /// <summary>
        /// Equality is by reference, so two functions built from the same expression are still
        /// different parameters.
        /// </summary>
        bool IEquatable<IModelParameter>.Equals(IModelParameter other) { return object.ReferenceEquals(this, other); }
        public T Calculate() { return this._func.Invoke(this._value); }

        /// <summary>
        /// The lambda's parameter name doubles as the parameter name, e.g. x for x =&gt; x * x.
        /// </summary>
        public string Name { get { return this._ex.Parameters[0].Name; } }
        public T Value { get { return this._value; } set { this._value = value; } }
        public override string ToString() { return this._ex.ToFormulationText(); }
    }

    public class ModelExpressionFunction<T> : ModelParameterValuesArray<T>, IModelFunction<T>
    {
        private readonly LambdaExpression _expression;
        private readonly Delegate _func;
        private readonly object[] _args;
        private ModelExpressionFunction(LambdaExpression expression) : base(
            expression.Parameters.Select(
                param => param.Name.ToModelParameter(typeof(T), ParameterUsage.Dummy)
            ), null, null
        ) {
            this._expression = expression;
            this._func = this._expression.Compile();
            this._args = new object[this.Dim];
        }
        public ModelExpressionFunction(Expression<Func<T, T, T>> expression) : this(((LambdaExpression)expression)) { }

        public IModelFunction<T> Copy() { return new ModelExpressionFunction<T>(this._expression); }

        //-- Model Core --
        public string ModelName { get { return this._expression.ToFormulationText(); } }
        public ModelEstimatingType ModelType { get { return ModelEstimatingType.CostMinimization; } }
        public int DataCount { get { return 100; } }
        public int ConditionDim { get { return 0; } }
        public IEnumerable<IMinimizationResult<T>> SubordinateResults { get { return Enumerable.Empty<IMinimizationResult<T>>(); } }
        public T Calculate() {
            // Slot i of the argument array takes parameter i, so this relies on Dim matching the
            // lambda's argument count; the array is reused on every call.
            for (int i = 0; i < this._args.Length; i++) { this._args[i] = this[i].Value; }
            var value = (T)this._func.DynamicInvoke(this._args);
            return value;
        }
        public void WriteInformation(PelsaVan.IO.TableWriter tableWriter) { /* nothing */ }
    }
}
