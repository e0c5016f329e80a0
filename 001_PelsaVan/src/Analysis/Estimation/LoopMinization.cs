/*
 * Drives iterative one-parameter minimizers. A subclass supplies the step logic, and Update resets
 * the function's parameter to InitialValue, records the starting cost, then runs at most MaxCount
 * iterations before returning the cost held at the end.
 */
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation
{
    public abstract class ScalaMinimizationCore<T> : NonElement
    {
        private readonly IScalaFunction<T> _function;
        public abstract T Update();
        public IScalaFunction<T> Function { get { return this._function; } }

        protected ScalaMinimizationCore(IScalaFunction<T> function)
        {
            Checker.ArgumentNotNull(function);
            this._function = function;
        }
        public override string  ToString()
        {
            return this.ToTypeString() + ":" + this._function.ToString();
        }
    }
    public abstract class ScalaLoopMinimizationCore<T> : ScalaMinimizationCore<T>
    {
        private int _max_count = 16;
        public int MaxCount
        {
            get
            {
                return this._max_count;
            }
            set
            {
                Checker.ArgumentTrue(value >= 0);
                this._max_count = value;
            }
        }
        private T _initial_value = OperationInfo.ConstReal<T>(0);
        public T InitialValue { get { return this._initial_value; } set { this._initial_value = value; } }
        private T _answer_cost = OperationInfo.ConstInvalid<T>();
        public T MinimizeCost { get { return this._answer_cost; } }
        private T _answer_param = OperationInfo.ConstInvalid<T>();
        public T MinimizeParameter { get { return this._answer_param; } }
        protected void SetMinimumValue(T value, T parameter) {
            this._answer_cost = value;
            this._answer_param = parameter;
        }
        public ScalaLoopMinimizationCore(IScalaFunction<T> function) : base(function) { }

        //-- Core --
        public abstract bool UpdateStepSetParameter();
        public virtual void InitializeParameter() { this.Function.Parameter.Value = this.InitialValue; }
        /// <summary>
        /// Resets only the cost; MinimizeParameter keeps its earlier value until a subclass calls
        /// SetMinimumValue.
        /// </summary>
        public virtual void Initialize() { this._answer_cost = this.Function.Calculate(); }
        public sealed override T Update()
        {
            this.InitializeParameter();
            this.Initialize();
            for (int i = 0; i < this._max_count; i++) {
                // UpdateStep runs only when UpdateStepSetParameter returns true. A false from the
                // setter just skips this iteration, and a false from UpdateStep ends the loop
                // early. With MaxCount 0 the result is the initial cost.
                if (this.UpdateStepSetParameter() && !this.UpdateStep()) { break; }
            }
            return this._answer_cost;
        }
        public abstract bool UpdateStep();
    }
}
