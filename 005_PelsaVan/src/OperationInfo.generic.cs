/*
 * Abstract per-type description of T: constants, validity, parsing and formatting, ordering, and
 * lazily built delegates for arithmetic and elementary functions. The static Info reads the
 * StaticInstance slot and fills it with OperationInfo.NewInfo on first use; InformationItemSet
 * replaces that registration. Each arithmetic property goes through Cashed, which builds a
 * delegate once per name and instance and stores null when building fails, so callers must check
 * for null. Types that implement INumeric<T> use its methods; other types compile an
 * expression-tree operator or a Math call through double.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PelsaVan.ComponentModel;
using PelsaVan.Text;

namespace PelsaVan
{
	/// <summary>
	/// 型 T の定数、妥当性、書式と解析、四則演算と初等関数をまとめた情報。型ごとに一つの登録を
	/// <see cref="StaticInstance{T}"/> に持ち、未登録なら <see cref="OperationInfo"/> の既定の登録を作ります。
	/// </summary>
	[Serializable]
	public abstract class OperationInfo<T> : StaticInstance<OperationInfo<T>>, IComparer<T>
	{
		/// <summary>
		/// 登録された情報。未登録なら既定の情報を作って登録し、既定もない型では null です。
		/// </summary>
		public static OperationInfo<T> Info
		{
			// If NewInfo returns null, ItemCore stays null and NewInfo runs again on every read.
			get { return ItemCore ?? (ItemCore = OperationInfo.NewInfo<T>()); }
		}

		public static void InformationItemSet()
		{
			if (TryMakeNewInstance)
				ItemCore = OperationInfo.NewInfo<T>();
		}

		public static void InformationItemSet<TInfo>() where TInfo : OperationInfo<T>, new()
		{
			// Replaces whatever registration is current, including one that Info created.
			ItemCore = new TInfo();
		}

		#region Type Describe
		public abstract T ConstInt(int value);
		public abstract T ConstReal(double value);
		public abstract T ConstInvalid();
		public abstract bool IsSameValue(T value, int compareValue);

		public virtual bool IsValid(T value)
		{
			// By default only null is invalid, so every value of a value type is valid.
			return null != (object)value;
		}

		public virtual bool IsParseDefined
		{
			get { return false; }
		}

		public virtual bool TryParse(string s, NumberFormat format, out T result)
		{
			// The base parser always fails and returns ConstInvalid. ParseCore calls TryParse only
			// when IsParseDefined is true.
			result = ConstInvalid();
			return false;
		}

		public virtual string ToString(T value, NumberFormat format)
		{
			return null == (object)value ? "" : value.ToString();
		}

		public virtual NumberFormat OutputFormat
		{
			get { return NumberFormats.DefaultFloat; }
		}

		public virtual NumberFormat InputFormat
		{
			get { return OutputFormat; }
		}

		/// <summary>
		/// 解析できない文字列は invalidValue になります。
		/// </summary>
		public T ToValue(string text, T invalidValue, NumberFormat format)
		{
			T ret;
			// A null format means InputFormat, which by default is OutputFormat.
			return TryParse(text, format ?? InputFormat, out ret) ? ret : invalidValue;
		}

		public virtual int Compare(T x, T y)
		{
			// Ordering must come from the subclass. The comparisons in Func<T> and Method.Calls<T>
			// both reach this method.
			throw Checker.NotSupported(2, typeof(T).Name + " has no order");
		}
		#endregion

		#region Arithmetic
		// 演算は初めて読まれたときに作ります。INumeric<T> の型はそのメソッドを、ほかの型は演算子を使い、
		// どちらもなければ null です。
		[NonSerialized]
		private Dictionary<string, Delegate> _functions;

		public Func<T, T, T> Add { get { return Binary(nameof(Add), Expression.Add, (a, b) => a.Add(b)); } }
		/// <summary>
		/// For INumeric types, Subtract is a + (−b) and Divide is a · (1/b), so 6 / 3 is computed
		/// as 6 · (1/3).
		/// </summary>
		public Func<T, T, T> Subtract { get { return Binary(nameof(Subtract), Expression.Subtract, (a, b) => a.Add(((Numerics.INumeric<T>)b).ToMinus())); } }
		public Func<T, T, T> Multiply { get { return Binary(nameof(Multiply), Expression.Multiply, (a, b) => a.Multiply(b)); } }
		public Func<T, T, T> Divide { get { return Binary(nameof(Divide), Expression.Divide, (a, b) => a.Multiply(((Numerics.INumeric<T>)b).ToInverse())); } }
		public Func<T, T> Negate { get { return Unary(nameof(Negate), x => Expression.Negate(x), a => a.ToMinus()); } }
		public Func<T, T, T> Power { get { return Function2(nameof(Power), "Pow"); } }
		public Func<T, T, T> Log { get { return Function2(nameof(Log), "Log"); } }
		public Func<T, T> Sqrt { get { return Function(nameof(Sqrt), "Sqrt"); } }
		public Func<T, T> Exp { get { return Function(nameof(Exp), "Exp"); } }
		public Func<T, T> Ln { get { return Function(nameof(Ln), "Log"); } }
		public Func<T, T> Sin { get { return Function(nameof(Sin), "Sin"); } }
		public Func<T, T> Cos { get { return Function(nameof(Cos), "Cos"); } }
		public Func<T, T> Tan { get { return Function(nameof(Tan), "Tan"); } }
		public Func<T, T> Asin { get { return Function(nameof(Asin), "Asin"); } }
		public Func<T, T> Acos { get { return Function(nameof(Acos), "Acos"); } }
		public Func<T, T> Atan { get { return Function(nameof(Atan), "Atan"); } }
		public Func<T, T> Sinh { get { return Function(nameof(Sinh), "Sinh"); } }
		public Func<T, T> Cosh { get { return Function(nameof(Cosh), "Cosh"); } }
		public Func<T, T> Tanh { get { return Function(nameof(Tanh), "Tanh"); } }

		private TDelegate Cashed<TDelegate>(string name, Func<TDelegate> make) where TDelegate : class
		{
			// The dictionary is created lazily because the field is not serialized and is null
			// again after deserialization.
			var functions = _functions ?? (_functions = new Dictionary<string, Delegate>());
			Delegate ret;
			if (!functions.TryGetValue(name, out ret))
			{
				// Building fails with InvalidOperationException when T lacks the operator or
				// conversion, or with ArgumentException, which includes a null method. The null
				// result is cached too, so a failed build is not retried and the property returns
				// null.
				try { ret = make() as Delegate; }
				catch (InvalidOperationException) { ret = null; }
				catch (ArgumentException) { ret = null; }
				functions[name] = ret;
			}
			return ret as TDelegate;
		}

		private static bool IsNumeric
		{
			get { return typeof(Numerics.INumeric<T>).IsAssignableFrom(typeof(T)); }
		}

		private Func<T, T, T> Binary(string name, Func<Expression, Expression, BinaryExpression> make, Func<Numerics.INumeric<T>, T, T> numeric)
		{
			return Cashed(name, () =>
			{
				// For INumeric types the interface methods are used and nothing is compiled.
				if (IsNumeric)
					return new Func<T, T, T>((a, b) => numeric((Numerics.INumeric<T>)a, b));
				var x = Expression.Parameter(typeof(T));
				var y = Expression.Parameter(typeof(T));
				// Otherwise the operator is compiled from an expression tree, for example plain
				// int addition when T is int.
				return Expression.Lambda<Func<T, T, T>>(make(x, y), x, y).Compile();
			});
		}

		private Func<T, T> Unary(string name, Func<Expression, UnaryExpression> make, Func<Numerics.INumeric<T>, T> numeric)
		{
			return Cashed(name, () =>
			{
				if (IsNumeric)
					return new Func<T, T>(a => numeric((Numerics.INumeric<T>)a));
				var x = Expression.Parameter(typeof(T));
				return Expression.Lambda<Func<T, T>>(make(x), x).Compile();
			});
		}

		/// <summary>
		/// T に同じ名前の引数なしのメソッド (Formula の Sqrt、Complex の Ln など) があればそれを、なければ
		/// double に変換して Math のメソッドを使います。
		/// </summary>
		private Func<T, T> Function(string name, string mathName)
		{
			return Cashed(name, () =>
			{
				var x = Expression.Parameter(typeof(T));
				var own = typeof(T).GetMethod(name, Type.EmptyTypes);
				// An own method counts only if it is public, non-static, parameterless and returns
				// T. Otherwise the value goes through double, so for T = int, Sqrt(10) is
				// (int)Math.Sqrt(10.0), truncated to 3.
				var body = null != own && own.ReturnType == typeof(T) && !own.IsStatic
					? (Expression)Expression.Call(x, own)
					: Expression.Convert(Expression.Call(typeof(Math).GetMethod(mathName, new[] { typeof(double) }), Expression.Convert(x, typeof(double))), typeof(T));
				return Expression.Lambda<Func<T, T>>(body, x).Compile();
			});
		}

		private Func<T, T, T> Function2(string name, string mathName)
		{
			return Cashed(name, () =>
			{
				var x = Expression.Parameter(typeof(T));
				var y = Expression.Parameter(typeof(T));
				var own = typeof(T).GetMethod(name, new[] { typeof(T) });
				// The same rule applies with one T argument. For T = int, Power(2, 10) is
				// (int)Math.Pow(2.0, 10.0) = 1024, and Log uses Math.Log(x, newBase).
				var body = null != own && own.ReturnType == typeof(T) && !own.IsStatic
					? (Expression)Expression.Call(x, own, y)
					: Expression.Convert(Expression.Call(typeof(Math).GetMethod(mathName, new[] { typeof(double), typeof(double) }), Expression.Convert(x, typeof(double)), Expression.Convert(y, typeof(double))), typeof(T));
				return Expression.Lambda<Func<T, T, T>>(body, x, y).Compile();
			});
		}
		#endregion
	}
}
