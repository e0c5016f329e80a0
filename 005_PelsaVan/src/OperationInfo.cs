/*
 * Non-generic entry points to the per-type OperationInfo<T> registry. NewInfo picks and creates
 * the default info class for a type, and the generic helpers forward constants and checks to
 * OperationInfo<T>.Info. The Type-based helpers reach the same generic code by closing a private
 * generic method over a runtime Type. Func<T> fixes the arithmetic delegates of T once per closed
 * type in its static constructor. Method supplies MethodInfo objects for expression trees: null
 * for built-in operators, a user-defined op_ method, a Math function, or a Calls<T> entry that
 * forwards to the registered info.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Spatial;
using PelsaVan.Text;

namespace PelsaVan
{
	/// <summary>
	/// <see cref="OperationInfo{T}"/> を型引数や Type から使う窓口と、既定の登録。
	/// </summary>
	public static class OperationInfo
	{
		#region Registration
		/// <summary>
		/// 型に既定の情報を作ります。基本の数値型、TimeSpan、空間の型と、Complex、Vector、Matrix、
		/// Formula、TensorModel の行列の閉じた型が対象で、ほかの型は null です。
		/// </summary>
		internal static OperationInfo<T> NewInfo<T>()
		{
			// Non-generic types are matched exactly: double, the four other listed numeric types,
			// TimeSpan and the two spatial types. Any other non-generic type leaves info null, and
			// NewInfo returns null.
			var type = typeof(T);
			Type info = null;
			if (type == typeof(double)) info = typeof(OperationInfoDouble);
			else if (type == typeof(float) || type == typeof(int) || type == typeof(long) || type == typeof(decimal)) info = typeof(OperationInfoNumber<>).MakeGenericType(type);
			else if (type == typeof(TimeSpan)) info = typeof(OperationInfoTimeSpan);
			else if (type == typeof(SpatialVector)) info = typeof(OperationInfoSpatialVector);
			else if (type == typeof(SpatialAngle)) info = typeof(OperationInfoSpatialAngle);
			else if (type.IsGenericType)
			{
				var args = type.GetGenericArguments();
				var definition = type.GetGenericTypeDefinition();
				// The first generic argument picks the specialization. Vector<double> maps to the
				// non-generic OperationInfoVector and Vector<float> to OperationInfoVector<float>.
				// TensorModel.Matrix<double, A, B> maps to OperationInfoMatrix<A, B>, because the
				// closing step drops the double argument when the chosen definition has fewer
				// parameters.
				var isDouble = args[0] == typeof(double);
				if (definition == typeof(Complex<>)) info = typeof(OperationInfoComplex<>);
				else if (definition == typeof(Formula<>)) info = typeof(OperationInfoFormula<>);
				else if (definition == typeof(Vector<>)) info = isDouble ? typeof(OperationInfoVector) : typeof(OperationInfoVector<>);
				else if (definition == typeof(Matrix<>)) info = isDouble ? typeof(OperationInfoMatrix) : typeof(OperationInfoMatrix<>);
				else if (definition == typeof(Numerics.TensorModel.Matrix<,,>)) info = isDouble ? typeof(OperationInfoMatrix<,>) : typeof(OperationInfoMatrix<,,>);
				else if (definition == typeof(Numerics.TensorModel.MatrixSquare<,>)) info = isDouble ? typeof(OperationInfoMatrixSquare<>) : typeof(OperationInfoMatrixSquare<,>);
				// double の特殊化は要素型の引数を持ちません。
				if (null != info && info.IsGenericTypeDefinition)
					info = info.MakeGenericType(isDouble && info.GetGenericArguments().Length < args.Length ? args.Skip(1).ToArray() : args);
			}
			// The chosen info type is created through its parameterless constructor and must
			// derive from OperationInfo<T> for the cast to work.
			return null == info ? null : (OperationInfo<T>)Activator.CreateInstance(info);
		}
		#endregion

		#region Generic
		public static OperationInfo<T> Info<T>()
		{
			return OperationInfo<T>.Info;
		}

		public static T ConstInt<T>(int value)
		{
			// Needs T to have info, because ConstInt, ConstReal and IsSameValue read it without a
			// null check; Zero and One depend on this too.
			return Info<T>().ConstInt(value);
		}

		public static T ConstReal<T>(double value)
		{
			return Info<T>().ConstReal(value);
		}

		public static T ConstInvalid<T>()
		{
			var info = Info<T>();
			// With no info this returns default(T) instead of failing, for example null for a
			// reference type.
			return null == info ? default(T) : info.ConstInvalid();
		}

		public static T Zero<T>()
		{
			return ConstInt<T>(0);
		}

		public static T One<T>()
		{
			return ConstInt<T>(1);
		}

		public static bool IsParseDefined<T>()
		{
			var info = Info<T>();
			return null != info && info.IsParseDefined;
		}

		public static bool IsSameValue<T>(this T value, int compareValue)
		{
			// An extension method on any T, such as 0.0.IsSameValue(0). Whether nearby values
			// count as the same is decided by the registered info.
			return Info<T>().IsSameValue(value, compareValue);
		}
		#endregion

		#region Type
		/// <summary>
		/// 型の出力書式。情報のない型は既定の実数の書式です。
		/// </summary>
		public static NumberFormat OutputFormat(Type type)
		{
			// Reflection lets a runtime Type reach OutputFormatCore<T>. Types without info get
			// NumberFormats.DefaultFloat.
			return (NumberFormat)Generic(nameof(OutputFormatCore), type);
		}

		/// <summary>
		/// 文字列を type の値に解析します。解析できなければ @default を返します。
		/// </summary>
		public static object ParseOrDefault(string text, Type type, object @default = null)
		{
			return Generic(nameof(ParseCore), type, text, @default);
		}

		public static object InvalidObject(Type type)
		{
			// Returns the registered invalid constant boxed as object, or a boxed default(T) when
			// the type has no info.
			return Generic(nameof(InvalidCore), type);
		}

		/// <summary>
		/// 値の実際の型の情報で文字列にします。null は空文字列です。
		/// </summary>
		public static string ToString(object value)
		{
			// Null is handled before GetType, which needs an instance. The null format makes
			// ToStringCore use the info's OutputFormat.
			return null == value ? "" : (string)Generic(nameof(ToStringCore), value.GetType(), value, null);
		}

		private static object Generic(string name, Type type, params object[] args)
		{
			try
			{
				// Looks up a non-public static method of this class by name alone, so each target
				// name must stay unique. Internal members count as non-public, which is how
				// ParseCore and ToStringCore are found. The args must follow the generic method's
				// parameter order.
				return typeof(OperationInfo).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(type).Invoke(null, args);
			}
			catch (TargetInvocationException ex)
			{
				// Rethrows the exception raised inside the invoked method, so callers see it
				// instead of the reflection wrapper.
				throw ex.InnerException;
			}
		}

		private static NumberFormat OutputFormatCore<T>()
		{
			var info = Info<T>();
			return null == info ? NumberFormats.DefaultFloat : info.OutputFormat;
		}

		private static object InvalidCore<T>()
		{
			return ConstInvalid<T>();
		}

		internal static object ParseCore<T>(string text, object @default)
		{
			var info = Info<T>();
			T value;
			// Parsing is tried in this order: the registered parser when the info defines one,
			// then the text itself for string, then the type's TypeConverter under the invariant
			// culture.
			if (null != info && info.IsParseDefined)
				return info.TryParse(text, info.InputFormat, out value) ? value : @default;
			if (typeof(T) == typeof(string))
				return text;
			try
			{
				// Only format-type failures become @default. The inner-exception check covers
				// converters that wrap a FormatException in another exception; any other exception
				// propagates.
				return TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text);
			}
			catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex is ArgumentException || ex.InnerException is FormatException)
			{
				return @default;
			}
		}

		internal static string ToStringCore<T>(T value, NumberFormat format)
		{
			var info = Info<T>();
			if (null != info)
				return info.ToString(value, format ?? info.OutputFormat);
			// Types without info fall back to their own ToString, and null gives an empty string.
			return null == (object)value ? "" : value.ToString();
		}
		#endregion

		/// <summary>
		/// 型 T の演算の委譲。登録された情報から一度だけ作ります。
		/// </summary>
		public static class Func<T>
		{
			/// <summary>
			/// Static readonly delegates for T, set once by the static constructor of each closed
			/// Func&lt;T&gt;. Any field the info cannot supply stays null.
			/// </summary>
			public static readonly System.Func<T, T, T> Add;
			public static readonly System.Func<T, T, T> Subtract;
			public static readonly System.Func<T, T, T> Multiply;
			public static readonly System.Func<T, T, T> Divide;
			public static readonly System.Func<T, T> Negate;
			public static readonly System.Func<T, T> Sqrt;
			public static readonly System.Func<T, T> Square;
			public static readonly System.Func<T, T> Reciprocal;
			public static readonly System.Func<T, T, bool> LessThan;
			public static readonly System.Func<T, T, bool> GreaterThan;
			public static readonly System.Func<T, T, bool> Equal;

			static Func()
			{
				var info = Info<T>();
				// 情報のない型 (string の ID など) でも比較と等値は使えます。
				var compare = null == info ? System.Collections.Generic.Comparer<T>.Default.Compare : (Comparison<T>)info.Compare;
				var equal = System.Collections.Generic.EqualityComparer<T>.Default;
				LessThan = (a, b) => compare(a, b) < 0;
				GreaterThan = (a, b) => compare(a, b) > 0;
				// Equality uses EqualityComparer<T>.Default rather than the info, that is, T's own
				// Equals.
				Equal = equal.Equals;
				if (null == info)
					return;
				// Reading these properties builds and caches each delegate in the info. A delegate
				// that could not be built arrives here as null.
				Add = info.Add;
				Subtract = info.Subtract;
				Multiply = info.Multiply;
				Divide = info.Divide;
				Negate = info.Negate;
				Sqrt = info.Sqrt;
				var multiply = Multiply;
				var divide = Divide;
				// Square and Reciprocal exist only when Multiply or Divide exists. Reciprocal of
				// 4.0 is divide(1, 4.0) = 0.25, with the constant 1 made by info.ConstInt on each
				// call.
				Square = null == multiply ? null : new System.Func<T, T>(x => multiply(x, x));
				Reciprocal = null == divide ? null : new System.Func<T, T>(x => divide(info.ConstInt(1), x));
			}
		}

		/// <summary>
		/// 式木の演算に渡すメソッド。基本の数値型の演算子は null (式木の組み込みの演算) で、ほかの型は
		/// その演算子か、なければ <see cref="OperationInfo{T}"/> を呼ぶメソッドです。関数は常に静的メソッドです。
		/// </summary>
		public static class Method
		{
			private static bool IsPrimitive<T>()
			{
				// Primitive types and decimal get null operators, so the expression tree uses its
				// built-in operator. Find returns null for them as well.
				return typeof(T).IsPrimitive || typeof(T) == typeof(decimal);
			}

			private static MethodInfo Find<T>(string name, params Type[] types)
			{
				// Finds a public static op_ method with matching parameter types, including ones
				// declared on base classes, or returns null.
				return IsPrimitive<T>() ? null : typeof(T).GetMethod("op_" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, types, null);
			}

			/// <summary>
			/// 演算子のない型は、情報があれば <see cref="Calls{T}"/> の同じ演算を使います。
			/// </summary>
			private static MethodInfo Operator<T>(string name, string call, int count)
			{
				if (IsPrimitive<T>())
					return null;
				// A user-defined operator wins. Otherwise the Calls<T> entry named by call is
				// used, but only when T has info. Each call name is a nameof that matches a
				// Calls<T> member, so the two lists must keep the same names.
				return Find<T>(name, Enumerable.Repeat(typeof(T), count).ToArray()) ?? (null == Info<T>() ? null : typeof(Calls<T>).GetMethod(call));
			}

			/// <summary>
			/// double は Math の関数、ほかの型は <see cref="OperationInfo{T}"/> の同じ名前の関数を呼ぶメソッドです。
			/// </summary>
			private static MethodInfo Function<T>(string name, string mathName, int count = 1)
			{
				if (typeof(T) == typeof(double))
					return typeof(Math).GetMethod(mathName, Enumerable.Repeat(typeof(double), count).ToArray());
				// Other types always get the Calls<T> method, without any check that T has info.
				return typeof(Calls<T>).GetMethod(name);
			}

			public static MethodInfo UnaryPlus<T>() { return Find<T>("UnaryPlus", typeof(T)); }
			public static MethodInfo Negate<T>() { return Operator<T>("UnaryNegation", nameof(Negate), 1); }
			public static MethodInfo Add<T>() { return Operator<T>("Addition", nameof(Add), 2); }
			public static MethodInfo Subtract<T>() { return Operator<T>("Subtraction", nameof(Subtract), 2); }
			public static MethodInfo Multiply<T>() { return Operator<T>("Multiply", nameof(Multiply), 2); }
			public static MethodInfo Divide<T>() { return Operator<T>("Division", nameof(Divide), 2); }
			/// <summary>
			/// This operator and the ones below with Find have no Calls&lt;T&gt; fallback. They are
			/// null unless T declares the op_ method.
			/// </summary>
			public static MethodInfo Modulo<T>() { return Find<T>("Modulus", typeof(T), typeof(T)); }
			public static MethodInfo And<T>() { return Find<T>("BitwiseAnd", typeof(T), typeof(T)); }
			public static MethodInfo Or<T>() { return Find<T>("BitwiseOr", typeof(T), typeof(T)); }
			public static MethodInfo ExclusiveOr<T>() { return Find<T>("ExclusiveOr", typeof(T), typeof(T)); }
			public static MethodInfo OnesComplement<T>() { return Find<T>("OnesComplement", typeof(T)); }
			public static MethodInfo Not<T>() { return Find<T>("LogicalNot", typeof(T)); }
			public static MethodInfo LeftShift<T>() { return Find<T>("LeftShift", typeof(T), typeof(int)); }
			public static MethodInfo RightShift<T>() { return Find<T>("RightShift", typeof(T), typeof(int)); }
			public static MethodInfo Increment<T>() { return Find<T>("Increment", typeof(T)); }
			public static MethodInfo Decrement<T>() { return Find<T>("Decrement", typeof(T)); }
			public static MethodInfo Equal<T>() { return Find<T>("Equality", typeof(T), typeof(T)); }
			public static MethodInfo NotEqual<T>() { return Find<T>("Inequality", typeof(T), typeof(T)); }
			public static MethodInfo GreaterThanOrEqual<T>() { return Operator<T>("GreaterThanOrEqual", nameof(GreaterThanOrEqual), 2); }
			public static MethodInfo GreaterThan<T>() { return Operator<T>("GreaterThan", nameof(GreaterThan), 2); }
			public static MethodInfo LessThan<T>() { return Operator<T>("LessThan", nameof(LessThan), 2); }
			public static MethodInfo LessThanOrEqual<T>() { return Operator<T>("LessThanOrEqual", nameof(LessThanOrEqual), 2); }
			public static MethodInfo Ln<T>() { return Function<T>(nameof(Ln), "Log"); }
			public static MethodInfo Log<T>() { return Function<T>(nameof(Log), "Log", 2); }
			/// <summary>
			/// For double, null leaves power to the expression tree itself. Other types forward to
			/// the info's Power.
			/// </summary>
			public static MethodInfo Power<T>() { return typeof(T) == typeof(double) ? null : typeof(Calls<T>).GetMethod(nameof(Power)); }
			public static MethodInfo Exp<T>() { return Function<T>(nameof(Exp), "Exp"); }
			public static MethodInfo Sqrt<T>() { return Function<T>(nameof(Sqrt), "Sqrt"); }
			public static MethodInfo Sin<T>() { return Function<T>(nameof(Sin), "Sin"); }
			public static MethodInfo Cos<T>() { return Function<T>(nameof(Cos), "Cos"); }
			public static MethodInfo Tan<T>() { return Function<T>(nameof(Tan), "Tan"); }
			public static MethodInfo Asin<T>() { return Function<T>(nameof(Asin), "Asin"); }
			public static MethodInfo Acos<T>() { return Function<T>(nameof(Acos), "Acos"); }
			public static MethodInfo Atan<T>() { return Function<T>(nameof(Atan), "Atan"); }
			public static MethodInfo Sinh<T>() { return Function<T>(nameof(Sinh), "Sinh"); }
			public static MethodInfo Cosh<T>() { return Function<T>(nameof(Cosh), "Cosh"); }
			public static MethodInfo Tanh<T>() { return Function<T>(nameof(Tanh), "Tanh"); }

			/// <summary>
			/// 式木から呼ぶ、<see cref="OperationInfo{T}"/> の演算の静的な入口。
			/// </summary>
			public static class Calls<T>
			{
				/// <summary>
				/// Each entry reads OperationInfo&lt;T&gt;.Info when it is called, so a compiled
				/// expression follows whichever info is registered at run time.
				/// </summary>
				public static T Negate(T x) { return OperationInfo<T>.Info.Negate(x); }
				public static T Add(T x, T y) { return OperationInfo<T>.Info.Add(x, y); }
				public static T Subtract(T x, T y) { return OperationInfo<T>.Info.Subtract(x, y); }
				public static T Multiply(T x, T y) { return OperationInfo<T>.Info.Multiply(x, y); }
				public static T Divide(T x, T y) { return OperationInfo<T>.Info.Divide(x, y); }
				public static bool GreaterThanOrEqual(T x, T y) { return OperationInfo<T>.Info.Compare(x, y) >= 0; }
				public static bool GreaterThan(T x, T y) { return OperationInfo<T>.Info.Compare(x, y) > 0; }
				public static bool LessThan(T x, T y) { return OperationInfo<T>.Info.Compare(x, y) < 0; }
				public static bool LessThanOrEqual(T x, T y) { return OperationInfo<T>.Info.Compare(x, y) <= 0; }
				public static T Ln(T x) { return OperationInfo<T>.Info.Ln(x); }
				public static T Log(T x, T newBase) { return OperationInfo<T>.Info.Log(x, newBase); }
				public static T Power(T x, T power) { return OperationInfo<T>.Info.Power(x, power); }
				public static T Exp(T x) { return OperationInfo<T>.Info.Exp(x); }
				public static T Sqrt(T x) { return OperationInfo<T>.Info.Sqrt(x); }
				public static T Sin(T x) { return OperationInfo<T>.Info.Sin(x); }
				public static T Cos(T x) { return OperationInfo<T>.Info.Cos(x); }
				public static T Tan(T x) { return OperationInfo<T>.Info.Tan(x); }
				public static T Asin(T x) { return OperationInfo<T>.Info.Asin(x); }
				public static T Acos(T x) { return OperationInfo<T>.Info.Acos(x); }
				public static T Atan(T x) { return OperationInfo<T>.Info.Atan(x); }
				public static T Sinh(T x) { return OperationInfo<T>.Info.Sinh(x); }
				public static T Cosh(T x) { return OperationInfo<T>.Info.Cosh(x); }
				public static T Tanh(T x) { return OperationInfo<T>.Info.Tanh(x); }
			}
		}
	}
}
