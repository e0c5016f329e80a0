/*
 * Checks the analysis library against numbers worked out by hand from small inputs. The areas
 * covered are distribution quantiles, column statistics, regressions, downhill-simplex and
 * golden-section minimisation, parameter schemes, a logit model, hierarchical clustering, shortest
 * paths, angles and grid-square mesh codes. Shared helpers build the inputs: Columns makes named
 * statistic columns, Paraboloid gives a two-parameter cost with a known minimum, and Simplex sets
 * up a minimiser with a spread start. Two nested models fill in the per-record hooks of the record
 * and grouped-record bases, so the tests can see how those bases walk their data.
 */
using System;
using System.Linq;
using PelsaVan.Analysis;
using PelsaVan.Analysis.Estimation;
using PelsaVan.Analysis.Networks;
using PelsaVan.Data;
using PelsaVan.Drawing;
using PelsaVan.IO;
using Xunit;

namespace PelsaVan.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Columns are named "c0", "c1", … by position. The regressions below expect the last
        /// column to be the one explained, so Columns(x1, x2, y) regresses y.
        /// </summary>
        static StatisticalArrays Columns(params double[][] columns) =>
            new StatisticalArrays(columns.Select((values, i) => (IDataVector<double>)values.ToDataVector("c" + i)));

        /// <summary>
        /// (a - 1)² + 10(b - 2)² + 3 has its minimum 3 at (1, 2) and the value 1 + 40 + 3 = 44 at
        /// the origin. Its Hessian is diagonal, with 2 for a and 20 for b.
        /// </summary>
        static ModelExpressionFunction<double> Paraboloid() =>
            new ModelExpressionFunction<double>((a, b) => (a - 1) * (a - 1) + 10 * (b - 2) * (b - 2) + 3);

        static DownhillSimplexMethod<double> Simplex(IModelFunction<double> function)
        {
            var method = new DownhillSimplexMethod<double>(function) { CalculationCount = 400 };
            // Every parameter of every vertex starts at zero, so vertex 0 stays at the origin.
            method.UpdateAllValues(i => 0.0);
            // Vertex s moves parameter s - 1 away from the origin, so the start is not flat.
            method.UpdateInitialValues((vector, s) => { if (s > 0) vector[s - 1] = 1.0; return true; });
            return method;
        }

        static IDataHead Head(string name) => name.ToDataHead(typeof(double));

        // y - (dummies + coefficient * data), squared and summed over the records.
        sealed class LeastSquares : ModelDataRecord<double>
        {
            /// <summary>
            /// target names the data head that LoopCalculateAggregation reads as the observed y.
            /// </summary>
            public LeastSquares(IDataVector[] data, ModelScheme scheme, params IDataHead[] target) : base(data, scheme, target) { }
            protected override double InitializeCalculation() => 0;
            protected override double LoopCalculateAggregation(double answer, int index)
            {
                // The fit is the sum of the dummy parameters (the constant) plus each coefficient
                // times its data value in this record.
                var fit = DummyParameters.Sum(p => p.Value) + ParameterCalculationTypePairs.Sum(p => p.Parameter.Value * p.DataValue.Value);
                // The first value that is not part of the scheme is the target column given to the
                // constructor.
                var residual = CalculationTypeNonSchemeValues.First().Value - fit;
                return answer + residual * residual;
            }
            /// <summary>
            /// The copy is built from the same candidate vectors, scheme and target heads, so it
            /// computes the same cost.
            /// </summary>
            public override IModelFunction<double> Copy() => new LeastSquares(Candicates().ToArray(), Scheme, NonSchemeHeads.Cast.ToArray());
        }

        // Sums 100 * group + position in group + the data value, record by record.
        sealed class GroupSum : ModelDataGroupedRecord<double>
        {
            public GroupSum(IDataVector[] data, ModelScheme scheme, IDataVector id) : base(data, scheme, id) { }
            protected override double InitializeCalculation() => 0;
            /// <summary>
            /// id is the group's position (0, 1, 2 …) among the runs of equal ids, not the id value
            /// itself, as the expected sum in GroupedRecordsRunGroupByGroup shows.
            /// </summary>
            protected override double LoopCalculateAggregation(double answer, int id, int innerIndex, int totalIndex) =>
                answer + 100 * id + innerIndex + ParameterCalculationTypePairs.Sum(p => p.Parameter.Value * p.DataValue.Value);
            public override IModelFunction<double> Copy() => new GroupSum(Candicates().ToArray(), Scheme, IDVector);
        }

        // ---- jobs ----

        [Fact]
        public void DistributionsGiveKnownQuantilesAndTails()
        {
            // The inverse functions take an upper-tail probability: NormSInv(0.025) is +1.96, and
            // NormSDist(1.96) gives 0.025 back. The chi-square, t and F lines repeat this round
            // trip with 5, 10 and (3, 10) degrees of freedom.
            Assert.Equal(1.959964, Statistics.NormSInv(0.025), 3);
            Assert.Equal(0.025, Statistics.NormSDist(1.959964), 4);
            Assert.Equal(0.398942, Statistics.NormDensity(0.0), 6);
            Assert.Equal(11.0705, Statistics.ChiInv(5, 0.05), 2);
            Assert.Equal(0.05, Statistics.ChiDist(5, 11.0705), 3);
            Assert.Equal(2.2281, Statistics.TInv(10, 0.025), 2);
            Assert.Equal(0.025, Statistics.TDist(10, 2.2281), 3);
            Assert.Equal(3.7083, Statistics.FInv(3, 10, 0.05), 2);
            Assert.Equal(0.05, Statistics.FDist(3, 10, 3.7083), 3);
            Assert.Equal(0.5, Statistics.LogFisher(1, 2, 3, 4), 9);
            // The generic overload is expected to agree with the double one to nine places.
            Assert.Equal(Statistics.TInv(10, 0.025), Statistics.TInv<double>(10, 0.025), 9);
        }

        [Fact]
        public void ColumnStatisticsGiveMeansFluctuationsAndCorrelation()
        {
            // Worked values: the means are 2 and 13/3. The squared deviations sum to 1 + 0 + 1 = 2
            // and (49 + 1 + 64) / 9 ≈ 12.667. These sums are what FluctuationArray holds.
            var stats = Columns(new[] { 1.0, 2, 3 }, new[] { 2.0, 4, 7 });
            Assert.True(stats.Update());
            Assert.Equal(new[] { 2.0, 13.0 / 3 }, stats.AverageArray);
            Assert.Equal(2.0, stats.FluctuationArray[0], 9);
            Assert.Equal(12.6667, stats.FluctuationArray[1], 4);
            // Variance divides the fluctuation 2 by n = 3, while ImpartialVariance divides it by n
            // - 1 = 2.
            Assert.Equal(2.0 / 3, stats.Variance(0), 9);
            Assert.Equal(1.0, stats.ImpartialVariance(0), 9);
            // Covariance is the unscaled sum of cross deviations: (-1)(-7/3) + 0 + (1)(8/3) = 5.
            // That is why the correlation divides it by the square root of the two fluctuations.
            Assert.Equal(5.0, stats.Covariance(0, 1), 9);
            Assert.Equal(5 / Math.Sqrt(2 * 12.666666666666666), stats.CorrelationCoefficientArray[0, 1], 9);
            Assert.Equal(1.0, stats.CorrelationCoefficientArray[1, 1], 9);

            // Values 2 and 4 with weights 1 and 3 give the mean (2 + 12) / 4 = 3.5 and the
            // weighted fluctuation 1·1.5² + 3·0.5² = 3.
            var weighted = new StatisticalWaightedArrays(new IDataVector<double>[] { new[] { 2.0, 4 }.ToDataVector("x") }, new[] { 1.0, 3 }.ToDataVector("w"));
            Assert.True(weighted.Update());
            Assert.Equal(3.5, weighted.AverageArray[0], 9);
            Assert.Equal(4.0, weighted.TotalWaight, 9);
            Assert.Equal(3.0, weighted.FluctuationArray[0], 9);
            // Standardising rescales the weights to sum to the record count: 1 and 3 times 2/4
            // give 0.5 and 1.5. The call is expected to return 4, the total before rescaling.
            Assert.Equal(4.0, weighted.WaightStandardization(), 9);
            Assert.Equal(new[] { 0.5, 1.5 }, weighted.WaightArray);
            // The NaN record is left out, so only the value 2 counts: the average is 2 and the
            // deviation 0.
            weighted.CalculateWaightedValues(new[] { 2.0, double.NaN }.ToDataVector("v"), out var average, out var std);
            Assert.Equal(2.0, average, 9);
            Assert.Equal(0.0, std, 9);
            // Two points that move in opposite directions, (1, 5) and (2, 3), give a correlation
            // of exactly -1.
            Assert.Equal(-1.0, weighted.CalculateWaightedCorrelation(new[] { 1.0, 2 }.ToDataVector("a"), new[] { 5.0, 3 }.ToDataVector("b")), 9);
        }

        [Fact]
        public void RegressionOnExactDataFindsCoefficients()
        {
            var x1 = new[] { 1.0, 2, 3, 4, 5 };
            var x2 = new[] { 2.0, 1, 4, 3, 6 };
            // y = 2·x1 - 3·x2 + 1 with no noise, so the coefficients come back exactly in column
            // order, then the constant "const", and R² is 1.
            var y = x1.Zip(x2, (a, b) => 2 * a - 3 * b + 1).ToArray();
            var regression = new MultipleRegression(Columns(x1, x2, y));
            Assert.True(regression.UpdateResult());
            var result = regression.Result;
            Assert.Equal(2.0, result[0].Value, 9);
            Assert.Equal(-3.0, result[1].Value, 9);
            Assert.Equal("const", result[2].Name);
            Assert.Equal(1.0, result[2].Value, 9);
            Assert.Equal(1.0, result.RSquare, 9);
        }

        [Fact]
        public void DownhillSimplexFindsTheMinimumOfTwoParameters()
        {
            var method = Simplex(Paraboloid());
            // The starting vertices cost 44 at (0, 0), 43 at (1, 0) and 14 at (0, 1). The test
            // expects Cost(0) to read the lowest of these.
            Assert.Equal(14.0, method.Cost(0), 9);
            method.UpdateResult();
            var result = method.Result;
            Assert.Equal(1.0, result[0].Value, 4);
            Assert.Equal(2.0, result[1].Value, 4);
            Assert.Equal(3.0, result.CostMin, 6);
            Assert.Equal(44.0, result.CostZero, 9);
            // The quick diagonal is taken before the whole Hessian; then the errors come from its inverse.
            Assert.Equal(20.0, ((DownhillSimplexResult<double>)result).HessianDiagonalValue(1), 3);
            // The inverse of the Hessian entry 2 for a is 0.5, so the standard error of a is √0.5.
            Assert.Equal(Math.Sqrt(0.5), result.StandardError(0), 4);
            Assert.Equal(2.0, ((DownhillSimplexResult<double>)result).HessianValue(0, 0, false), 3);

            // A copy keeps the tuned settings.
            method.ParameterLambda2 = 3;
            // The contraction factor lies between zero and one, whatever the cost at zero (44 here).
            method.ParameterLambda1 = 0.5;
            Assert.Equal(0.5, method.ParameterLambda1);
            var copy = (DownhillSimplexMethod<double>)method.Copy();
            Assert.Equal(400, copy.CalculationCount);
            Assert.Equal(3.0, copy.ParameterLambda2);
        }

        [Fact]
        public void GoldenSectionFindsTheMinimumOfOneParameter()
        {
            // (x - 0.3)² + 1 has its minimum 1 at 0.3, which is reached within 40 steps over a
            // unit interval.
            var method = new GoldenSectionMethod<double>(new ScalaExpressionFunction<double>(x => (x - 0.3) * (x - 0.3) + 1)) { Interval = 1, MaxCount = 40 };
            Assert.Equal(1.0, method.Update(), 6);
            Assert.Equal(0.3, method.MinimizeParameter, 4);

            // The minimum at 2.3 lies beyond a single unit interval, yet the search over several
            // intervals is expected to find it to four places.
            var multi = new GoldenSectionMethod<double>.MultiMethod(new ScalaExpressionFunction<double>(x => (x - 2.3) * (x - 2.3)), 4) { Interval = 1, MaxCount = 200 };
            multi.Update();
            Assert.Equal(2.3, multi.MinimizeParameter, 4);

            // A budget too small to give each interval a golden-search step still runs.
            var small = new GoldenSectionMethod<double>.MultiMethod(new ScalaExpressionFunction<double>(x => (x - 2.3) * (x - 2.3)), 4) { Interval = 1, MaxCount = 6 };
            small.Update();
            // With only 6 evaluations the answer is pinned only to one decimal place: it must
            // round to 2.0, not to 2.3.
            Assert.Equal(2.0, small.MinimizeParameter, 1);

            var steps = new ScalaMinimizationMultiple<double>(new ScalaExpressionFunction<double>(x => (x - 3) * (x - 3))) { MaxCount = 60 };
            steps.Update();
            Assert.Equal(3.0, steps.MinimizeParameter, 6);
            // A negative evaluation budget is rejected when it is set, not when Update runs.
            Assert.Throws<ArgumentException>(() => steps.MaxCount = -1);
        }

        [Fact]
        public void GridSearchMovesPastAnIntervalThatIsNotConvex()
        {
            // Two dips, at 1 and 3; the sample at 2 is not convex, and the deeper dip lies past it.
            var multi = new GoldenSectionMethod<double>.MultiMethod(new ScalaExpressionFunction<double>(x => (x - 0.8) * (x - 0.8) * (x - 3.2) * (x - 3.2) - 0.3 * x), 4) { Interval = 1, MaxCount = 4000 };
            multi.Update();
            Assert.Equal(3.2252, multi.MinimizeParameter, 4);
        }

        [Fact]
        public void FitStatisticsAndReportOfARegression()
        {
            // Worked values: mean y is 3, so SST = 4 + 0 + 1 + 4 + 1 = 10 (CostZero). Sxy = 8 and
            // Sxx = 10 give the slope 0.8. The explained part is 0.64 · 10 = 6.4, which leaves 3.6
            // (CostMin).
            var regression = new MultipleRegression(Columns(new[] { 1.0, 2, 3, 4, 5 }, new[] { 1.0, 3, 2, 5, 4 }));
            Assert.True(regression.UpdateResult());
            var result = regression.Result;
            Assert.Equal(10.0, result.CostZero, 9);
            Assert.Equal(3.6, result.CostMin, 9);
            Assert.Equal(6.4, result.CostImproved(), 9);
            Assert.Equal(0.64, result.CostRatio(), 9);
            // Adjusted ratio: 1 - (3.6 / 3) / (10 / 4) = 1 - 1.2 / 2.5 = 0.52, with 3 = 5 records
            // minus 2 parameters.
            Assert.Equal(0.52, result.CostRatioAdjusted(), 9);
            Assert.Equal(1, result.ModelFreedom());
            Assert.Equal(3, result.EstimationFreedom());
            // F = 6.4 / (3.6 / 3) = 16/3. The slope's standard error is √(1.2 / 10) = √0.12.
            Assert.Equal(16.0 / 3, result.ModelFValue(), 9);
            Assert.Equal(0.1040, result.ModelPValue(), 3);
            Assert.Equal(Math.Sqrt(0.12), result.StandardError(0), 9);
            Assert.Equal(0.8 / Math.Sqrt(0.12), result.TValue(0), 9);
            // PValue(0) is expected to be half of ModelPValue (0.052 against 0.104), the
            // one-tailed t probability, and to carry the "*" mark.
            Assert.Equal(0.0520, result.PValue(0), 3);
            Assert.Equal("*", result.PValueCheck(0));

            var text = new System.IO.StringWriter();
            result.WriteResult(text.ToTableWriter());
            // Lines are split with carriage returns removed; only the lines asserted here are
            // pinned, and the others may vary.
            var report = text.ToString().Replace("\r", "").Split('\n');
            // The model name is the explained column's name, c1, followed by the method name.
            Assert.Equal("ModelName c1MultipleRegression", report[0].Trim());
            Assert.Equal("LogLikelihoodRatio 0.64", report[2].Trim());
            Assert.Contains(report, line => line.StartsWith("ModelFreedom 1 CostImproved"));
            Assert.Contains(report, line => line.StartsWith("c0 Coefficient c0 double"));
            Assert.Contains(report, line => line.StartsWith("const Dummy"));
        }

        [Fact]
        public void NumericalGradientAndHessian()
        {
            var function = Paraboloid();
            // At (3, 1) the exact gradient is 2(3 - 1) = 4 and 20(1 - 2) = -20. The Hessian is 2
            // and 20 on the diagonal and 0 across.
            function[0].Value = 3;
            function[1].Value = 1;
            var gradient = function.NewVector();
            function.MakeGradientVector(gradient, 1e-4, 1e-4);
            Assert.Equal(4.0, gradient[0], 6);
            Assert.Equal(-20.0, gradient[1], 6);

            var hessian = function.NewMatrix();
            function.MakeHessianMatrix(hessian, 1e-3, 1e-3);
            Assert.Equal(2.0, hessian[0, 0], 4);
            Assert.Equal(20.0, hessian[1, 1], 4);
            Assert.Equal(0.0, hessian[0, 1], 4);
            // The last argument is the cost at the current point, which the single diagonal entry
            // reuses.
            Assert.Equal(20.0, function.MakeHessianValue(1, 1e-3, 1e-3, function.Calculate()), 4);
            // Taking the differences leaves the parameter at its value, 3.
            Assert.Equal(3.0, function[0].Value);
        }

        [Fact]
        public void ParametersSchemesAndNameTags()
        {
            var x = Head("x");
            var z = Head("z");
            // A parameter given data heads is a coefficient; one without heads is a dummy.
            var coefficient = "b".ToModelParameter(typeof(double), x);
            Assert.Equal(ParameterUsage.Coefficient, coefficient.Usage);
            Assert.Equal(ParameterUsage.Dummy, "a".ToModelParameter(typeof(double)).Usage);
            // Coefficient usage without targets falls to None; targets force Coefficient.
            Assert.Equal(ParameterUsage.None, "c".ToModelParameter(typeof(double), ParameterUsage.CoefficientWithError).Usage);
            Assert.Equal(ParameterUsage.Coefficient, "c".ToModelParameter(typeof(double), ParameterUsage.Dummy, z).Usage);
            Assert.True(ParameterUsage.CoefficientErrorValue.IsCoefficient());
            Assert.False(ParameterUsage.PhaseIndexDelay.IsCoefficient());

            // The two parameters named "b" merge into one that targets x and z, so three inputs
            // give two parameters.
            var merged = ModelParameter.Distinct(new IModelParameter[] { coefficient, "b".ToModelParameter(typeof(double), z), "a".ToModelParameter(typeof(double)) });
            Assert.Equal(2, merged.Count);
            Assert.Equal(new[] { "x", "z" }, merged[0].CoefficientTargets.Select(head => head.Name));

            var scheme = new ModelScheme("line", merged, null, new[] { Head("y") });
            Assert.Equal(2, scheme.Dim);
            Assert.Equal("line", scheme.ToString());
            Assert.Equal("y", scheme.UsingDataHeads.Cast.Single().Name);
            // An empty model name is rejected.
            Assert.ThrowsAny<ArgumentException>(() => new ModelScheme("", merged));

            // Implementing a parameter on a head tags its name in angle brackets, and tags stack:
            // "x<b><Logarithmic>".
            var tagged = x.Implement(coefficient);
            Assert.Equal("x<b>", tagged.Name);
            Assert.True(tagged.IsImplemented(coefficient));
            Assert.Equal("x", tagged.ImplementionBaseName());
            var logged = tagged.Implement(FundamentalUnaryFunctions.Logarithmic);
            Assert.Equal("x<b><Logarithmic>", logged.Name);
            Assert.Equal(FundamentalUnaryFunctions.Logarithmic, logged.ImplementedCalculation());
            Assert.Equal(FundamentalUnaryFunctions.Plus, tagged.ImplementedCalculation());
            // Implementing Plus returns the head itself unchanged.
            Assert.Same(x, x.Implement(FundamentalUnaryFunctions.Plus));
        }

        [Fact]
        public void MultinomialLogitIsEstimatedEndToEnd()
        {
            // Saturated binary logit: the estimates and standard errors have closed forms.
            var data = new IDataVector[]
            {
                new[] { "car", "car", "bus", "car", "car", "car", "bus", "bus", "bus", "bus" }.ToDataVector("choice"),
                Enumerable.Repeat(1.0, 10).ToArray().ToDataVector("const_car"),
                new[] { 0.0, 0, 0, 0, 1, 1, 1, 1, 1, 1 }.ToDataVector("time_car"),
                new double[10].ToDataVector("time_bus"),
                Enumerable.Repeat(true, 10).ToArray().ToDataVector("avail_car"),
                Enumerable.Repeat(true, 10).ToArray().ToDataVector("avail_bus"),
            };
            // The parameter names are the shared prefixes of the per-alternative columns, such as
            // const_car and time_car becoming "const_" and "time_".
            var model = new LogitModel(data, "choice");
            Assert.Equal("{ car, bus }", model.ModelName);
            Assert.Equal(new[] { "const_", "time_" }, model.AsParameters().Select(p => p.Name));
            // At zero parameters each of the two choices has probability 1/2, so the negative
            // log-likelihood is 10·ln 2.
            Assert.Equal(10 * Math.Log(2), model.Calculate(), 9);

            var method = Simplex(model);
            method.UpdateResult();
            var result = method.Result;
            // With time 0 there are 3 car and 1 bus, so const = ln(3/1). With time 1 there are 2
            // car and 4 bus, so const + time = ln(2/4), which makes time = -ln 2 - ln 3 = -ln 6.
            Assert.Equal(Math.Log(3), result[0].Value, 4);
            Assert.Equal(-Math.Log(6), result[1].Value, 4);
            // The variance of const is 1/3 + 1/1 = 4/3. The variance of const + time is 1/2 + 1/4
            // = 3/4, so time, their difference, has 4/3 + 3/4.
            Assert.Equal(Math.Sqrt(4.0 / 3), result.StandardError(0), 3);
            Assert.Equal(Math.Sqrt(4.0 / 3 + 0.75), result.StandardError(1), 3);
            Assert.Equal(10 * Math.Log(2), result.CostZero, 9);

            // An alternative that is not available makes its choice impossible.
            var unavailable = data.Take(4).Concat(new IDataVector[] { Enumerable.Repeat(true, 10).ToArray().ToDataVector("avail_car"), new bool[10].ToDataVector("avail_bus") }).ToArray();
            // Take(4) keeps choice, const_car, time_car and time_bus. With bus never available,
            // the five bus choices have probability zero and the cost is +∞.
            Assert.True(double.IsPositiveInfinity(new LogitModel(unavailable, "choice").Calculate()));
        }

        static double[] MergeSizes(ClusterAnalysis.Aggregation type, params double[] weight)
        {
            // The points v = 0, 1, 5, 6, 20 lie on the line (v, 2v). Reversing the tree lists the
            // merge sizes in the order the merges happen.
            var points = new[] { 0.0, 1, 5, 6, 20 }.Select(v => new[] { v, 2 * v }).ToArray();
            var tree = points.HierachicalClustering(type, weight.Length > 0 ? weight : null);
            return tree.Reverse().Select(cluster => cluster.Size).ToArray();
        }

        [Fact]
        public void HierarchicalClusteringWithEachLinkage()
        {
            // Points v on the line (v, 2v); the first coordinate is weighted 1 and the second 0.
            Assert.Equal(new[] { 0.5, 0.5, 25, 231.2 }, MergeSizes(ClusterAnalysis.Aggregation.Ward, 1, 0).Select(v => Math.Round(v, 9)));
            // Nearest-neighbour sizes are 1, 1, then 1 to 5 (16), then 6 to 20 (196).
            // Furthest-neighbour sizes are 0 to 6 (36) and 0 to 20 (400).
            Assert.Equal(new[] { 1.0, 1, 16, 196 }, MergeSizes(ClusterAnalysis.Aggregation.NearestNeighbor, 1, 0));
            Assert.Equal(new[] { 1.0, 1, 36, 400 }, MergeSizes(ClusterAnalysis.Aggregation.FurthestNeighbor, 1, 0));
            // The group average between {0, 1} and {5, 6} is (25 + 36 + 16 + 25) / 4 = 25.5.
            Assert.Equal(new[] { 1.0, 1, 25.5, 1 * (400 + 361 + 225 + 196) / 4.0 }, MergeSizes(ClusterAnalysis.Aggregation.GroupAverate, 1, 0));
            // Without weights both coordinates count: squared distances grow fivefold.
            Assert.Equal(new[] { 5.0, 5, 80, 980 }, MergeSizes(ClusterAnalysis.Aggregation.NearestNeighbor));

            var points = new[] { new[] { 0.0 }, new[] { 1.0 }, new[] { 5.0 } };
            // Pop takes the last cluster made, the root over all three points.
            var root = points.HierachicalClustering(ClusterAnalysis.Aggregation.NearestNeighbor).Pop();
            // Children are ordered with later input items first.
            Assert.Equal(Enumerable.Reverse(points), root.BaseElements);
            Assert.Equal(2, root.SubClustersCount);
            Assert.Null(root.Parent);
            Assert.Same(root, root[0].Parent);
        }

        [Fact]
        public void NetworkFromRecordsAndShortestPaths()
        {
            var nodes = new[] { "A", "B", "C", "D" };
            var links = new[] { Tuple.Create("A", "B", 1.0), Tuple.Create("B", "C", 1.0), Tuple.Create("A", "C", 5.0), Tuple.Create("C", "D", 2.0) };
            // Each link is named "origin-destination" from the selected ends.
            var network = Graph.Make(nodes, links, name => name, link => link.Item1, link => link.Item2).ToGraph();
            Assert.Equal(4, network.CountNode);
            Assert.Equal(4, network.CountLink);
            var a = network.GetNode("A");
            var d = network.GetNode("D");
            Assert.Equal(new[] { "A-B", "A-C" }, a.StartLinks.Select(link => link.Name).OrderBy(name => name));
            Assert.Equal(5.0, network.GetLink("A-C").Value.Item3);
            Assert.Null(network.GetNode("E"));

            var paths = new Graph<string, Tuple<string, string, double>>.ShortestPathSet(network, link => link.Item3);
            var od = new Graph<string, Tuple<string, string, double>>.OriginAndDestination(a, d);
            // A-B-C-D costs 1 + 1 + 2 = 4, less than A-C-D at 5 + 2 = 7.
            Assert.Equal(4.0, paths.GetMinimumCost(od));
            Assert.Equal(new[] { "A-B", "B-C", "C-D" }, paths.GetPath(od).Select(link => link.Name));
            Assert.Equal("C-D", paths.GetLastLink(od).Name);
            var back = new Graph<string, Tuple<string, string, double>>.OriginAndDestination(d, a);
            // Links run one way only, so D cannot reach A: the cost is NaN and the path null.
            Assert.True(double.IsNaN(paths.GetMinimumCost(back)));
            Assert.Null(paths.GetPath(back));

            // Imported under new names, the copy's links join the copy's nodes.
            network.ImportScheme(network.ExportScheme(), true);
            Assert.Equal(8, network.CountNode);
            Assert.Equal(new[] { "A-B", "A-C" }, a.StartLinks.Select(link => link.Name).OrderBy(name => name));

            network.IsReadOnly = true;
            Assert.Throws<InvalidOperationException>(() => network.GetOrMakeNode("E"));
        }

        [Fact]
        public void AnglesAndGridSquareMeshCodes()
        {
            // Angles are brought into (-180, 180]: 190 → -170, -180 → 180, 540 → 180, 270 → -90.
            Assert.Equal(-170.0, new AngleDegree(190).TotalDegree, 9);
            Assert.Equal(180.0, new AngleDegree(-180).TotalDegree);
            Assert.Equal(180.0, new AngleDegree(540).TotalDegree);
            Assert.Equal(-90.0, new AngleDegree(270).TotalDegree);
            var angle = new AngleDegree(-35.5125);
            // 0.5125° is 30.75', that is 30' and 45"; the sign is kept apart in IsMinus.
            Assert.Equal(new[] { 35, 30, 45, 0 }, new[] { angle.Degree, angle.Minute, angle.Second, angle.MiliSecond });
            Assert.True(angle.IsMinus);
            Assert.Equal("-35˙30'45\"", angle.ToString());
            Assert.Equal(" 1˙30'00.000\"", new AngleDegree(1.5).ToString(true));
            Assert.Equal(-170.0, (new AngleDegree(100) + new AngleDegree(90)).TotalDegree, 9);
            Assert.Equal(Math.PI / 2, new AngleDegree(90).ToRadian, 12);
            Assert.Equal(45.0, new AngleDegree(0).FromRadian(Math.PI / 4).TotalDegree, 9);
            Assert.True(new AngleDegree(10) < new AngleDegree(20));

            var tokyo = new GisPoint(35.6895, 139.6917);
            // Japanese grid-square codes: 35.6895 × 1.5 = 53.53 and 139 - 100 = 39 give "5339".
            // The fractions × 8 give 4 and 5, then × 10 give 2 and 5.
            Assert.Equal("5339", tokyo.MeshCode1st);
            Assert.Equal("45", tokyo.MeshCode2nd);
            Assert.Equal("25", tokyo.MeshCode3rd);
            // The first-level square's south-west corner is 53 / 1.5 = 35°20' north and 139° east.
            Assert.Equal(35 + 20 / 60.0, tokyo.MeshPoint1st.N.TotalDegree, 9);
            Assert.Equal(139.0, tokyo.MeshPoint1st.E.TotalDegree, 9);
            Assert.Equal("5305", new GisPoint(35.6895, 105.2).MeshCode1st);
            // 0.6895 × 60 = 41.37' rounds to 41, and 0.6917 × 60 = 41.50' rounds to 42. Negative
            // values print as S and W.
            Assert.Equal("N35˙41' E139˙42'", tokyo.RoundMinute().ToString());
            Assert.Equal("S35˙41' W139˙42'", new GisPoint(-35.6895, -139.6917).RoundMinute().ToString());
        }
    

        // ---- rules and branches ----

        [Fact]
        public void WeightsDefaultToOne()
        {
            // With no weight vector every record weighs 1, so the mean of 1, 2 and 6 is 3.
            var weighted = new StatisticalWaightedArrays(new IDataVector<double>[] { new[] { 1.0, 2, 6 }.ToDataVector("x") });
            Assert.True(weighted.Update());
            Assert.Equal(3.0, weighted.AverageArray[0], 9);
            Assert.Equal(3, weighted.ValidDataCount);
        }

        [Fact]
        public void VifRegressesOneColumnOnTheOthers()
        {
            var x1 = new[] { 1.0, 2, 3, 4, 5, 6 };
            var x2 = new[] { 2.0, 1, 4, 3, 6, 4 };
            var y = new[] { 3.0, 1, 4, 1, 5, 9 };
            var stats = Columns(x1, x2, y);
            var regression = new MultipleRegression(stats);
            regression.UpdateResult();
            var r = stats.CorrelationCoefficient(0, 1);
            // With two regressors, each VIF is 1/(1 - r²) for their correlation r. The constant,
            // result index 2, gives NaN.
            Assert.Equal(1 / (1 - r * r), regression.Result.Vif(0), 9);
            Assert.Equal(1 / (1 - r * r), regression.Result.Vif(1), 9);
            Assert.True(double.IsNaN(regression.Result.Vif(2)));

            // A cached copy without x2 keeps its statistics through Update: y on x1 alone.
            var simple = new MultipleRegression(stats.Cash(1));
            Assert.True(simple.UpdateResult());
            // Covariance and FluctuationArray are both unscaled sums, so their ratio is the simple
            // slope. The intercept is mean y minus slope × mean x.
            var slope = stats.Covariance(0, 2) / stats.FluctuationArray[0];
            Assert.Equal(slope, simple.Result[0].Value, 9);
            Assert.Equal(stats.Average(2) - slope * stats.Average(0), simple.Result[1].Value, 9);
        }

        [Fact]
        public void SimplexVerticesAreSpreadReadAndFiltered()
        {
            var method = Simplex(Paraboloid());
            // Vertex s takes 10 * s + i for the parameters i the filter lets through; the others keep their value.
            var initializer = method.Initializer((s, i) => 10.0 * s + i, (s, i) => i == 0);
            Assert.True(method.UpdateInitialValues(initializer));
            Assert.Equal(new[] { 0.0, 10, 20 }, Enumerable.Range(0, 3).Select(s => method[s][0]).OrderBy(v => v));

            // With the Hessian check a vertex is kept only where the Hessian is positive definite, as it is everywhere here.
            Assert.True(method.UpdateInitialValues(method.Initializer((s, i) => 1.0 + s + i, null, true)));
            Assert.Contains(Enumerable.Range(0, 3), s => method[s][0] == 1 && method[s][1] == 2);

            var allow = method.AssignAllower(0.5);
            // With 0.5 the test expects 14.9 to be accepted and 15 = 10 × 1.5 to be rejected.
            Assert.True(allow(10, 14.9));
            Assert.False(allow(10, 15));

            // The columns are matched by name, not by position: row #0 gives b = 2 and a = 1, so
            // the cost is 0 + 0 + 3 = 3.
            method.ReadSimplexList(new[]
            {
                new[] { "#Parameters", "b", "a" },
                new[] { "#0", "2", "1" },
                new[] { "#1", "2", "2" },
                new[] { "#2", "3", "1" },
            });
            Assert.Equal(3.0, method.Cost(0), 9);
            Assert.Equal(new[] { 1.0, 2 }, new[] { method[0][0], method[0][1] });

            // ValueMakerAdd returns the vertex's value plus the offset; ValueMakerMultiply returns
            // it times the factor.
            var spread = method.ValueMakerAdd((s, i) => 0.5);
            Assert.Equal(method[0][1] + 0.5, spread(0, 1), 9);
            Assert.Equal(method[1][0] * 3, method.ValueMakerMultiply((s, i) => 3.0)(1, 0), 9);
        }

        [Fact]
        public void RecordModelIsEstimatedEndToEnd()
        {
            var x = new[] { 1.0, 2, 3, 4, 5 };
            // y = 1 + 2x, so a = 1 and b = 2 fit exactly. With b = 1 each residual is x, and the
            // squares sum to 55.
            var data = new IDataVector[] { x.ToDataVector("x"), x.Select(v => 1 + 2 * v).ToArray().ToDataVector("y") };
            var scheme = new ModelScheme("line", new IModelParameter[] { "a".ToModelParameter(typeof(double)), "b".ToModelParameter(typeof(double), Head("x")) });
            var model = new LeastSquares(data, scheme, Head("y"));
            Assert.Equal(5, model.DataCount);
            model[0].Value = 1;
            model[1].Value = 2;
            Assert.Equal(0.0, model.Calculate(), 12);
            model[1].Value = 1;
            Assert.Equal(1 + 4 + 9 + 16 + 25, model.Calculate(), 12);

            var method = Simplex(model);
            method.UpdateResult();
            Assert.Equal(1.0, method.Result[0].Value, 3);
            Assert.Equal(2.0, method.Result[1].Value, 3);
        }

        [Fact]
        public void GroupedRecordsRunGroupByGroup()
        {
            // The runs of equal ids are 5,5 | 7,7,7 | 5, which gives the counts 2, 3 and 1. The
            // sum is 1 + 303 + 200 plus six records × 0.5.
            var id = new[] { 5.0, 5, 7, 7, 7, 5 }.ToDataVector("id");
            var data = new IDataVector[] { new[] { 1.0, 1, 1, 1, 1, 1 }.ToDataVector("one") };
            var model = new GroupSum(data, new ModelScheme("groups", new IModelParameter[] { "k".ToModelParameter(typeof(double), Head("one")) }), id);
            Assert.Equal(new[] { 2, 3, 1 }, model.IDCounts);
            model[0].Value = 0.5;
            Assert.Equal((0 + 1) + (100 * 3 + 0 + 1 + 2) + 200 + 6 * 0.5, model.Calculate(), 9);
        }

        [Fact]
        public void DelayedDataReadsEarlierRecords()
        {
            var x = new[] { 0.0, 10, 20, 30, 40 };
            var data = new IDataVector[] { x.ToDataVector("x"), new[] { 0.0, 0, 0, 0, 0 }.ToDataVector("y") };
            var delay = "d".ToModelParameter(typeof(double), ParameterUsage.PhaseIndexDelay);
            // The tag "x<d>" makes x be read d records earlier.
            var scheme = new ModelScheme("lag", new IModelParameter[] { "b".ToModelParameter(typeof(double), Head("x<d>")), delay });
            var model = new LeastSquares(data, scheme, Head("y"));
            model[0].Value = 1;
            // d = 1.5 and y = 0, so each residual is the delayed x. Rows 0 and 1 read positions
            // -1.5 and -0.5, which the line through rows 0 and 1 extrapolates to -15 and -5.
            model[1].Value = 1.5;
            // Rows 2..4 read x at 0.5, 1.5 and 2.5: 5, 15 and 25; rows 0 and 1 extrapolate from rows 0 and 1.
            Assert.Equal(5 * 5 + 15 * 15 + 25 * 25 + 15 * 15 + 5 * 5, model.Calculate(), 9);
            // A dummy parameter named in the tag is not a delay: it is added, and x is read as is.
            var dummy = new ModelScheme("dummy", new IModelParameter[] { "b".ToModelParameter(typeof(double), Head("x<e>")), "e".ToModelParameter(typeof(double)) });
            var plain = new LeastSquares(data, dummy, Head("y"));
            plain[0].Value = 1;
            plain[1].Value = 1.5;
            Assert.Equal(x.Sum(v => (v + 1.5) * (v + 1.5)), plain.Calculate(), 9);
        }
    }
}
