/*
 * Fits a linear regression of the last column of a StatisticalValuesCore on the columns before it,
 * working in standardized form. The correlation block of the explanatory columns is inverted and
 * multiplied by their correlations with the target, and the standardized slopes are then rescaled
 * to raw slopes. The constructor builds the buffers and a closure over them once. UpdateResult
 * refreshes the statistics and runs that closure, and the nested MultipleRegressionResult reads
 * the same buffers to report costs, standard errors, the inverse matrix and VIFs. The intercept
 * and its standard error are computed on demand after each update, and only when the statistics
 * are a StatisticalValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Numerics;
using PelsaVan.IO;

namespace PelsaVan.Analysis.Estimation
{
    public sealed class MultipleRegression : PelsaVanCore.NonElement, IMinimizationMethod<double>
    {
        private readonly string _name;
        private readonly StatisticalValuesCore _values;

        /// <summary>
        /// Holds the correlation block of the explanatory columns, which each update replaces in
        /// place with its inverse; it is zeroed when a fit is refused.
        /// </summary>
        private readonly MatrixAssignable<double> _normalized_inverse;
        /// <summary>
        /// Standardized slopes, one per explanatory column.
        /// </summary>
        private readonly VectorAssignable<double> _normalized_parameter;

        /// <summary>
        /// Explained part of the target's fluctuation (R² times CostZero) after an update.
        /// </summary>
        private double _regression_error;

        /// <summary>
        /// NaN means the intercept has not been computed since the last update; ConstUpdate fills
        /// both fields.
        /// </summary>
        private double _const_value;
        private double _const_standard_error;
        private readonly IModelParameterValue<double> _const_parameter;

        private readonly ModelParameterValuesArray<double> _result_parameters;
        private readonly MultipleRegressionResult _result;

        private double _epsilon = 1.0e-8;
        private readonly Func<bool> _result_update;

        public MultipleRegression(StatisticalValuesCore valiablesAndSubject, string name = null)
        {
            Checker.ArgumentNotNull(valiablesAndSubject, 1);
            // At least one explanatory column is required besides the target.
            Checker.ArgumentTrue(1 <= (valiablesAndSubject.Dim - 1));

            // 行列のサイズを確保しておく．
            var dim = valiablesAndSubject.Dim - 1;

            _name = name ?? (valiablesAndSubject.Last().Name + "MultipleRegression");

            _values = valiablesAndSubject;

            _normalized_inverse = Matrixs.NewMatrix<double>(dim, dim);
            _normalized_parameter = Matrixs.NewVector<double>(dim);

            _regression_error = 0;

            _const_value = double.NaN;
            _const_standard_error = double.NaN;
            // Only a full StatisticalValues gets an intercept parameter, and reading its value
            // calls GetConstValue.
            _const_parameter = (_values is StatisticalValues) ?
                EstimationExtensions.ToModelParameter("const", typeof(double), ParameterUsage.Dummy).ToValue(GetConstValue) :
                null;

            // One result parameter per explanatory column, named after that column; Take(dim)
            // leaves the target column out.
            _result_parameters = new ModelParameterValuesArray<double>(valiablesAndSubject.Take(dim).Select((p, index) =>
                EstimationExtensions.ToModelParameter(p.Name, typeof(double), p)));
            _result = new MultipleRegressionResult(this, _result_parameters.ConcatItem(_const_parameter));

            // Built last, because the closure captures _result_parameters, _values, _result and
            // the two buffers.
            _result_update = this.ResultUpdateMethod();
        }
        /// <summary>
        /// Copies the statistics, matrix and vector, then rebuilds the intercept parameter and the
        /// update closure so that they are bound to the new instance's fields and not to the
        /// source's.
        /// </summary>
        private MultipleRegression(MultipleRegression copy)
        {
            _name = copy._name;
            _values = copy._values.Copy();

            _normalized_inverse = copy._normalized_inverse.ToMatrixCopy();
            _normalized_parameter = copy._normalized_parameter.ToVectorCopy();

            _regression_error = copy._regression_error;

            _const_value = copy._const_value;
            _const_standard_error = copy._const_standard_error;
            _const_parameter = (_values is StatisticalValues) ?
                EstimationExtensions.ToModelParameter("const", typeof(double), ParameterUsage.Dummy).ToValue(GetConstValue) :
                null;

            _result_parameters = new ModelParameterValuesArray<double>(copy._result_parameters, copy._result_parameters.Base);
            _result = new MultipleRegressionResult(this, _result_parameters.ConcatItem(_const_parameter));

            _result_update = this.ResultUpdateMethod();
        }
        public IMinimizationMethod<double> Copy()
        {
            return new MultipleRegression(this);
        }

        IMinimizationResult<double> IMinimizationMethod<double>.Result
        {
            get { return _result; }
        }

        private Func<bool> ResultUpdateMethod()
        {
            var epsilon = this._epsilon;

            var dim = _result_parameters.Dim;
            var param = _result_parameters.Base;
            // Correlations among all columns; row dim holds each column's correlation with the
            // target.
            var cor = _values.StandardFluctuationArray;
            // Per-column fluctuations, with the target at index dim; they convert between the
            // standardized and raw scales.
            var fluct = _values.FluctuationArray;

            var inverse_x = cor.ToMatrix();
            // update_2 copies the correlation values into _normalized_inverse, and update_3
            // inverts that matrix in place by LDU decomposition with pivoting and tolerance
            // epsilon. Its result is treated as the number of usable columns, which come first in
            // pivot_x.
            var update_2 = inverse_x.AssignerTo(_normalized_inverse);
            IIOVector<int> pivot_x;
            IIOVector<int> pivot_y;
            var update_3 = _normalized_inverse.InverseSetter(_normalized_inverse, out pivot_x, out pivot_y, MatrixInverseMethod.LDUIndex, epsilon);

            var zero2 = TypeInference<int>.Factory.Func((_, __) => 0.0);
            var zero1 = TypeInference<int>.Factory.Func(_ => 0.0);
            return () =>
            {
                // Costs and the intercept cache are reset first, so no intercept from an earlier
                // fit survives this update.
                _regression_error = 0;

                _const_value = double.NaN;
                _const_standard_error = double.NaN;

                _values.Update();

                // A fit is refused when any column has no spread (fluctuation NaN or at most
                // 8e-323) or when the valid rows do not exceed the number of result parameters;
                // with three result parameters, at least four valid rows are needed.
                if (fluct.Any(f =>
                    f <= 8e-323 ||
                    double.IsNaN(f) ||
                    _values.ValidDataCount <= _result.Dim))
                {
                    _normalized_inverse.AssignValues(zero2);
                    _normalized_parameter.AssignValues(zero1);
                    // With no valid rows the target fluctuation is forced to 0, so CostZero reads
                    // 0.
                    if (_values.ValidDataCount == 0) _values.FluctuationArray[_values.Dim - 1] = 0;
                    return false;
                }
                else
                {
                    update_2.Assign();
                    var newCol = update_3();
                    // Zero usable columns means the inversion failed, and the update reports
                    // failure.
                    if (newCol == 0)
                    {
                        return false;
                    }

                    var indice = dim;
                    for (int p = 0; p < dim; p++)
                    {
                        _normalized_parameter[p] = 0.0;
                    }

                    // 可変成分だけ求める．
                    if (newCol == dim)
                    {
                        // 従属成分のいずれもが定数でないとき．
                        for (int k = 0; k < dim; k++)
                        {
                            for (int i = 0; i < dim; i++)
                            {
                                // Standardized slopes b = R⁻¹ r, where r holds the correlations of
                                // the explanatory columns with the target.
                                _normalized_parameter[k] += _normalized_inverse[k, i] * cor[indice, i];
                            }
                        }
                    }
                    else
                    {
                        // Only the pivoted columns take part; the rest keep the slope 0 set by the
                        // reset above, so they drop out of the model.
                        for (int k = 0; k < newCol; k++)
                        {
                            int ik = pivot_x[k];
                            for (int i = 0; i < newCol; i++)
                            {
                                int ii = pivot_x[i];
                                _normalized_parameter[ik] += _normalized_inverse[ik, ii] * cor[indice, ii];
                            }
                        }
                    }

                    for (int p = 0; p < dim; p++)
                    {
                        // Rescales each standardized slope to the raw scale. For example, slope
                        // 0.5 with target fluctuation 400 and column fluctuation 100 gives 0.5 *
                        // sqrt(4) = 1.0.
                        param[p] = _normalized_parameter[p] * Math.Sqrt(fluct[indice] / fluct[p]);
                        // The sum of slope times correlation with the target is R².
                        _regression_error += _normalized_parameter[p] * cor[indice, p];
                    }
                    // R² times the target's total fluctuation gives the explained fluctuation, and
                    // CostMin is what remains.
                    _regression_error *= _result.CostZero;

                    // A partial fit still fills the coefficients but reports false.
                    return newCol == dim;
                }
            };
        }

        private void ConstUpdate()
        {
            // Runs at most once per update, because a non-NaN standard error marks the intercept
            // as current; when the computed error is NaN, the work is redone on every read.
            if (_const_parameter == null ||
                !double.IsNaN(_const_standard_error)) return;

            var indice = _normalized_parameter.Dim;

            // This is a deferred query, so each enumeration, the nested one below included, calls
            // Average again.
            var x_average = Enumerable.Range(0, indice).Select(i => _values.Average(i));

            // The intercept is the target mean minus the sum of each slope times its column mean.
            _const_value = _values.Average(indice) - x_average.Select((v, i) => _result[i].Value * v).Sum();
            // Var(const)/sigma² = xbarᵀ (XᵀX)⁻¹ xbar + 1/n. Here n is ValidDataCount, the
            // number of rows used in the fit.
            _const_standard_error = x_average.SelectMany((vi, i) => x_average.Select((vj, j) => _result.InverseMatrix(i, j) * vi * vj)).Sum() + 1.0 / _values.ValidDataCount;

            // Scaled by the estimated residual variance, then square-rooted into a standard error.
            _const_standard_error = Math.Sqrt(_const_standard_error * _result.EstimationVariance);
        }
        private double GetConstValue()
        {
            ConstUpdate();
            return _const_value;
        }

        public double Epsilon
        {
            get { return _epsilon; }
            // A value that is NaN, negative, or 1 and above is ignored without an error.
            set
            {
                if (!double.IsNaN(value) && 0 <= value && value < 1)
                    _epsilon = value;
            }
        }

        public StatisticalValuesCore Statistic
        {
            get { return _values; }
        }

        public MultipleRegressionResult Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Returns true only when every explanatory column was used in the fit.
        /// </summary>
        public bool UpdateResult()
        {
            return _result_update();
        }

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// A live view over the owner's buffers: each property reads the owner's current state, so
        /// the values change after every UpdateResult.
        /// </summary>
        public class MultipleRegressionResult : ModelParameterValues<double>, IMinimizationResult<double>
        {
            private readonly MultipleRegression _owner;

            internal MultipleRegressionResult(MultipleRegression owner, IEnumerable<IModelParameterValue<double>> parameters)
                : base(parameters)
            {
                _owner = owner;
            }

            public string ModelName
            {
                get { return _owner._name; }
            }

            public ModelEstimatingType ModelType
            {
                get { return ModelEstimatingType.LikelihoodMaximization; }
            }

            public int DataCount
            {
                get { return _owner._values.ValidDataCount; }
            }

            public int ConditionDim
            {
                // One condition when an intercept is estimated, and none otherwise.
                get { return (_owner._const_parameter != null) ? 1 : 0; }
            }

            public double CostImproved
            {
                // Explained fluctuation from the last update.
                get { return _owner._regression_error; }
            }

            public double CostMin
            {
                // Residual fluctuation, which Calculate also returns.
                get { return CostZero - _owner._regression_error; }
            }

            public double CostZero
            {
                // Fluctuation of the target column, the cost of a model with no explanatory
                // columns.
                get { return _owner._values.FluctuationArray[_owner._values.Dim - 1]; }
            }

            [EstimationResult(Index = 16)]
            public double RegressionVariance
            {
                get { return this.ModelFluctuationAverage(); }
            }

            [EstimationResult(Index = 17)]
            public double EstimationVariance
            {
                get { return this.EstimationFluctuationAverage(); }
            }

            [EstimationResult(Index = 18)]
            public double TotalVariance
            {
                get { return this.TotalFluctuationAverage(); }
            }

            [EstimationResult(Index = Int32.MinValue)]
            public double RSquareAdjusted
            {
                get { return this.CostRatioAdjusted(); }
            }

            [EstimationResult(Index = Int32.MinValue + 1)]
            public double RSquare
            {
                get { return this.CostRatio(); }
            }

            [EstimationResult(Index = Int32.MinValue + 2)]
            public double R
            {
                get { return Math.Sqrt(this.RSquare); }
            }

            [EstimationResult(Index = Int32.MinValue + 16)]
            public double TotalWeight
            {
                get { return _owner._values.TotalWaight; }
            }

            [EstimationResult(Index = Int32.MinValue + 17)]
            public double TargetAverage
            {
                get { return _owner._values.Average(_owner._values.Dim - 1); }
            }

            [EstimationResult(Index = Int32.MinValue + 18)]
            public double TargetStandardError
            {
                // The target fluctuation divided by the total weight, then square-rooted.
                get { return Math.Sqrt(this.CostZero / this.TotalWeight); }
            }
            
            [EstimationResult(ExpOutput = true)]
            public double StandardError(int index, bool quick = false)
            {
                // The index just past the last slope stands for the intercept; quick is not used.
                if (index == _owner._normalized_parameter.Dim)
                {
                    _owner.ConstUpdate();
                    return _owner._const_standard_error;
                }
                // Converts the standardized error by the same factor as the slope, so target
                // fluctuation 400 and column fluctuation 100 double it.
                var value = this.NormalizedStandardError(index) * Math.Sqrt(this.CostZero / _owner._values.FluctuationArray[index]);

                return value;
            }

            [EstimationResult(ExpOutput = true)]
            public double InverseMatrix(int indexI, int indexJ)
            {
                // The intercept's index, and any index beyond it, has no entry here and gives NaN.
                if (indexI >= _owner._normalized_parameter.Dim || indexJ >= _owner._normalized_parameter.Dim)
                {
                    return double.NaN;
                }
                // Dividing by the square roots of both column fluctuations gives the inverse on
                // the raw scale, which ConstUpdate uses.
                var value = _owner._normalized_inverse[indexI, indexJ] / Math.Sqrt(_owner._values.FluctuationArray[indexI] * _owner._values.FluctuationArray[indexJ]);
                return value;
            }

            [EstimationResult(Index = 32, ExpOutput = true)]
            public double NormalizedParameter(int index)
            {
                if (index >= _owner._normalized_parameter.Dim)
                {
                    return double.NaN;
                }
                return _owner._normalized_parameter[index];
            }

            [EstimationResult(Index = 33, ExpOutput = true)]
            public double NormalizedStandardError(int index)
            {
                if (index >= _owner._normalized_parameter.Dim)
                {
                    return double.NaN;
                }
                // The diagonal of the inverse times the residual variance over the target
                // fluctuation. A variance that MayEquals judges equal to zero is reported as
                // infinity, and Abs turns a negative value into a usable one.
                var variance = _owner._normalized_inverse[index, index] * this.EstimationVariance / this.CostZero;
                var result = OperationInfoDouble.Info.MayEquals(variance, 0.0) ? double.PositiveInfinity : (Math.Sqrt(Math.Abs(variance)));

                return result;
            }

            [EstimationResult(ExpOutput = true)]
            public double NormalizedInverseMatrix(int indexI, int indexJ)
            {
                if (indexI >= _owner._normalized_parameter.Dim || indexJ >= _owner._normalized_parameter.Dim)
                {
                    return double.NaN;
                }
                return _owner._normalized_inverse[indexI, indexJ];
            }

            [EstimationResult(Index = 48, ExpOutput = true)]
            public double ValueAverage(int index)
            {
                var value = _owner._values.Average(index);
                return value;
            }

            [EstimationResult(Index = 49, ExpOutput = true)]
            public double ValueStandardError(int index)
            {
                var value = Math.Sqrt(_owner._values.FluctuationArray[index] / this.TotalWeight);
                return value;
            }

            [EstimationResult(Index = 50, ExpOutput = true)]
            public double ValueCorrelationOrFluctuation(int index)
            {
                var value = _owner.Statistic.StandardFluctuation(index, index);
                return value;
            }

            [EstimationResult(Index = Int32.MaxValue)]
            public double Vif(int index, bool quick = false)
            {
                // A negative index throws; an index at or past the slopes, or quick mode, gives
                // NaN.
                Checker.ArgumentTrue(0 <= index);

                if (index >= _owner._normalized_parameter.Dim || quick)
                {
                    return double.NaN;
                }
                else
                {
                    // The VIF is the diagonal of the inverse correlation matrix of the explanatory
                    // columns, which equals 1/(1 - R²) of regressing this column on the remaining
                    // ones. For example, R² 0.8 gives 5. A failed fit leaves zeros and yields NaN.
                    var value = _owner._normalized_inverse[index, index];
                    return value > 0 ? value : double.NaN;
                }
            }

            public IEnumerable<IMinimizationResult<double>> SubordinateResults
            {
                get { return Enumerable.Empty<IMinimizationResult<double>>(); }
            }

            public IModelFunction<double> Copy()
            {
                // Returns this same instance and not a copy.
                return this;
            }

            public double Calculate()
            {
                return this.CostMin;
            }

            void IModelFunction<double>.WriteInformation(TableWriter tableWriter)
            {
                // Writes nothing.
                ; // NoWriter
            }

            public override string ToString()
            {
                return _owner._name + " Result";
            }
        }
    }
}
