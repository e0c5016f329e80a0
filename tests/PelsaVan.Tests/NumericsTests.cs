/*
 * Exercises the numerics library with small cases whose results can be worked by hand. It covers
 * dense and tensor-model matrices, live vector views, spatial geometry and its text format,
 * complex numbers, symbolic formulas and every inverse method. On matrices, & is the product, ~
 * the transpose and ^ a power. AssertMatrix converts each element to double, so one check serves
 * float, double and int matrices.
 */
using System;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Spatial;
using PelsaVan.Numerics.TensorModel;
using Xunit;

namespace PelsaVan.Tests
{
    public class NumericsTests
    {
        /// <summary>
        /// Checks the shape first, so a wrong size fails on DimI or DimJ before any element is
        /// read; precision counts decimal digits.
        /// </summary>
        static void AssertMatrix<T>(double[,] expected, IMatrix<T> actual, int precision = 6)
        {
            Assert.Equal(expected.GetLength(0), actual.DimI);
            Assert.Equal(expected.GetLength(1), actual.DimJ);
            for (var i = 0; i < actual.DimI; i++)
                for (var j = 0; j < actual.DimJ; j++)
                    Assert.Equal(expected[i, j], Convert.ToDouble(actual[i, j]), precision);
        }

        /// <summary>
        /// Passes when a times inverse gives the 3x3 identity to nine decimal digits.
        /// </summary>
        static void AssertIdentity(Matrix<double> a, Matrix<double> inverse)
        {
            AssertMatrix(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, !(a & inverse), 9);
        }

        // ToMatrix wraps the array itself, so each use takes a fresh one.
        static double[,] A3 => new double[,] { { 2, 1, 1 }, { 4, -6, 0 }, { -2, 7, 2 } };

        // ---- jobs ----

        [Fact]
        public void DenseMatrixArithmeticLazyAndAssigned()
        {
            var a = new float[,] { { 1, 2 }, { 3, 4 } }.ToMatrix();
            // Worked: a & a has top-left 1*1 + 2*3 = 7. 2f - a subtracts each element from 2, so 2
            // - 3 = -1. a ^ 3 gives a top row of 7*1 + 10*3 = 37 and 7*2 + 10*4 = 54.
            AssertMatrix(new double[,] { { 7, 10 }, { 15, 22 } }, !(a & a));
            AssertMatrix(new double[,] { { 1, 0 }, { -1, -2 } }, 2f - a);
            AssertMatrix(new double[,] { { 1, 3 }, { 2, 4 } }, ~a);
            AssertMatrix(new double[,] { { 2, 4 }, { 6, 8 } }, (a + a).Eval());
            AssertMatrix(new double[,] { { 37, 54 }, { 81, 118 } }, a ^ 3);

            // lazy reads through to a, so the later write to a[0, 0] shows up as 5 * 10 = 50.
            var lazy = a * 10f;
            a[0, 0] = 5;
            Assert.Equal(50f, lazy[0, 0]);
        }

        [Fact]
        public void InverseAndDeterminantOfDoubleAndGenericMatrices()
        {
            var d = new double[,] { { 1, 2 }, { 3, 4 } }.ToMatrix();
            Assert.Equal(-2, d.Determinant(), 9);
            // The inverse of [[1, 2], [3, 4]] is the adjugate [[4, -2], [-3, 1]] divided by the
            // determinant -2; float is checked to only four digits.
            AssertMatrix(new double[,] { { -2, 1 }, { 1.5, -0.5 } }, !d.Inverse(), 9);

            var f = new float[,] { { 1, 2 }, { 3, 4 } }.ToMatrix();
            Assert.Equal(-2f, f.Determinant(), 4);
            AssertMatrix(new double[,] { { -2, 1 }, { 1.5, -0.5 } }, !f.Inverse(), 4);
        }

        [Fact]
        public void VectorsDotElementwiseAndMatrixViews()
        {
            var v = new float[] { 1, 2, 3 }.ToVector();
            // MultiplyDeterminal of a vector with itself is the dot product 1 + 4 + 9 = 14.
            Assert.Equal(14f, v.MultiplyDeterminal(v));
            Assert.Equal(new[] { 2f, 4f, 6f }, (v + v).ToArray());
            // Assigning v to Matrix<float> makes a 3x1 column, while ~v is 1x3, so their product
            // is the outer product.
            Matrix<float> column = v;
            Assert.Equal(3, column.DimI);
            Assert.Equal(1, column.DimJ);
            Assert.Equal(3, (~v).DimJ);
            AssertMatrix(new double[,] { { 1, 2, 3 }, { 2, 4, 6 }, { 3, 6, 9 } }, !(column & ~v));

            var m = new float[,] { { 1, 2 }, { 3, 4 } }.ToMatrix();
            Assert.Equal(new[] { 3f, 4f }, m.VectorI(1).ToArray());
            Assert.Equal(new[] { 2f, 4f }, m.VectorJ(1).ToArray());
        }

        [Fact]
        public void LiveVectorViews()
        {
            var source = new[] { 1, 2, 3 };
            // ToVectorRefered reads through to source, so the write to source[0] reaches joined;
            // index 4 falls in the second vector at its index 1, which gives 5.
            var joined = source.ToVectorRefered().ConcatToVector(new[] { 4, 5 }.ToVector());
            Assert.Equal(5, joined.Dim);
            source[0] = 9;
            Assert.Equal(9, joined[0]);
            Assert.Equal(5, joined[4]);

            var repeated = new[] { 1, 2, 3, 4 }.ToVector().RepeatToVector(2);
            Assert.Equal(8, repeated.Dim);
            // Repetition wraps the index: 5 mod 4 = 1, which holds the element 2.
            Assert.Equal(2, repeated[5]);

            // This view is built after source[0] became 9, so its first element is 18;
            // SelectManyToVector flattens the rows in order.
            var doubled = source.ToVectorRefered().SelectToVector(x => x * 2);
            Assert.Equal(new[] { 18, 4, 6 }, doubled.ToArray());
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[,] { { 1, 2 }, { 3, 4 } }.ToMatrix().SelectManyToVector().ToArray());
            // The element hashes wrap around instead of overflowing.
            Assert.Equal(-2, new[,] { { int.MaxValue, int.MaxValue } }.ToMatrix().GetHashCode());
        }

        [Fact]
        public void TensorModelMatricesAndUpdateChain()
        {
            var a = new PelsaVan.Numerics.TensorModel.Matrix<float, _2, _3>(new float[,] { { 1, 2, 3 }, { 4, 5, 6 } });
            MatrixSquare<float, _2> g = a & ~a;
            // Each entry is a dot product of rows of a: 1+4+9 = 14, 4+10+18 = 32 and 16+25+36 =
            // 77. Squaring gives 14*14 + 32*32 = 1220.
            AssertMatrix(new double[,] { { 14, 32 }, { 32, 77 } }, g);
            AssertMatrix(new double[,] { { 1220, 2912 }, { 2912, 6953 } }, g ^ 2);

            var s = a + a;
            a[0, 0] = 10;
            // Update(true) recomputes s from the changed a: 10 + 10 = 20.
            s.Update(true);
            Assert.Equal(20f, s[0, 0]);

            var d = new MatrixSquare<_3>(A3);
            // Worked: 2(-12 - 0) - 1(8 - 0) + 1(28 - 12) = -24 - 8 + 16 = -16.
            Assert.Equal(-16, d.Determinant(), 9);
            AssertMatrix(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, d & d.Inverse(), 9);
        }

        [Fact]
        public void SpatialGeometry()
        {
            var x = new SpatialVector(1, 0, 0);
            var y = new SpatialVector(0, 1, 0);
            // On spatial vectors, ^ is the cross product and & the dot product; CompareTo ranks x
            // above y.
            Assert.Equal(new SpatialVector(0, 0, 1), x ^ y);
            Assert.Equal(0, x & y);
            Assert.Equal(new[] { 1, -1 }, new[] { x.CompareTo(y), y.CompareTo(x) });
            Assert.Equal(Math.PI / 2, x.AngleBetween(y), 9);
            Assert.Equal(Math.PI / 2, y.DirectionAngle.Yaw, 9);
            // LimitRange shifts by a full turn: 3π/2 - 2π = -π/2.
            Assert.Equal(-Math.PI / 2, SpatialAngle.LimitRange(3 * Math.PI / 2), 9);

            // The entries are those of A3 in row order, so the determinant is again -16.
            var m = new SpatialMatrix(2, 1, 1, 4, -6, 0, -2, 7, 2);
            Assert.Equal(-16, m.Determinant(), 9);
            var p = m & m.ToInverse();
            Assert.Equal(1, p.X.X, 9);
            Assert.Equal(0, p.X.Y, 9);
            Assert.Equal(1, p.Z.Z, 9);
        }

        [Fact]
        public void SpatialTextFormatAndParse()
        {
            var info = OperationInfoSpatialVector.Info;
            Assert.True(info.TryParse("1 2 3", info.InputFormat, out var v));
            Assert.Equal(new SpatialVector(1, 2, 3), v);
            // Formatting with OutputFormat and parsing with InputFormat round-trips 0.5, -2 and 3
            // exactly; a non-numeric token makes TryParse return false.
            Assert.True(info.TryParse(info.ToString(new SpatialVector(0.5, -2, 3), info.OutputFormat), info.InputFormat, out var back));
            Assert.Equal(new SpatialVector(0.5, -2, 3), back);
            Assert.False(info.TryParse("1 x", info.InputFormat, out _));
        }

        [Fact]
        public void ComplexNumbers()
        {
            var z = new Complex<double>(3, 4);
            // |3+4i| = 5, and -1+i lies in the second quadrant at 3π/4.
            Assert.Equal(5, z.Magnitude, 9);
            Assert.Equal(3 * Math.PI / 4, new Complex<double>(-1, 1).Phase, 9);
            var square = new Complex<double>(0, 2).Pow(2);
            Assert.Equal(-4, square.Real, 9);
            Assert.Equal(0, square.Imaginary, 9);

            // (3+4i)(1-i) = 3 - 3i + 4i + 4 = 7 + i.
            var product = z * new Complex<double>(1, -1);
            Assert.Equal(7, product.Real, 9);
            Assert.Equal(1, product.Imaginary, 9);
            // Exp(iπ) = -1; Ln(-1+i) has real part ln √2 and phase 3π/4; Sin(a+bi) = sin a cosh b
            // + i cos a sinh b.
            var e = new Complex<double>(0, Math.PI).Exp();
            Assert.Equal(-1, e.Real, 9);
            Assert.Equal(0, e.Imaginary, 9);
            var ln = new Complex<double>(-1, 1).Ln();
            Assert.Equal(Math.Log(Math.Sqrt(2)), ln.Real, 9);
            Assert.Equal(3 * Math.PI / 4, ln.Imaginary, 9);
            var sin = new Complex<double>(1, 1).Sin();
            Assert.Equal(Math.Sin(1) * Math.Cosh(1), sin.Real, 9);
            Assert.Equal(Math.Cos(1) * Math.Sinh(1), sin.Imaginary, 9);
            var acos = new Complex<double>(1, 1).Acos();
            Assert.Equal(0.904556894302381, acos.Real, 9);
            Assert.Equal(-1.061275061905036, acos.Imaginary, 9);
            // ToString writes whole parts without decimals and puts the sign of the imaginary part
            // between the two parts.
            Assert.Equal("3+4i", z.ToString());
            Assert.Equal("1.5-2i", new Complex<double>(1.5, -2).ToString());
            Assert.Equal(5f, new Complex<float>(3, 4).Magnitude, 5);
        }

        [Fact]
        public void FormulasBuildSubstituteAndEvaluate()
        {
            ParameterFormula<double> x = "x";
            var f = x * x + 1.0;
            // MakeFunction(x) turns f into a function of x: 3*3 + 1 = 10.
            Assert.Equal(10, f.MakeFunction(x).Function(3), 9);
            ParameterFormula<double> y = "y";
            // Substituting y + 1 for x gives (3 + 1)^2 + 1 = 17 at y = 3; on double formulas ^ is
            // a power, so 2^3 = 8.
            var g = f.Substitute(x, y + 1.0);
            Assert.Equal(17, g.MakeFunction(y).Function(3), 9);
            Assert.Equal(8, (x ^ 3.0).MakeFunction(x).Function(2), 9);

            System.Linq.Expressions.Expression<Func<double, double>> twice = v => v * 2;
            // FromLambdaExpression turns the expression tree v => v * 2 into a formula whose
            // Function doubles its input.
            var lambda = (LambdaFormula<double, Func<double, double>>)Formulation.FromLambdaExpression((System.Linq.Expressions.LambdaExpression)twice);
            Assert.Equal(6, lambda.Function(3), 9);

            // Formulas built apart from the same tree are equal and hash alike.
            ParameterFormula<double> x2 = "x";
            // Equality and hashing follow the tree, not the instance, so a separately built x2 *
            // x2 + 1.0 matches f and is found in the set.
            Assert.Equal(f, x2 * x2 + 1.0);
            Assert.Contains(x2 * x2 + 1.0, new System.Collections.Generic.HashSet<Formula<double>> { f });
        }

        [Fact]
        public void OperationInfoEntriesForVectorsAndMatrices()
        {
            // Const(2f) gives a 3-row matrix holding 2f, read here at [1, 2].
            var c = OperationInfoMatrix<float>.Info.Const(2f);
            Assert.Equal(3, c.DimI);
            Assert.Equal(2f, c[1, 2]);
            Assert.Equal(MatrixInverseMethod.GaussJordan, OperationInfoMatrix<double>.Info.DefaultInverseMethod);
            Assert.Equal(4, Matrixs.NewVector<double>(4).Dim);
            Assert.Equal(2, Matrixs.NewMatrix<double>(2, 5).DimI);
        }

        // ---- rules and branches ----

        static readonly MatrixInverseMethod[] Methods =
        {
            MatrixInverseMethod.GaussJordan,
            MatrixInverseMethod.GaussElimination,
            MatrixInverseMethod.LUDecomposition,
            MatrixInverseMethod.LUDecomposition | MatrixInverseMethod.PivotSquare,
            MatrixInverseMethod.QR,
            MatrixInverseMethod.LDUIndex,
        };

        [Fact]
        public void EveryInverseMethodInvertsDoubleMatrices()
        {
            foreach (var method in Methods)
            {
                var a = A3.ToMatrix();
                var inverse = Matrixs.NewMatrix<double>(3, 3);
                // InverseSetter returns a delegate; calling it writes the inverse into the
                // receiver and returns the rank, which is 3 for the full-rank A3.
                var rank = inverse.InverseSetter(a, out _, out _, method, 1e-12)();
                Assert.Equal(3, rank);
                AssertIdentity(a, inverse);

                var inPlace = A3.ToMatrix();
                // Source and target are the same matrix here, so its entries are overwritten, and
                // the identity check uses a fresh A3 as the left factor.
                inPlace.InverseSetter(inPlace, out _, out _, method, 1e-12)();
                AssertIdentity(A3.ToMatrix(), inPlace);
            }
        }

        [Fact]
        public void EveryInverseMethodInvertsGenericMatrices()
        {
            var a = new float[,] { { 2, 1, 1 }, { 4, -6, 0 }, { -2, 7, 2 } }.ToMatrix();
            foreach (var method in Methods)
            {
                var inverse = Matrixs.NewMatrix<float>(3, 3);
                // No tolerance is passed for float, and the check drops to four digits.
                Assert.Equal(3, inverse.InverseSetter(a, out _, out _, method)());
                AssertMatrix(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, !(a & inverse), 4);
            }
        }

        [Fact]
        public void SingularMatrixReportsItsRank()
        {
            foreach (var method in Methods)
            {
                var singular = new double[,] { { 1, 2 }, { 2, 4 } }.ToMatrix();
                // [[1, 2], [2, 4]] has rank 1; LDUIndex and pivoted LU report that rank, and the
                // other methods report 0.
                var expected = method == MatrixInverseMethod.LDUIndex || method == (MatrixInverseMethod.LUDecomposition | MatrixInverseMethod.PivotSquare) ? 1 : 0;
                Assert.Equal(expected, Matrixs.NewMatrix<double>(2, 2).InverseSetter(singular, out _, out _, method, 1e-12)());
            }
            Assert.Equal(0, new double[,] { { 1, 2 }, { 2, 4 } }.ToMatrix().Determinant(), 9);

            // As multiple regression reads it: the independent block, indexed through pivotx.
            foreach (var method in new[] { MatrixInverseMethod.LDUIndex, MatrixInverseMethod.LUDecomposition | MatrixInverseMethod.PivotSquare })
            {
                var m = new double[,] { { 2, 0, 1 }, { 0, 0, 0 }, { 1, 0, 2 } }.ToMatrix();
                // Row and column 1 are zero, so the rank is 2. The first two entries of pivotx
                // name the independent indices 0 and 2 in some order, so they are sorted before
                // comparing.
                Assert.Equal(2, m.InverseSetter(m, out var pivotx, out _, method, 1e-12)());
                Assert.Equal(new[] { 0, 2 }, new[] { pivotx[0], pivotx[1] }.OrderBy(k => k));
                // The block [[2, 1], [1, 2]] has the inverse [[2, -1], [-1, 2]] / 3, written back
                // at the original indices 0 and 2.
                Assert.Equal(2.0 / 3, m[0, 0], 9);
                Assert.Equal(-1.0 / 3, m[0, 2], 9);
                Assert.Equal(2.0 / 3, m[2, 2], 9);
            }
            Assert.Equal(0f, new float[,] { { 1, 2 }, { 2, 4 } }.ToMatrix().Determinant());
        }

        [Fact]
        public void DeterminantKeepsTheSignOfPivotSwaps()
        {
            // [[0, 1], [1, 0]] needs one row swap, which flips the sign to -1.
            Assert.Equal(-1, new double[,] { { 0, 1 }, { 1, 0 } }.ToMatrix().Determinant(), 9);
            Assert.Equal(-1f, new float[,] { { 0, 1 }, { 1, 0 } }.ToMatrix().Determinant());
            Assert.Equal(-16, A3.ToMatrix().Determinant(), 9);
            var determinant = A3.ToMatrix().DeterminantDelegate();
            // The first call's result is discarded; the second call must still return -16, so
            // calling the delegate does not change what the next call returns.
            determinant();
            Assert.Equal(-16, determinant(), 9);
        }

        [Fact]
        public void DoubleProductsOfRowsColumnsAndMatrices()
        {
            var v = new double[] { 1, 2, 3 }.ToVector();
            Matrix<double> column = v;
            AssertMatrix(new double[,] { { 1, 2, 3 }, { 2, 4, 6 }, { 3, 6, 9 } }, !(column & ~v));
            // ~v & column is 1x3 by 3x1, giving the single entry 14; m's rows give 1+4+9 = 14 and
            // 4+10+18 = 32.
            AssertMatrix(new double[,] { { 14 } }, !(~v & column));
            var m = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }.ToMatrix();
            AssertMatrix(new double[,] { { 14 }, { 32 } }, !(m & column));
            AssertMatrix(new double[,] { { 1, 4 }, { 2, 5 }, { 3, 6 } }, !~m);
            Assert.Equal(14, v.MultiplyDeterminal(v), 9);
        }

        [Fact]
        public void DoubleOuterProductsOfOneColumnAndOneRowArrays()
        {
            var w = new double[] { 1, 2 }.ToVector();
            // A 3x1 array matrix times the 1x2 ~w gives the 3x2 outer product, and a column times
            // a 1x3 array gives 3x3.
            AssertMatrix(new double[,] { { 1, 2 }, { 2, 4 }, { 3, 6 } }, !(new double[,] { { 1 }, { 2 }, { 3 } }.ToMatrix() & ~w));
            Matrix<double> column = new double[] { 1, 2, 3 }.ToVector();
            AssertMatrix(new double[,] { { 1, 2, 3 }, { 2, 4, 6 }, { 3, 6, 9 } }, !(column & new double[,] { { 1, 2, 3 } }.ToMatrix()));
        }

        [Fact]
        public void IntegerFormulaCaretIsExclusiveOr()
        {
            ParameterFormula<int> k = "k";
            // On int formulas ^ is exclusive or: 5 ^ 6 is 101 ^ 110 = 011 = 3.
            Assert.Equal(3, (k ^ 6).MakeFunction(k).Function(5));
        }

        [Fact]
        public void LimitRangeOfThreePiIsPi()
        {
            // 3π - 2π = π is kept rather than shifted to -π, so π lies inside the range.
            Assert.Equal(Math.PI, SpatialAngle.LimitRange(3 * Math.PI), 9);
        }
    }
}
