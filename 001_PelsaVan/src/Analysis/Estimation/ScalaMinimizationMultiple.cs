/*
 * Minimizes a scalar function of one parameter by stepping it upward. Each trial adds the step
 * range to the current best parameter and keeps the move if the cost drops. Otherwise it returns
 * to the best parameter and shrinks the step. UpdateStepSetParameter must run before each
 * UpdateStep, because it saves the parameter to restore.
 */
using System;
using PelsaVan.IO;
using PelsaVan.Data;
using PelsaVan.Numerics;

using Checker = PelsaVan.Checker;

namespace PelsaVan.Analysis.Estimation
{
    public class ScalaMinimizationMultiple<T> : ScalaLoopMinimizationCore<T>
    {
        readonly OperationInfo<T> _info = OperationInfo.Info<T>();
        readonly Func<T, T, T> _add = OperationInfo.Func<T>.Add;
        readonly Func<T, T, T> _mul = OperationInfo.Func<T>.Multiply;

        public T InitialStepRange { get { return _initial_step_range; } set { _initial_step_range = value; } }
        T _minimum_parameter;
        T _previous;
        T _previous_cost;

        T _step_range;
        T _initial_step_range = OperationInfo.ConstReal<T>(2);
        T _step_range_multiply = OperationInfo.ConstReal<T>(0.5);

        public T StepRangeMultiply
        {
            get { return _step_range_multiply; }
            set
            {
                // The factor must lie strictly between 0 and 1 so that a failed step always
                // shrinks the range. With the defaults, the step goes 2, 1, 0.5 after successive
                // failures.
                Checker.ArgumentTrue(_info.Compare(value, OperationInfo.ConstReal<T>(1.0)) < 0);
                Checker.ArgumentTrue(_info.Compare(value, OperationInfo.ConstReal<T>(0.0)) > 0);
                _step_range_multiply = value;
            }
        }

        public ScalaMinimizationMultiple(IScalaFunction<T> function) : base(function)
        {
            // All state starts invalid until Initialize evaluates the function.
            _step_range = _previous_cost = _previous = OperationInfo.ConstInvalid<T>();
            SetMinimumValue(_previous_cost, _previous);

        }

        public override void InitializeParameter()
        {
            Function.Parameter.Value = InitialValue;
            _previous = Function.Parameter.Value;
        }
        public override void Initialize()
        {
            // Evaluates the function at whatever parameter is current, so InitialValue is used
            // only if InitializeParameter ran first. The step range is also reset here.
            SetMinimumValue(Function.Calculate(), Function.Parameter.Value);
            _previous = MinimizeParameter;
            _previous_cost = MinimizeCost;
            _step_range = _initial_step_range;
        }
        public override bool UpdateStepSetParameter()
        {
            _minimum_parameter = Function.Parameter.Value;
            Function.Parameter.Value = _add(Function.Parameter.Value, _step_range);
            return true;
        }
        public override bool UpdateStep()
        {
            var cost = Function.Calculate();
            var compare = _info.Compare(cost, MinimizeCost);
            // Only a strictly lower cost is accepted; an equal cost counts as a failure and
            // shrinks the step. For example, from 0 with step 2, trial 2 improves and trial 4 does
            // not. The parameter then returns to 2 and the next trial is 3.
            if (compare < 0)
            {
                // Keeps the replaced minimum in _previous and _previous_cost before recording the
                // new one.
                _previous = MinimizeParameter;
                _previous_cost = MinimizeCost;
                SetMinimumValue(cost, Function.Parameter.Value);
            }
            else
            {
                Function.Parameter.Value = _minimum_parameter;
                _step_range = _mul(_step_range, _step_range_multiply);
            }

            return true;
        }

    }
}
