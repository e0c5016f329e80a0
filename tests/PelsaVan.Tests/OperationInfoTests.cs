/*
 * Covers OperationInfo, the per-type arithmetic, parsing and formatting table, through plain
 * primitive calls, its registered generic infos and the MethodInfos it supplies for expression
 * trees. The tests fix the expected results on edge inputs: integer division, invalid and NaN
 * values, failed parses, fixed-width text and Complex arithmetic. Each test reads the static infos
 * directly and depends on no other test.
 */
using System;
using System.Linq.Expressions;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Spatial;
using PelsaVan.Numerics.TensorModel;
using PelsaVan.Text;
using Xunit;

namespace PelsaVan.Tests
{
	public class OperationInfoTests
	{
		[Fact]
		public void ArithmeticThroughFuncOfEachPrimitiveType()
		{
			Assert.Equal(3.0, OperationInfo.Func<double>.Add(1, 2));
			// Integer division truncates: 7 / 2 gives 3.
			Assert.Equal(3, OperationInfo.Func<int>.Divide(7, 2));
			Assert.Equal(-0.5m, OperationInfo.Func<decimal>.Subtract(1.5m, 2));
			Assert.Equal(3f, OperationInfo.Func<float>.Sqrt(9f));
			Assert.Equal(-4L, OperationInfo.Func<long>.Negate(4));
			Assert.Equal(9.0, OperationInfo.Func<double>.Square(3));
			Assert.Equal(0.25, OperationInfo.Func<double>.Reciprocal(4));
			Assert.True(OperationInfo.Func<int>.LessThan(1, 2));
			Assert.True(OperationInfo.Func<double>.GreaterThan(2, 1));
			// A type without an info still compares and equates.
			Assert.Null(OperationInfo<string>.Info);
			// String has no info, yet the Func table still gives equality and ordering for it.
			Assert.True(OperationInfo.Func<string>.Equal("a", "a"));
			Assert.True(OperationInfo.Func<string>.LessThan("a", "b"));
		}

		[Fact]
		public void FunctionsGoThroughMathOrTheTypesOwnMethods()
		{
			var info = OperationInfo<double>.Info;
			Assert.Equal(1024.0, info.Power(2, 10));
			Assert.Equal(1.0, info.Ln(Math.E), 12);
			// The integer logarithm of 8 to base 2 is 3.
			Assert.Equal(3, OperationInfo<int>.Info.Log(8, 2));
			// Complex<T> has its own Exp; INumeric<T> gives the four rules.
			var z = OperationInfo<Complex<double>>.Info.Exp(new Complex<double>(0, Math.PI));
			Assert.Equal(-1, z.Real, 9);
			var d = OperationInfo<Complex<double>>.Info.Divide(new Complex<double>(7, 1), new Complex<double>(1, -1));
			// (7 + i) / (1 - i) = (7 + i)(1 + i) / 2 = (6 + 8i) / 2 = 3 + 4i.
			Assert.Equal(3, d.Real, 9);
			Assert.Equal(4, d.Imaginary, 9);
			// No multiplication is defined for TimeSpan.
			Assert.Equal(TimeSpan.FromSeconds(3), OperationInfo<TimeSpan>.Info.Add(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)));
			Assert.Null(OperationInfo<TimeSpan>.Info.Multiply);
		}

		[Fact]
		public void DoubleFormatsExactlyAndParsesBack()
		{
			var text = OperationInfoConverter.ToString(0.1 + 0.2, null);
			// The text of 0.1 + 0.2 has to parse back to exactly the same double, not to 0.3.
			Assert.Equal(0.1 + 0.2, OperationInfoConverter.To(text, 0.0));
			Assert.Equal("0.5", OperationInfoConverter.ToStringOrNull(0.5));
			Assert.Equal("12", OperationInfoConverter.ToString(12, null));
			Assert.Equal("1.25", OperationInfoConverter.ToString(1.25, NumberFormats.Real(2)));
			// An object of a type with no formatter gives null rather than text.
			Assert.Null(OperationInfoConverter.ToStringOrNull(new object()));
		}

		[Fact]
		public void InvalidValues()
		{
			// Unparseable text returns the fallback value it was given, here NaN.
			Assert.True(double.IsNaN(OperationInfoConverter.To("x", double.NaN)));
			Assert.False(OperationInfo<double>.Info.IsValid(OperationInfo.ConstInvalid<double>()));
			Assert.False(OperationInfo<int>.Info.IsValid(OperationInfo.ConstInvalid<int>()));
			Assert.True(OperationInfo<int>.Info.IsValid(0));
			Assert.Equal(-9L, OperationInfo<long>.Info.ToValue("x", -9, null));
			// "1.5" is not taken as an int; it is rejected, not truncated.
			Assert.False(OperationInfoConverter.TryParse("1.5", out int _));
			Assert.Equal(int.MinValue, OperationInfo<int>.Info.ConstReal(double.NaN));
			// Converting to int turns NaN into int.MinValue and truncates 2.7 to 2.
			Assert.Equal(2, OperationInfo<int>.Info.ConstReal(2.7));
			Assert.Equal(double.NaN, OperationInfo.InvalidObject(typeof(double)));
			Assert.Null(OperationInfo.InvalidObject(typeof(string)));
		}

		[Fact]
		public void ParseAndFormatByType()
		{
			Assert.Equal(3, OperationInfo.ParseOrDefault("3", typeof(int)));
			// A failed parse gives null, or the default passed as the third argument.
			Assert.Null(OperationInfo.ParseOrDefault("x", typeof(int)));
			Assert.Equal("d", OperationInfo.ParseOrDefault("x", typeof(double), "d"));
			Assert.Equal(new DateTime(2020, 1, 2), OperationInfo.ParseOrDefault("2020-01-02", typeof(DateTime)));
			Assert.Equal("1.5", OperationInfo.ToString(1.5));
			Assert.Equal("", OperationInfo.ToString(null));
			Assert.Equal(TextAlignment.Right, OperationInfoConverter.To("Right", TextAlignment.Left));
			// Text longer than the width of 4 is cut to 3 characters plus the "*" mark, as in
			// "abc*". Shorter text is padded on the left for Right alignment, as in "  ab".
			Assert.Equal("abc*|  ab", OperationInfoConverter.ToString("abcdef", 4, TextAlignment.Right, "*") + "|" + OperationInfoConverter.ToString("ab", 4, TextAlignment.Right, "*"));
			// 3725.4 seconds is 1 h 2 min 5.4 s, and the fraction is dropped to give "01:02:05".
			Assert.Equal("01:02:05", OperationInfoTimeSpan.ToString(TimeSpan.FromSeconds(3725.4)));
		}

		[Fact]
		public void ComplexParseAndFormatThroughItsInfo()
		{
			var info = OperationInfo<Complex<double>>.Info;
			Assert.IsType<OperationInfoComplex<double>>(info);
			Assert.True(info.TryParse("1.5-2i", null, out var z));
			Assert.Equal(1.5, z.Real);
			Assert.Equal(-2, z.Imaginary);
			Assert.Equal("1.5-2i", info.ToString(z, null));
			// An imaginary part of 20 next to a small real part of 1e-3 has to survive the
			// format-then-parse round trip.
			Assert.True(info.TryParse(info.ToString(new Complex<double>(1e-3, 20), null), null, out var back));
			Assert.Equal(20, back.Imaginary);
			// A lone "-i" means an imaginary part of -1, and a bare "3" is purely real.
			Assert.True(info.TryParse("-i", null, out var i));
			Assert.Equal(-1, i.Imaginary);
			Assert.True(info.TryParse("3", null, out var real));
			Assert.Equal(0, real.Imaginary);
			Assert.False(info.TryParse("a+bi", null, out _));
			Assert.Equal(3, OperationInfo.ConstInt<Complex<double>>(3).Real);
		}

		[Fact]
		public void RegistrationsOfTheGenericTypes()
		{
			Assert.IsType<OperationInfoVector<float>>(OperationInfo<Vector<float>>.Info);
			Assert.IsType<OperationInfoMatrix>(OperationInfo<PelsaVan.Numerics.Matrix<double>>.Info);
			Assert.IsType<OperationInfoMatrix<_2, _3>>(OperationInfo<Matrix<double, _2, _3>>.Info);
			Assert.IsType<OperationInfoMatrixSquare<float, _2>>(OperationInfo<MatrixSquare<float, _2>>.Info);
			Assert.IsType<OperationInfoSpatialVector>(OperationInfo<SpatialVector>.Info);
			// The implicit conversion from 1 sets the last cell [1, 2] of the 2 by 3 matrix to 1.
			Matrix<double, _2, _3> m = 1;
			Assert.Equal(1.0, m[1, 2]);
		}

		[Fact]
		public void MethodsForExpressionTrees()
		{
			// Double has no Add method to supply, so null comes back, while Complex<double> has
			// one.
			Assert.Null(OperationInfo.Method.Add<double>());
			Assert.NotNull(OperationInfo.Method.Add<Complex<double>>());
			var x = Expression.Parameter(typeof(int));
			var sqrt = Expression.Lambda<Func<int, int>>(Expression.Call(OperationInfo.Method.Sqrt<int>(), x), x).Compile();
			// The integer square root of 17 is truncated to 4.
			Assert.Equal(4, sqrt(17));
			var y = Expression.Parameter(typeof(double));
			var ln = Expression.Lambda<Func<double, double>>(Expression.Call(OperationInfo.Method.Ln<double>(), y), y).Compile();
			Assert.Equal(1.0, ln(Math.E), 12);
		}
	}
}
