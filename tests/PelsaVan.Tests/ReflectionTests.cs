/*
 * Tests the reflection and expression helpers. They compile C# lambda and library text at run
 * time, with caching and error output. They also write C# type names and literals, rewrite,
 * simplify and print expression trees, and build delegates and generic calls from MethodInfos.
 * NameOf, Combine, Outer and Marks are fixtures whose results are easy to check by hand. Each test
 * is self-contained.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using Xunit;

namespace PelsaVan.Tests
{
	public class ReflectionTests
	{
		public class Outer<T> { public class Inner<U> { } }

		[Flags]
		public enum Marks { None = 0, A = 1, B = 2, C = 4 }

		/// <summary>
		/// Returns the static type argument's name with the value, so a test can see which T a call
		/// was made with.
		/// </summary>
		public static string NameOf<T>(T value) { return typeof(T).Name + ":" + value; }

		/// <summary>
		/// The result encodes its arguments: for example, Combine(1, 2, true) = 1 * 10 + 2 + 100 =
		/// 112.
		/// </summary>
		public static object Combine(int a, int b, bool quick) { return a * 10 + b + (quick ? 100 : 0); }

		[Fact]
		public void CompilesLambdaTextAtRunTime()
		{
			var compiler = new CSharpFunctionCompiler<Func<int, int>>(null, CompilerOptions.CSharpOptimizationWithException, "MethodClass", "MethodFunction");
			// For 20 the lambda gives 20 * 2 + 1 = 41.
			Assert.Equal(41, compiler.CompiledValue("x => x * 2 + 1", true)(20));
			// The same text is compiled once and then served from the cache.
			Assert.Same(compiler.CompileFunction("x => x * 2 + 1", true, null), compiler.CompileFunction("x => x * 2 + 1", true, null));
			// CompileFunction returns something that must be invoked once to yield the function.
			// The text may also be a return statement with odd spacing: (i => i + 4)(3) = 7.
			Assert.Equal(7, compiler.CompileFunction("return(i)=> i + 4 ;", true, null)()(3));
		}

		[Fact]
		public void CompileErrorsAreWrittenOrThrown()
		{
			var errors = new StringWriter();
			var quiet = new CSharpFunctionCompiler<Func<int, int>>(null, CompilerOptions.IgnoreAccess, "MethodClass", "MethodFunction");
			// With a writer given, a compile error returns null and writes the diagnostics. CS0103
			// is the C# error for an unknown name, here y.
			Assert.Null(quiet.CompileFunction("x => y", true, errors));
			Assert.Contains("CS0103", errors.ToString());

			var strict = new CSharpFunctionCompiler<Func<int, int>>(null, CompilerOptions.CSharpOptimizationWithException, "MethodClass", "MethodFunction");
			// With the exception options the same error throws instead of returning null.
			Assert.Throws<InvalidOperationException>(() => strict.CompiledValue("x => y", true));
		}

		[Fact]
		public void CompilesLibrarySource()
		{
			var compiler = new CSharpDLLCompiler("ReflectionTestsLib", CompilerOptions.Optimization);
			var assembly = compiler.Compile(null, "namespace N { public class C { public int V { get { return 5; } } } }");
			var instance = Activator.CreateInstance(assembly.GetType("N.C"));
			Assert.Equal(5, instance.GetType().GetProperty("V").GetValue(instance, null));
			// Broken source gives null rather than an assembly.
			Assert.Null(compiler.Compile(new StringWriter(), "namespace N { public class C { int } }"));
		}

		[Fact]
		public void WritesCSharpTypeNames()
		{
			// Keywords replace primitive names, Nullable<int> is written as int?, and nested
			// generic types keep their outer type.
			Assert.Equal("System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int?>>", typeof(Dictionary<string, List<int?>>).ToTypeString());
			Assert.Equal("PelsaVan.Tests.ReflectionTests.Outer<int>.Inner<string[]>", typeof(Outer<int>.Inner<string[]>).ToTypeString());
			Assert.Equal("ReflectionTests.Outer<>.Inner<>", typeof(Outer<>.Inner<>).ToTypeString(TypeStringFormats.WithoutNamespace));
			Assert.Equal("global::System.Collections.Generic.List<global::System.Int32>", typeof(List<int>).ToTypeString(TypeStringFormats.Global | TypeStringFormats.WithoutKeyword));
			// With no format flags the result is the runtime FullName.
			Assert.Equal(typeof(List<int>).FullName, typeof(List<int>).ToTypeString(TypeStringFormats.None));
		}

		[Fact]
		public void ExpressionBecomesFormulaAndCompilableText()
		{
			var c = 3;
			Expression<Func<double, double>> f = x => Math.Sqrt(x) * c + 1.5 / (x - 2);
			// The captured c appears by name, so this text alone would not compile.
			Assert.Equal("x => Math.Sqrt(x) * c + 1.5 / (x - 2)", f.ToFormulationText());

			// Captured variables become constants, so the text compiles on its own.
			var code = f.ToPublicAccessMembers(null).ToFormulationText(ExpressionFormats.CSharpExecution);
			Assert.DoesNotContain("DisplayClass", code);
			var compiled = new CSharpFunctionCompiler<Func<double, double>>(null, CompilerOptions.CSharpOptimizationWithException, "MethodClass", "MethodFunction").CompiledValue(code, true);
			// Both sides should give sqrt(4) * 3 + 1.5 / (4 - 2) = 6.75.
			Assert.Equal(f.Compile()(4), compiled(4));
		}

		[Fact]
		public void ReplacesAndFindsSubexpressions()
		{
			Expression<Func<int, int>> f = a => a + a * 2;
			// A fresh ParameterExpression with the same name and type matches the lambda's a, so
			// matching is not by reference.
			var replaced = f.Body.Replace(Expression.Parameter(typeof(int), "a"), Expression.Constant(5));
			Assert.Equal("5 + 5 * 2", replaced.ToFormulationText());
			Assert.True(f.Body.Contains(Expression.Parameter(typeof(int), "a")));
			Assert.False(replaced.Contains(Expression.Parameter(typeof(int), "a")));
			Assert.Equal(new[] { "a" }, f.Body.GetParameterList().Select(p => p.Name));
			// ToConst folds 5 + 5 * 2 into 15.
			Assert.Equal(15, (int)((ConstantExpression)replaced.ToConst()).Value);
		}

		[Fact]
		public void EquatesPolynomialToMonicForm()
		{
			Expression<Func<double, double>> f = x => (x + 1) * (2 * x - 4);
			var equated = EquivalentExpressions.FromExpression(f.Body).Equate(PelsaVan.Numerics.EquateOptions.EquatedMonic).MakeExpression();
			// (x + 1)(2x - 4) = 2x² - 2x - 4, and dividing by the leading 2 gives x² - x - 2.
			Assert.Equal("x * x - x - 2", equated.ToFormulationText());
			// A non-numeric expression is kept as it is.
			Expression<Func<string, string>> g = s => s + "a";
			Assert.Same(g.Body, EquivalentExpressions.FromExpression(g.Body).Equate(PelsaVan.Numerics.EquateOptions.EquatedMonic).MakeExpression());
		}

		[Fact]
		public void LiteralizesValuesAsCSharp()
		{
			var literalizer = new ClrCodeLiteralizer();
			Assert.Equal("\"a\\\"b\\n\"", literalizer.Literalize("a\"b\n"));
			Assert.Equal("null", literalizer.Literalize((string)null));
			Assert.Equal("-12", literalizer.Literalize(-12));
			// Doubles carry a D suffix.
			Assert.Equal("1.5D", literalizer.Literalize(1.5));
			Assert.Equal("Marks.A | Marks.C", literalizer.Literalize(Marks.A | Marks.C, t => t.Name));
			// 8 is no defined flag, so the value is written as a cast of the number.
			Assert.Equal("((Marks)(8))", literalizer.Literalize((Marks)8, t => t.Name));
		}

		[Fact]
		public void InvokesGenericMethodForRunTimeType()
		{
			// The sample call fixes which method is meant, and the runtime type replaces T, so
			// NameOf<int>(7) gives "Int32:7".
			Assert.Equal("Int32:7", ModuleInfo.InvokeStaticMethod<string>(() => NameOf<object>(null), typeof(int), new object[] { 7 }));
			// Without arguments the sample call's own arguments are evaluated.
			Assert.Equal("String:x", ModuleInfo.InvokeStaticMethod<string>(() => NameOf<object>("x"), typeof(string)));
			Assert.Equal("NameOf", ModuleInfo.GetMethod(() => NameOf(1)).Name);
			Assert.Equal("Length", ModuleInfo.GetProperty(() => (object)"ab".Length).Name);
		}

		[Fact]
		public void BuildsDelegatesFromMethods()
		{
			var method = typeof(ReflectionTests).GetMethod("Combine");
			// The third argument is bound to true: 1 * 10 + 2 + 100 = 112.
			Assert.Equal(112, method.ToDelegate<Func<int, int, object>>(null, true)(1, 2));
			// The first argument is bound to 5 and quick to false: 5 * 10 + 3 = 53.
			Assert.Equal(53, method.ToDelegate<Func<int, object>>(5, false)(3));
			// With quick bound to false, 3 * 10 + 4 = 34.
			Assert.Equal(34, method.ToDynamicDelegate<Func<object, object, object>>(false)(3, 4));
			// One object parameter cannot cover the two unbound int arguments, so an
			// ArgumentException is expected.
			Assert.Throws<ArgumentException>(() => method.ToDynamicDelegate<Func<object, object>>());
		}

		[Fact]
		public void ComparesTypes()
		{
			Assert.Equal(typeof(List<string>), typeof(List<int>).ChangeGenerics(typeof(string)));
			Assert.True(typeof(List<int>).Inherits(typeof(IEnumerable<>)));
			Assert.False(typeof(IEnumerable<int>).Inherits(typeof(List<int>)));
			// int widens to long only when the flag allows it, and long never narrows to int.
			Assert.True(typeof(int).IsDownCastableTo(typeof(long), true));
			Assert.False(typeof(int).IsDownCastableTo(typeof(long), false));
			Assert.False(typeof(long).IsDownCastableTo(typeof(int), true));
		}
	}
}
