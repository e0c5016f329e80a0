using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;

using PelsaVan;
using PelsaVan.Data;
using PelsaVan.Numerics;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Reflection;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// This class provides some extension methods.
    /// </summary>
    public static class EstimationExtensions
    {
        #region Equality

        /// <summary>
        /// This hides the inherited static object.Equals so it does not show up among this class's
        /// members in the editor. Behaviour is unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        /// <summary>
        /// This hides the inherited static object.ReferenceEquals in the same way, and behaviour is
        /// likewise unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        #endregion

        #region IModelFunction<T>

        /// <summary>
        /// Creates new result vector which dimentions equal those of this model function.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="dim"> An object about dimentions. </param>
        /// <returns> A new result vector, all values of which are zero. </returns>
        public static VectorAssignable<T> NewVector<T>(this IModelFunction<T> dim)
        {
            // The new vector has length Dim, one slot per model parameter, so it can be passed
            // straight to Assign or CopyTo.
            Checker.NotNull(dim, 1, null);
            VectorAssignable<T> result = Matrixs.NewVector<T>(dim.Dim);
            return result;
        }

        /// <summary>
        /// Creates new result matrix which dimentions equal those of this model function.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="dim"> An object about dimentions. </param>
        /// <returns> A new result matrix, all values of which are zero. </returns>
        public static MatrixAssignable<T> NewMatrix<T>(this IModelFunction<T> dim)
        {
            // The matrix is square, Dim by Dim, which is the shape MakeHessianMatrix checks for.
            Checker.NotNull(dim, 1, null);
            MatrixAssignable<T> result = Matrixs.NewMatrix<T>(dim.Dim, dim.Dim);
            return result;
        }

        #endregion IModelFunction<T>

        #region IMinimizationResult<T>

        #region LogLikelihood

        /// <summary>
        /// Calculates log Likelihood value in the case of Likelihood Maximization.
        /// Be careful, in the case of Likelihood AIC, this value is ** minus maximum ** *Likelihood*.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A log likelihood. </returns>
        public static T LogLikelihoodMax<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // CostMin is a minimized cost, so its negation is the maximized log likelihood. This
            // only holds when the cost is the negative log likelihood.
            T returnVal = OperationInfo.Func<T>.Negate(result.CostMin);
            return returnVal;
        }

        /// <summary>
        /// Calculates log likelihood of estimation of zero dimentional model in the case of Likelihood Maximization.
        /// This value does not consider about conditions.
        /// Be careful, in the case of Likelihood AIC, this value is ** minus maximum ** *Likelihood*.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A log likelihood. </returns>
        public static T LogLikelihoodZero<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // The zero-dimensional model's cost is negated the same way. Conditions are not taken
            // into account here.
            T returnVal = OperationInfo.Func<T>.Negate(result.CostZero);
            return returnVal;
        }

        /// <summary>
        /// Calculates the ratio of log likelihood zero model and minimized result.
        /// This ratio does not consider about conditions.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A log Likelihood Ratio. </returns>
        public static T LogLikelihoodRatio<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // For likelihood fits the log likelihood ratio is the same quantity as CostRatio, so
            // this simply forwards to it.
            return result.CostRatio();
        }

        /// <summary>
        /// Calculates the adjusted ratio of log likelihood zero model and minimized result.
        /// This ratio does not consider about conditions.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A adjusted log Likelihood Ratio. </returns>
        public static T LogLikelihoodRatioAdjusted<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // This forwards to CostRatioAdjusted, which uses the freedom-weighted averages rather
            // than the raw costs.
            return result.CostRatioAdjusted();
        }

        #endregion LogLikelihood

        #region ModelFunction

        /// <summary>
        /// Gets parameter dimentions of the model function, which used in this estimation.
        /// This value means not included in ParameterUsage.Dummy.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> Degree of freedom. </returns>
        public static int ModelFreedom<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // Parameters used as conditions are not counted as free. For example, Dim 4 with
            // ConditionDim 1 gives 3.
            return result.Dim - result.ConditionDim;
        }

        /// <summary>
        /// Gets model estimation freedom, which equals to the difference between model freedom and total freedom.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A freedom. </returns>
        public static int EstimationFreedom<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // This is what is left after the model takes its share. With DataCount 100,
            // ConditionDim 1 and Dim 4, it is 99 - 3 = 96. When this reaches zero,
            // EstimationFluctuationAverage divides by zero.
            int returnVal = result.TotalFreedom() - result.ModelFreedom();
            return returnVal;
        }

        /// <summary>
        /// Gets freedom which equals to DataCount minus Condition dimention.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A total freedom. </returns>
        public static int TotalFreedom<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // With DataCount 100 and ConditionDim 1 this gives 99.
            return result.DataCount - result.ConditionDim;
        }

        /// <summary>
        /// Gets value which is subtarcted minimum cost value from 0 dimelsional function cost value.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A difference between model and zero model. </returns>
        public static T CostImproved<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // This is positive when the fitted model lowers the cost below that of the zero model.
            T returnVal = OperationInfo.Func<T>.Subtract(result.CostZero, result.CostMin);
            return returnVal;
        }

        /// <summary>
        /// Gets ratio between minimum cost value and 0 dimelsional function cost value.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A difference between model and zero model. </returns>
        public static T CostRatio<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // This is (CostZero - CostMin) / CostZero, which has the form of R squared. For
            // example, CostZero 50 and CostMin 10 give 0.8.
            T returnVal = OperationInfo.Func<T>.Divide(result.CostImproved(), result.CostZero);
            return returnVal;
        }

        /// <summary>
        /// Gets adjusted ratio between minimum cost value and 0 dimelsional function cost value.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> A difference between model and zero model. </returns>
        public static T CostRatioAdjusted<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // The result is 1 - (CostMin / EstimationFreedom) / (CostZero / TotalFreedom). With
            // the numbers above, 1 - (10/96)/(50/99) is about 0.794. This depends on
            // EstimationFreedom and TotalFreedom both being nonzero.
            T returnVal = OperationInfo.Func<T>.Subtract(OperationInfo.One<T>(), OperationInfo.Func<T>.Divide(result.EstimationFluctuationAverage(), result.TotalFluctuationAverage()));
            return returnVal;
        }

        /// <summary>
        /// Gets fluctuation average, which equals to CostImproved divided by ModelDimention.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> An average of model fluctuation. </returns>
        public static T ModelFluctuationAverage<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // ModelFreedom is zero when every parameter is a condition. In that case this divides
            // by zero.
            T returnVal = OperationInfo.Func<T>.Divide(result.CostImproved(), OperationInfo.ConstInt<T>(result.ModelFreedom()));
            return returnVal;
        }

        /// <summary>
        /// Gets fluctuation average, which equals to CostMin(a.k.a EstimationCost) divided by EstimationDimention.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> An average of estimation fluctuation. </returns>
        public static T EstimationFluctuationAverage<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // This is the residual mean square, the denominator of the F value below.
            T returnVal = OperationInfo.Func<T>.Divide(result.CostMin, OperationInfo.ConstInt<T>(result.EstimationFreedom()));
            return returnVal;
        }

        /// <summary>
        /// Gets fluctuation average, which equals to CostZero divided by TotalDimention.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> An average of total fluctuation. </returns>
        public static T TotalFluctuationAverage<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // This uses the same freedom as the adjusted ratio, so the two stay consistent.
            T returnVal = OperationInfo.Func<T>.Divide(result.CostZero, OperationInfo.ConstInt<T>(result.TotalFreedom()));
            return returnVal;
        }

        /// <summary>
        /// Gets ModelFValue, which equals to ModelFluctuationAverage divided by EstimationFluctuationAverage.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> An fValue of the model. </returns>
        public static T ModelFValue<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // This is F = (CostImproved / ModelFreedom) / (CostMin / EstimationFreedom). With the
            // sample numbers, (40/3)/(10/96) = 128.
            T returnVal = OperationInfo.Func<T>.Divide(result.ModelFluctuationAverage(), result.EstimationFluctuationAverage());
            return returnVal;
        }

        /// <summary>
        /// Gets ModelPValue, which indicates the confidence of the model against the true zero model.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <returns> An pValue of the model. </returns>
        public static T ModelPValue<T>(this IMinimizationResult<T> result)
        {
            Checker.NotNull(result, 1, null);
            // The numerator and denominator freedoms must be passed in this order, because they
            // match the order of the F value's two averages.
            T returnVal = Statistics.FDist(result.ModelFreedom(), result.EstimationFreedom(), result.ModelFValue());
            return returnVal;
        }

        #endregion ModelFunction
        
        #region PropertyInfo

        /// <summary>
        /// Exceeds index operator and gets name of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A name of the parameter. </returns>
        [EstimationResult(Index = int.MinValue)]
        public static string ParameterName<T>(this IMinimizationResult<T> result, int index)
        {
            // Because the Index is the lowest of all, this column is written first in the
            // parameter table.
            Checker.NotNull(result, 1, null);
            return result[index].Name;
        }

        /// <summary>
        /// Exceeds index operator and gets the usage of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A usage of the parameter. </returns>
        [EstimationResult(Index = int.MinValue + 1)]
        public static ParameterUsage Usage<T>(this IMinimizationResult<T> result, int index)
        {
            // The Index places this second in the table, after the name.
            Checker.NotNull(result, 1, null);
            return result[index].Usage;
        }

        /// <summary>
        /// Exceeds index operator and gets a value of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A value of the parameter. </returns>
        [EstimationResult(ExpOutput = true, Index = int.MinValue + 4)]
        public static T ParameterValue<T>(this IMinimizationResult<T> result, int index)
        {
            // ExpOutput makes the table format this value with the exp format.
            Checker.NotNull(result, 1, null);
            return result[index].Value;
        }

        /// <summary>
        /// Exceeds index operator and gets a value name of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A value name of the parameter. </returns>
        [EstimationResult(Index = int.MinValue + 2)]
        public static string ValueName<T>(this IMinimizationResult<T> result, int index)
        {
            Checker.NotNull(result, 1, null);
            // A parameter may target several data heads. Their names are joined with "|", and no
            // targets gives an empty cell.
            string returnVal = result[index].CoefficientTargets.Select(target => target.Name).ToSingleString("|");
            return returnVal;
        }

        /// <summary>
        /// Exceeds index operator and gets a type name of value of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A type name of value of the parameter. </returns>
        [EstimationResult(Index = int.MinValue + 3)]
        public static string ValueType<T>(this IMinimizationResult<T> result, int index)
        {
            Checker.NotNull(result, 1, null);
            // Distinct collapses targets that share a value type, so a type is listed once.
            string returnVal = result[index].CoefficientTargets.Select(target => target.ValueType.ToTypeString()).Distinct().ToSingleString("|");
            return returnVal;
        }

        /// <summary>
        /// Exceeds index operator and gets t-value of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A t-value of the parameter. </returns>
        [EstimationResult(Index = 16)]
        public static T TValue<T>(this IMinimizationResult<T> result, int index, bool quick = false)
        {
            Checker.NotNull(result, 1, null);
            // t = value / standard error, using the quick or full standard error as asked.
            T returnVal = OperationInfo.Func<T>.Divide(result[index].Value, result.StandardError(index, quick));
            return returnVal;
        }

        /// <summary>
        /// Exceeds index operator and gets p-value of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A p-value of the parameter. </returns>
        [EstimationResult(ExpOutput = true, Index = 17)]
        public static T PValue<T>(this IMinimizationResult<T> result, int index, bool quick = false)
        {
            Checker.NotNull(result, 1, null);
            T tValue = result.TValue(index, quick);
            // For a negative parameter value the t value is negated before the lookup, so TDist
            // sees the t value with the value's sign removed.
            if (OperationInfo.Info<T>().Compare(result[index].Value, OperationInfo.ConstInt<T>(0)) < 0)
            {
                tValue = OperationInfo.Func<T>.Negate(tValue);
            }

            // EstimationFreedom is the residual freedom, the same one that the F test uses.
            T returnVal = Statistics.TDist(result.EstimationFreedom(), tValue);
            return returnVal;
        }

        /// <summary>
        /// Exceeds index operator and gets a test result, which represents P = 0.1(*), 0.05(**), 0.01(***) or 0.001(****) or not of the parameter.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="index"> An index. </param>
        /// <returns> A significance mark of the parameter. </returns>
        [EstimationResult(Index = 18)]
        public static string PValueCheck<T>(this IMinimizationResult<T> result, int index, bool quick = false)
        {
            Checker.NotNull(result, 1, null);
            T tValue = result.PValue(index, quick);
            // The tests go from the strictest threshold down. The first match wins, so reordering
            // them would change which stars are shown.
            if (OperationInfo.Func<T>.LessThan(tValue, OperationInfo.ConstReal<T>(0.001)))
            {
                return "****";
            }
            if (OperationInfo.Func<T>.LessThan(tValue, OperationInfo.ConstReal<T>(0.01)))
            {
                return "***";
            }
            if (OperationInfo.Func<T>.LessThan(tValue, OperationInfo.ConstReal<T>(0.05)))
            {
                return "**";
            }
            if (OperationInfo.Func<T>.LessThan(tValue, OperationInfo.ConstReal<T>(0.1)))
            {
                return "*";
            }
            // An empty string marks a p value of 0.1 or more.
            return "";
        }
        
        #endregion PropertyInfo

        #region WriteResult

        /// <summary>
        /// Writes result (both PropertyInfo and MethodInfo).
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result, which is writed. </param>
        /// <param name="tableWriter"> A table writer, which writes. </param>
        /// <param name="realFormat"> A number format about T. </param>
        /// <param name="expFormat"> A number format about T, which uses exp output. </param>
        public static void WriteResult<T>(this IMinimizationResult<T> result, TableWriter tableWriter, NumberFormat realFormat = null, NumberFormat expFormat = null, bool quick = false)
        {
            #region Assertion
            
            // The result is checked with NotNull but tableWriter with ArgumentNotNull, so they
            // raise through different checks.
            Checker.NotNull(result, 1, null);
            Checker.ArgumentNotNull(tableWriter, 1, null);

            #endregion Assertion

            // Formats

            if (realFormat == null)
            {
                // When no format is given, plain values fall back to float formatting.
                realFormat = NumberFormats.DefaultFloat;
            }
            if (expFormat == null)
            {
                // Values marked ExpOutput fall back to double formatting.
                expFormat = NumberFormats.DefaultDouble;
            }

            // Model

            result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => result.ModelName));
            // The cast to object is needed so the lambda selects a property of enum type for
            // GetProperty.
            result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => (object)result.ModelType));
            // Likelihood fits report ratios under likelihood names, plus both log likelihoods.
            // Other fits report only the cost ratios.
            if (result.ModelType == ModelEstimatingType.LikelihoodMaximization)
            {
                result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodRatio()));
                result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodRatioAdjusted()));
                result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodMax()));
                result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.LogLikelihoodZero()));
            }
            else
            {
                result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.CostRatio()));
                result.WriteLine(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.CostRatioAdjusted()));
            }
            result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => result.DataCount));
            result.WriteLine(tableWriter, realFormat, ModuleInfo.GetProperty(() => result.ConditionDim));
            tableWriter.WriteLine();
            result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.ModelFValue()));
            result.WriteLine(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.ModelPValue()));
            tableWriter.WriteLine();

            // Results of whole estimation

            foreach (var att_prop in result.GetType().GetProperties().Where(prop => { return !prop.IsStatic() && prop.GetIndexParameters().Length == 0; }).ZipKey(prop => prop.GetCustomAttributes(typeof(EstimationResultAttribute), true).Select(att => att as EstimationResultAttribute).Where().FirstOrDefault()).Where(att_prop => { return att_prop.Key != null; }).OrderBy(att_prop => { return att_prop.Key.Index; }))
            {
                result.WriteLine(tableWriter, att_prop.Key.ExpOutput ? expFormat : realFormat, att_prop.Value);
            }
            tableWriter.WriteLine();
            tableWriter.WriteLine();

            // Three rows are written, model, estimation and total, each showing freedom, cost and
            // average. This lays out the F table behind ModelFValue.
            result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.ModelFreedom()));
            result.Write(tableWriter, expFormat, ModuleInfo.GetMethod(() => result.CostImproved()));
            result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.ModelFluctuationAverage()));
            tableWriter.WriteLine();
            result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.EstimationFreedom()));
            result.Write(tableWriter, expFormat, ModuleInfo.GetProperty(() => result.CostMin));
            result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.EstimationFluctuationAverage()));
            tableWriter.WriteLine();
            result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.TotalFreedom()));
            result.Write(tableWriter, expFormat, ModuleInfo.GetProperty(() => result.CostZero));
            result.Write(tableWriter, realFormat, ModuleInfo.GetMethod(() => result.TotalFluctuationAverage()));
            tableWriter.WriteLine();
            tableWriter.WriteLine();

            // Results of each parameter

            result.WriteTable(tableWriter, realFormat, expFormat, quick,
                TypeInference.Array(
                    ModuleInfo.GetMethod(() => result.ParameterName(0)),
                    ModuleInfo.GetMethod(() => result.Usage(0)),
                    ModuleInfo.GetMethod(() => result.ValueName(0)),
                    ModuleInfo.GetMethod(() => result.ValueType(0)),
                    ModuleInfo.GetMethod(() => result.ParameterValue(0)),
                    ModuleInfo.GetMethod(() => result.StandardError(0, quick)),
                    ModuleInfo.GetMethod(() => result.TValue(0, quick)),
                    ModuleInfo.GetMethod(() => result.PValue(0, quick)),
                    ModuleInfo.GetMethod(() => result.PValueCheck(0, quick)))
                .ConcatItem(result.GetType().GetMethods()));
            tableWriter.WriteLine();
            tableWriter.WriteLine();

            // Results of sub estimation

            foreach (var sub in result.SubordinateResults)
            {
                tableWriter.WriteLine("#   Sub Model >>>");
                sub.WriteResult(tableWriter, realFormat, expFormat, quick);
                tableWriter.WriteLine("#   --- -----");
                tableWriter.WriteLine();
                tableWriter.WriteLine();
            }

            // This is a separator of 127 '#' characters before the information block.
            tableWriter.WriteLine('#'.Repeat(127));
            result.WriteInformation(tableWriter);
        }

        /// <summary>
        /// Exceeds TableWriter and writes property with WriteNextLine.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="tableWriter"> A writing table writer. </param>
        /// <param name="format"> A format about T. </param>
        /// <param name="info"> A PropertyInfo, which have to be written. </param>
        private static void WriteLine<T>(this IMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, PropertyInfo info)
        {
            // Write puts the cell, and this then ends the row.
            result.Write(tableWriter, format, info);
            tableWriter.WriteLine();
        }

        /// <summary>
        /// Exceeds TableWriter and writes method with WriteNextLine.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="tableWriter"> A writing table writer. </param>
        /// <param name="format"> A format about T. </param>
        /// <param name="info"> A MethodInfo, which have to be written. </param>
        private static void WriteLine<T>(this IMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, MethodInfo info)
        {
            result.Write(tableWriter, format, info);
            tableWriter.WriteLine();
        }

        /// <summary>
        /// Exceeds TableWriter and writes property with WriteNextTableItems.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="tableWriter"> A writing table writer. </param>
        /// <param name="format"> A format about T. </param>
        /// <param name="info"> A PropertyInfo, which have to be written. </param>
        private static void Write<T>(this IMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, PropertyInfo info)
        {
            object value;
            // Properties of type T go through the number format. Any other type is written as its
            // raw object value.
            if (info.PropertyType == typeof(T))
            {
                var prop = ExpressionForDelegates.ToDelegate<T>(info, (object)result);
                value = OperationInfoConverter.ToString(prop.Get(), format);
            }
            else
            {
                var prop = ExpressionForDelegates.ToDelegate<IMinimizationResult<T>>(info, result);
                value = ((IProperty)prop).Get();
            }
            tableWriter.WriteNextTableItems(info.Name, value);
        }

        /// <summary>
        /// Exceeds TableWriter and writes method with WriteNextTableItems.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="tableWriter"> A writing table writer. </param>
        /// <param name="format"> A format about T. </param>
        /// <param name="info"> A MethodInfo, which have to be written. </param>
        private static void Write<T>(this IMinimizationResult<T> result, TableWriter tableWriter, NumberFormat format, MethodInfo info)
        {
            object value = null;
            if (info.IsStatic)
            {
                // Static methods are extension methods here, so the result is passed as their only
                // argument. Non-static methods are called with no arguments.
                value = info.Invoke(null, new object[] { result });
            }
            else
            {
                value = info.Invoke(result, null);
            }
            // Only values of type T are formatted. Ints, strings and nulls are written as they
            // are.
            if (value != null && value is T)
            {
                value = OperationInfoConverter.ToString((T)value, format);
            }
            tableWriter.WriteNextTableItems(info.Name, value);
        }

        /// <summary>
        /// Exceeds ierarchy of TableWriter and writes methods with ParameterInfo with [param] index (named as 'infos'). 
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="result"> A minimization result. </param>
        /// <param name="tableWriter"> A writing table writer. </param>
        /// <param name="realFormat"> A format about T. </param>
        /// <param name="expFormat"> A format about T, which uses exp output. </param>
        /// <param name="infos"> MethodInfos with [param] index, which have to be invoked. </param>
        private static void WriteTable<T>(this IMinimizationResult<T> result, TableWriter tableWriter, NumberFormat realFormat, NumberFormat expFormat, bool quick, IEnumerable<MethodInfo> infos)
        {
            #region Classify

            // Methods are deduplicated by name, keeping the first occurrence, so the listed
            // columns take priority over reflected ones with the same name.
            KeyValuePair<ParameterInfo[], MethodInfo>[] indexInfos = infos.Distinct(info => info.Name).Where().ZipKey(info => info.GetParameters()).ToArray();

            // Methods taking two ints, with or without a trailing bool, are written as Dim by Dim
            // blocks. Static ones need a first parameter that the runtime type inherits. The bool
            // is bound to quick.
            var indexedFuncs =
                indexInfos
                .Where(info => { return !info.Value.IsStatic && info.Key.Length == 2 && info.Key[0].ParameterType == typeof(int) && info.Key[1].ParameterType == typeof(int); })
                .SelectValue()
                .ZipKey(info => ExpressionForDelegates.ToDynamicDelegate<Func<object, int, int, object>>(info))
                .Concat(
                    indexInfos
                    .Where(info => { return !info.Value.IsStatic && info.Key.Length == 3 && info.Key[0].ParameterType == typeof(int) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(bool); })
                    .SelectValue()
                    .ZipKey(info => ExpressionForDelegates.ToDynamicDelegate<Func<object, int, int, object>>(info, quick))
                    )
                .Concat(
                    indexInfos
                    .Where(info => { return info.Value.IsStatic && info.Key.Length == 3 && result.GetType().Inherits(info.Key[0].ParameterType) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(int); })
                    .SelectValue()
                    .ZipKey(info => ExpressionForDelegates.ToDelegate<Func<object, int, int, object>>(info, null))
                    )
                .Concat(
                    indexInfos
                    .Where(info => { return info.Value.IsStatic && info.Key.Length == 4 && result.GetType().Inherits(info.Key[0].ParameterType) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(int) && info.Key[3].ParameterType == typeof(bool); })
                    .SelectValue()
                    .ZipKey(info => ExpressionForDelegates.ToDelegate<Func<object, int, int, object>>(info, null, quick))
                    );

            // Methods taking one index, in the same four shapes, become columns of the
            // per-parameter table.
            var oneIndexFuncs =
                indexInfos
                .Where(info => { return !info.Value.IsStatic && info.Key.Length == 1 && info.Key[0].ParameterType == typeof(int); })
                .SelectValue()
                .ZipKey(info => ExpressionForDelegates.ToDynamicDelegate<Func<object, int, object>>(info))
                .Concat(
                    indexInfos
                    .Where(info => { return !info.Value.IsStatic && info.Key.Length == 2 && info.Key[0].ParameterType == typeof(int) && info.Key[1].ParameterType == typeof(bool); })
                    .SelectValue()
                    .ZipKey(info => ExpressionForDelegates.ToDynamicDelegate<Func<object, int, object>>(info, quick))
                    )
                .Concat(
                    indexInfos
                    .Where(info => { return info.Value.IsStatic && info.Key.Length == 2 && result.GetType().Inherits(info.Key[0].ParameterType) && info.Key[1].ParameterType == typeof(int); })
                    .SelectValue()
                    .ZipKey(info => ExpressionForDelegates.ToDelegate<Func<object, int, object>>(info, null))
                    )
                .Concat(
                    indexInfos
                    .Where(info => { return info.Value.IsStatic && info.Key.Length == 3 && result.GetType().Inherits(info.Key[0].ParameterType) && info.Key[1].ParameterType == typeof(int) && info.Key[2].ParameterType == typeof(bool); })
                    .SelectValue()
                    .ZipKey(info => ExpressionForDelegates.ToDelegate<Func<object, int, object>>(info, null, quick))
                    );

            // Columns without EstimationResultAttribute sort at Index 0, which puts them between
            // the negative-indexed name columns and the statistics at 16 to 18.
            var funcs =
                oneIndexFuncs
                .ZipKey(pair => pair.Value.GetCustomAttributes(typeof(EstimationResultAttribute), true).Select(att => att as EstimationResultAttribute).Where().FirstOrDefault())
                .OrderBy(att_info => TypeInference.Cash(att_info.Key).IfNotNull(att => att.Index, 0))
                .Select(att_info => new { Method = att_info.Value.Value, Func = att_info.Value.Key, ExpOutput = TypeInference.Cash(att_info.Key).IfNotNull(att => att.ExpOutput, false) })
                .ToArray();

            #endregion

            #region Write

            foreach (var pair in indexedFuncs)
            {
                // Each two-index function gets a titled block whose cell i, j is the function at i
                // and j.
                tableWriter.WriteNextLine().WriteLine(pair.Value.Name);
                var indexes = Enumerable.Range(0, result.Dim);
                tableWriter.WriteNextTableItems(indexes.Select(i => indexes.Select(j => pair.Key(result, i, j)))).WriteNextLine().WriteNextLine();
            }

            // Write head

            tableWriter.WriteNextLine().WriteNextTableItems(funcs.Select(col => col.Method.Name).ConcatItem("Parameters")).WriteLine();
            // There is one row per parameter, in the order of the result's indexer.
            for (int i = 0; i < result.Dim; i++)
            {
                tableWriter.WriteNextTableItems(funcs.Select(col =>
                {
                    // Only columns that return T are formatted. Columns of other types are written
                    // as returned.
                    if (col.Method.ReturnType != typeof(T))
                    {
                        return col.Func(result, i);
                    }
                    return OperationInfoConverter.ToString((T)col.Func(result, i), col.ExpOutput ? expFormat : realFormat);
                })).WriteLine();
            }

            #endregion
        }
        
        #endregion
        
        #endregion IMinimizationResult<T>
        
        #region ModelFunctionExtensions

        /// <summary>
        /// Copies result vector to this model function.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="function"> A model function, which receives result vector. </param>
        /// <param name="vector"> A vector, which have to be received by this model function. </param>
        public static void Assign<T>(this IModelFunction<T> function, IVector<T> vector)
        {
            Checker.ArgumentNotNull(function, 1, null);
            Checker.ArgumentNotNull(vector, 1, null);
            // The lengths must match exactly. A shorter vector is refused rather than partly
            // copied.
            Checker.ArgumentTrue(function.Dim == vector.Dim, 1, null);

            for (int i = 0; i < function.Dim; i++)
            {
                // Parameters are set one at a time through the indexer, so each Value setter runs
                // in turn.
                function[i].Value = vector[i];
            }
        }

        /// <summary>
        /// Copies parameters of model function to the result vector.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="function"> A model function, which have to send parameter values. </param>
        /// <param name="vector"> A vector, which receives parameter values from model function. </param>
        public static void CopyTo<T>(this IModelFunction<T> function, IVectorSetter<T> vector)
        {
            Checker.ArgumentNotNull(function, 1, null);
            Checker.ArgumentNotNull(vector, 1, null);
            Checker.ArgumentTrue(function.Dim == vector.Dim, 1, null);

            for (int i = 0; i < function.Dim; i++)
            {
                // This is the inverse of Assign.
                vector[i] = function[i].Value;
            }
        }

        /// <summary>
        /// Calculates the gradient of the cost of model function at the current parameters.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="function"> A model function, which is searched as minimum. </param>
        /// <param name="gradient"> A vector, which sets a gradient of function at this point. </param>
        /// <param name="epsilonMul"> A epsion, which is used for multipling parameter in calculating of gradient. </param>
        /// <param name="epsilonAdd"> A epsion, which is used for elemental value of parameter in calculating of gradient. </param>
        public static void MakeGradientVector<T>(this IModelFunction<T> function, IVectorSetter<T> gradient, T epsilonMul, T epsilonAdd)
        {
            Checker.ArgumentNotNull(function, 1, null);
            Checker.ArgumentNotNull(gradient, 1, null);
            Checker.ArgumentTrue(function.Dim == gradient.Dim, 1, null);

            var Info = OperationInfo.Info<T>();
            var Add = OperationInfo.Func<T>.Add;
            var Subtract = OperationInfo.Func<T>.Subtract;
            var Multiply = OperationInfo.Func<T>.Multiply;
            var Divide = OperationInfo.Func<T>.Divide;

            for (int i = 0; i < gradient.Dim; i++)
            {
                T param = function[i].Value;

                // The step is relative to the parameter: with epsilonMul 1e-6 and a parameter of
                // 2, the step is 2e-6. At a parameter of 0 the relative step is zero, so the
                // absolute epsilonAdd is used instead.
                T eps = Multiply(epsilonMul, param);
                if (Info.IsSameValue(eps, 0))
                {
                    eps = epsilonAdd;
                }

                // This is a central difference, (f(p+h) - f(p-h)) / 2h, which needs two
                // evaluations per parameter.
                function[i].Value = Add(param, eps);
                T costAdd = function.Calculate();
                function[i].Value = Subtract(param, eps);
                T costMinus = function.Calculate();

                gradient[i] = Divide(Subtract(costAdd, costMinus), Add(eps, eps));

                // The original value must be restored before the next i, or later components would
                // be taken at a shifted point.
                function[i].Value = param;
            }
        }

        /// <summary>
        /// Calculates Hessian matrix by usual definition.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="function"> A model function, which is searched as minimum. </param>
        /// <param name="hessian"> A matrix, which sets a gradient of function at this point. </param>
        /// <param name="epsilonMul"> A epsion, which is used for multipling parameter in calculating of gradient. </param>
        /// <param name="epsilonAdd"> A epsion, which is used for elemental value of parameter in calculating of gradient. </param>
        public static void MakeHessianMatrix<T>(this IModelFunction<T> function, IMatrixSetter<T> hessian, T epsilonMul, T epsilonAdd)
        {
            Checker.ArgumentNotNull(function, 1, null);
            Checker.ArgumentNotNull(hessian, 1, null);
            Checker.ArgumentTrue(function.Dim == hessian.DimI, 1, null);
            Checker.ArgumentTrue(function.Dim == hessian.DimJ, 1, null);

            var Info = OperationInfo.Info<T>();
            var Add = OperationInfo.Func<T>.Add;
            var Subtract = OperationInfo.Func<T>.Subtract;
            var Multiply = OperationInfo.Func<T>.Multiply;
            var Divide = OperationInfo.Func<T>.Divide;

            // The unshifted cost is evaluated once and reused for every diagonal entry.
            T currentCost = function.Calculate();

            for (int i = 0; i < hessian.DimI; i++)
            {
                T param = function[i].Value;
                T eps = Multiply(epsilonMul, param);
                if (Info.IsSameValue(eps, 0))
                {
                    eps = epsilonAdd;
                }

                T paramP = Add(param, eps);
                T paramM = Subtract(param, eps);

                // At this point only parameter i is shifted. The second difference is divided by
                // the step squared.
                function[i].Value = paramP;
                T PP = function.Calculate();
                function[i].Value = paramM;
                T PM = function.Calculate();
                hessian[i, i] = Divide(Subtract(Add(PP, PM), Add(currentCost, currentCost)), Multiply(eps, eps));
                // From here on eps holds twice the step, for the off-diagonal divisor.
                eps = Add(eps, eps);
                
                // For each other j, all four corner costs are evaluated, so every off-diagonal
                // pair is computed twice, once as [i,j] and once as [j,i].
                for (int j = 0; j < hessian.DimJ; j++)
                {
                    if (i != j)
                    {
                        T param2 = function[j].Value;
                        T eps2 = Multiply(epsilonMul, param2);
                        if (Info.IsSameValue(eps2, 0))
                        {
                            eps2 = epsilonAdd;
                        }

                        T param2P = Add(param2, eps2);
                        T param2M = Subtract(param2, eps2);
                        eps2 = Add(eps2, eps2);

                        // Parameter i must be set again here, because the previous j iteration
                        // left it at paramM.
                        function[i].Value = paramP;
                        function[j].Value = param2P;
                        T PP2 = function.Calculate();
                        function[j].Value = param2M;
                        T PM2 = function.Calculate();
                        function[i].Value = paramM;
                        function[j].Value = param2P;
                        T MP2 = function.Calculate();
                        function[j].Value = param2M;
                        T MM2 = function.Calculate();

                        // This is (f++ + f--) - (f+- + f-+) over (2h)(2k), where both eps and eps2
                        // have already been doubled.
                        hessian[i, j] = Divide(Subtract(Add(PP2, MM2), Add(PM2, MP2)), Multiply(eps, eps2));

                        // Only j is restored here. Parameter i is restored after the inner loop.
                        function[j].Value = param2;
                    }
                }

                // After this every parameter holds its original value again.
                function[i].Value = param;
            }
        }

        /// <summary>
        /// Calculates only one parameter of Hessian matrix.
        /// </summary>
        /// <typeparam name="T"> A value type of mathematical elements. </typeparam>
        /// <param name="function"> A model function, which is searched as minimum. </param>
        /// <param name="i"> An index, which expresses hessian parameter's index. </param>
        /// <param name="epsilonMul"> A epsion, which is used for multipling parameter in calculating of gradient. </param>
        /// <param name="epsilonAdd"> A epsion, which is used for elemental value of parameter in calculating of gradient. </param>
        /// <param name="currentCost"> An initial cost. </param>
        /// <returns> A parameter of Hessian matrix. </returns>
        public static T MakeHessianValue<T>(this IModelFunction<T> function, int i, T epsilonMul, T epsilonAdd, T currentCost)
        {
            // This does no argument checks. It gives the diagonal entry of MakeHessianMatrix
            // without building the whole matrix. The caller supplies currentCost, which must be
            // the cost at the present parameters.
            var Info = OperationInfo.Info<T>();
            var Add = OperationInfo.Func<T>.Add;
            var Subtract = OperationInfo.Func<T>.Subtract;
            var Multiply = OperationInfo.Func<T>.Multiply;
            var Divide = OperationInfo.Func<T>.Divide;
            {
                T param = function[i].Value;
                T eps = Multiply(epsilonMul, param);
                if (Info.IsSameValue(eps, 0))
                {
                    eps = epsilonAdd;
                }
                {
                    T paramP = Add(param, eps);
                    T paramM = Subtract(param, eps);

                    function[i].Value = paramP;
                    T PP = function.Calculate();
                    function[i].Value = paramM;
                    T PM = function.Calculate();
                    T result = Divide(Subtract(Add(PP, PM), Add(currentCost, currentCost)), Multiply(eps, eps));

                    // Return values
                    function[i].Value = param;
                    // The parameter is restored before returning. If Calculate throws, it is left
                    // shifted.
                    return result;
                }
            }
        }
        
        #endregion

        #region IModelParameter

        /// <summary>
        /// Converts IModelParameter to string expression about type, name, usage and result name.
        /// </summary>
        /// <param name="param"> A informatoin of parameter. </param>
        /// <returns> A information of the parameter. </returns>
        public static string ToStringInformation(this IModelParameter param)
        {
            Checker.NotNull(param, 1, null);
            // An example of the output is "double b : Coefficient [x, y]", where the targets are
            // joined by ", ".
            string returnVal = param.ParameterType.ToTypeString() + " " + param.Name + " : " + param.Usage + " [" + param.CoefficientTargets.Select(target => target.Name).ToSingleString(", ") + "]";
            return returnVal;
        }

        /// <summary>
        /// Converts IModelParameter to ModelParameter as a copy.
        /// In this case, information of parameter conditions are lost.
        /// </summary>
        /// <param name="core"> A informatoin of parameter. </param>
        /// <returns> A ModelParameter converted from IModelParameter. </returns>
        public static ModelParameter ToModelParameter(this IModelParameter core)
        {
            // Per the summary, the copy carries no condition information.
            ModelParameter newParameter = ModelParameter.FromCopy(core);
            return newParameter;
        }

        /// <summary>
        /// Creates ModelParameter which has no target.
        /// </summary>
        /// <param name="name"> A string, which expresses name of the model paramter. </param>
        /// <param name="type"> A type, which expresses type of the model paramter. </param>
        /// <param name="usage"> An usage, which expresses usage of the model paramter. </param>
        /// <returns> A ModelParameter. </returns>
        public static ModelParameter ToModelParameter(this string name, Type type, ParameterUsage usage = ParameterUsage.Dummy)
        {
            // A null target list gives a parameter with no targets. The usage defaults to Dummy.
            ModelParameter newParameter = ModelParameter.FromName(name, type, usage, null);
            return newParameter;
        }

        /// <summary>
        /// Creates ModelParameter which have some conditions.
        /// </summary>
        /// <param name="name"> A string, which expresses name of the model paramter. </param>
        /// <param name="type"> A type, which expresses type of the model paramter. </param>
        /// <param name="usage"> An usage, which expresses usage of the model paramter. </param>
        /// <param name="target"> A head, which expresses variable targeted to condition. </param>
        /// <param name="targets"> A heads, which expresses variables targeted to condition. </param>
        /// <returns> A ModelParameter. </returns>
        public static ModelParameter ToModelParameter(this string name, Type type, ParameterUsage usage, IDataHead target, params IDataHead[] targets)
        {
            // The single target is put first and nulls are filtered out, so passing a null target
            // is allowed.
            ModelParameter newParameter = ModelParameter.FromName(name, type, usage, targets.ConcatInFirst(target).Where());
            return newParameter;
        }

        /// <summary>
        /// Creates ModelParameter which have some conditions whos usage is Coefficient.
        /// </summary>
        /// <param name="name"> A string, which expresses name of the model paramter. </param>
        /// <param name="type"> A type, which expresses type of the model paramter. </param>
        /// <param name="target"> A head, which expresses variable targeted to condition. </param>
        /// <param name="targets"> A heads, which expresses variables targeted to condition. </param>
        /// <returns> A ModelParameter. </returns>
        public static ModelParameter ToModelParameter(this string name, Type type, IDataHead target, params IDataHead[] targets)
        {
            // This is a shorthand that fixes the usage to Coefficient.
            ModelParameter newParameter = name.ToModelParameter(type, ParameterUsage.Coefficient, target, targets);
            return newParameter;
        }

        #endregion IModelParameter

        #region IDataHead

        /// <summary>
        /// Gets implemention expression about this IDataHead.
        /// This is regarded as "&lt;&gt;"'s blocks from last.
        /// </summary>
        /// <param name="head"> A head of a value. </param>
        /// <returns> An implementions string. </returns>
        public static string Implemention(this IDataHead head)
        {
            // The match is greedy, so for "x<a><b>" the whole "<a><b>" is returned. A name without
            // '<' gives an empty string.
            string result = head.Name.AllMatchOf("<.+>")
                .Select(m => m.Value)
                .ToSingleString();
            return result;
        }

        /// <summary>
        /// Gets implemention-removed name about this IDataHead.
        /// </summary>
        /// <param name="head"> A head of a value. </param>
        /// <returns> A implemention-removed name of this IDataHead.. </returns>
        public static string ImplementionBaseName(this IDataHead head)
        {
            // This is the same greedy pattern, so everything from the first '<' to the last '>' is
            // removed.
            string result = head.Name.ReplaceByRegexWithoutTags("<.+>", "");
            return result;
        }

        /// <summary>
        /// Gets implemention-removed name about this IDataHead.
        /// </summary>
        /// <param name="head"> A head of a value. </param>
        /// <returns> A implemention-removed name of this IDataHead.. </returns>
        public static DataHead ImplementionBase(this IDataHead head)
        {
            Checker.ArgumentNotNull(head, 1, null);
            // A name without '<' is converted as it is, and its value type and any extra data on
            // the head are kept.
            if (!head.Name.Contains('<'))
            {
                return head.ToDataHead();
            }

            // The rebuilt head keeps only the value type and gets an empty extra-data list.
            var core = head.ImplementionBaseName().ToDataHead(head.ValueType, new KeyValuePair<string, string>[] { });
            return core;
        }

        /// <summary>
        /// Creates new head which has additional implemention expression.
        /// </summary>
        /// <param name="head"> A head of a value. </param>
        /// <param name="parameter"> A model parameter who implements the head. </param>
        /// <returns> An implemented IDataHead. </returns>
        public static DataHead Implement(this IDataHead head, IModelParameter parameter)
        {
            Checker.ArgumentNotNull(head, 1, null);
            Checker.ArgumentNotNull(parameter, 1, null);
            // For example, head "x" with parameter "b" becomes "x<b>". Each call appends one more
            // block.
            var core = (head.Name + '<' + parameter.Name + '>').ToDataHead(head.ValueType, new KeyValuePair<string, string>[] { });
            return core;
        }

        /// <summary>
        /// Checks whether the head is implemented by the parameter.
        /// </summary>
        /// <param name="head"> A head of a value. </param>
        /// <param name="parameter"> A model parameter, which is checked to impelement the head. </param>
        /// <returns> A check reslt. </returns>
        public static bool IsImplemented(this IDataHead head, IModelParameter parameter)
        {
            Checker.ArgumentNotNull(head, 1, null);
            Checker.ArgumentNotNull(parameter, 1, null);
            // This is a plain substring test. A block "<b>" anywhere in the name counts.
            bool returnVal = head.Name.Contains('<' + parameter.Name + '>');
            return returnVal;
        }

        /// <summary>
        /// Creates new head which has additional implemention expression.
        /// </summary>
        /// <param name="head"> A head of a value. </param>
        /// <param name="calculation"> A calculation, which is the meaning of the implemention. </param>
        /// <returns> An IDataHead. </returns>
        public static IDataHead Implement(this IDataHead head, FundamentalUnaryFunctions calculation)
        {
            Checker.ArgumentNotNull(head, 1, null);
            // Plus is treated as the identity, so it adds no block and returns the same head.
            if (calculation == FundamentalUnaryFunctions.Plus)
            {
                return head;
            }
            // Spaces are removed from the enum text so the block can be parsed back by
            // ImplementedCalculation.
            var core = (head.Name + '<' + calculation.ToString().Replace(" ", "") + '>').ToDataHead(head.ValueType, new KeyValuePair<string, string>[] { });
            return core;
        }
        
        /// <summary>
        /// Gets implemented calculation of the heads name.
        /// </summary>
        /// <param name="head"> A head of a value. </param>
        /// <returns> A calculation. </returns>
        public static FundamentalUnaryFunctions ImplementedCalculation(this IDataHead head)
        {
            Checker.ArgumentNotNull(head, 1, null);
            // Blocks that are not calculations parse as Plus and are skipped. The first real
            // calculation wins, and the default is Plus.
            return head.Name.AllMatchOf("<([^>]+)>")
                .Select(m => m.Groups[1].Value.To(FundamentalUnaryFunctions.Plus, null))
                .Where(calc => calc != FundamentalUnaryFunctions.Plus)
                .FirstOrDefault(FundamentalUnaryFunctions.Plus);
        }

        #endregion IDataHead

        #region ParameterUsage

        /// <summary>
        /// Judges whether usage is valid for a coefficient or not.
        /// </summary>
        /// <param name="usage"> A usage of a parameter. </param>
        /// <returns> A result, which is valid or not. </returns>
        public static bool IsCoefficient(this ParameterUsage usage)
        {
            // Only the three coefficient usages count. Every other usage, including Dummy, returns
            // false.
            switch (usage)
            {
                case ParameterUsage.Coefficient:
                case ParameterUsage.CoefficientWithError:
                case ParameterUsage.CoefficientErrorValue:
                    return true;
                default:
                    return false;
            }
        }
        
        #endregion ParameterUsage
    }
}
