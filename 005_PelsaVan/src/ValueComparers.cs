/*
 * Builds value comparers and converters. Comparers can be made from an expression, a delegate or a
 * code string, each turned into a serializable function where possible. When no input is given,
 * the factory methods use the default comparison for T. When serialization fails, they fall back
 * to a plain delegate if one was passed. SerializableTypes lists the closed generic comparer types
 * made for a set of types. The converter classes hold one function for each direction, either as
 * delegates or as serializable functions.
 */
using PelsaVan.Reflection;
using PelsaVan.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PelsaVan
{
	public static partial class ValueComparers
	{
		/// <summary>
		/// Hides object's static Equals behind this class's name and from IntelliSense; it just
		/// forwards the call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		/// <summary>
		/// Closes each comparer template over the given types. Each type gets one comparer and one
		/// equality comparer. Each pair from ZipPairs gets eight types: two two-argument comparers,
		/// four combined comparers that cover both key/value orders of KeyValuePair and both
		/// selector orders, and two equality comparers.
		/// </summary>
		public static IEnumerable<Type> SerializableTypes(params Type[] typeList)
		{
			return Enumerable2.Where(Enumerable.Concat(Enumerable.Concat(Enumerable.Concat(
				typeList.Select(tt => typeof(ValueComparerSerializable<object>).ChangeGenerics(tt)),
				typeList.Select(tt => typeof(ValueEqualityComparerSerializable<object>).ChangeGenerics(tt))),
				typeList.ZipPairs((t1, t2) => new[]
				{
					typeof(ValueComparerSerializable<object, object>).ChangeGenerics(t1, t2),
					typeof(ValueComparerSerializable<object, object>).ChangeGenerics(t2, t1),
					typeof(ValueComparerSerializableCombined<object, object, object>).ChangeGenerics(typeof(KeyValuePair<object, object>).ChangeGenerics(t1, t2), t1, t2),
					typeof(ValueComparerSerializableCombined<object, object, object>).ChangeGenerics(typeof(KeyValuePair<object, object>).ChangeGenerics(t1, t2), t2, t1),
					typeof(ValueComparerSerializableCombined<object, object, object>).ChangeGenerics(typeof(KeyValuePair<object, object>).ChangeGenerics(t2, t1), t1, t2),
					typeof(ValueComparerSerializableCombined<object, object, object>).ChangeGenerics(typeof(KeyValuePair<object, object>).ChangeGenerics(t2, t1), t2, t1)
				}).SelectMany()),
				typeList.ZipPairs((t1, t2) => new[] {
					typeof(ValueEqualityComparerSerializable<object, object>).ChangeGenerics(t1, t2),
					typeof(ValueEqualityComparerSerializable<object, object>).ChangeGenerics(t2, t1)
				}).SelectMany()));
		}

		/// <summary>
		/// One shared instance backs DefaultStringComparer.
		/// </summary>
		private static readonly StringPhraseComparer _default = new StringPhraseComparer(StringCompareOptions.VALUEDEFAULT);

		public static StringComparer DefaultStringComparer
		{
			get { return _default; }
		}

		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="ArgumentException"/>
		public static IComparer<T> Comparer<T, T1, T2>(IComparer<T1> comparer1, IComparer<T2> comparer2,
			System.Linq.Expressions.Expression<Func<T, T1>> expressionSelector1 = null, Func<T, T1> comparisonSelector1 = null, string codeSelector1 = null,
			System.Linq.Expressions.Expression<Func<T, T2>> expressionSelector2 = null, Func<T, T2> comparisonSelector2 = null, string codeSelector2 = null)
		{
			Checker.ArgumentNotNull(comparer1, 1, null);
			Checker.ArgumentNotNull(comparer2, 1, null);
			// Each selector can come as an expression, a delegate or code. From makes one
			// serializable function from whichever is given and also writes to the delegate
			// parameter.
			var selector1 = PelsaVan.Runtime.Serialization.SerializableFunction.From(out comparisonSelector1, expressionSelector1, comparisonSelector1, codeSelector1);
			var selector2 = PelsaVan.Runtime.Serialization.SerializableFunction.From(out comparisonSelector2, expressionSelector2, comparisonSelector2, codeSelector2);
			var result = new ValueComparerSerializableCombined<T, T1, T2>(comparer1, comparer2, selector1, selector2);
			return result;
		}

		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="ArgumentException"/>
		public static IComparer<T> Comparer<T>(System.Linq.Expressions.Expression<Comparison<T>> expression = null, Comparison<T> comparison = null, string code = null)
		{
			// With no input at all, the comparer wraps the static default comparison for T.
			if (null == expression && null == comparison && null == code)
			{
				var result = new ValueComparerSerializable<T>(PelsaVan.Runtime.Serialization.SerializableFunction.FromStaticMethod(ValueComparers.Comparison<T>()));
				return result;
			}
			// If the serializable route throws, a delegate still held in comparison becomes the
			// comparer through ToComparer. Otherwise the exception propagates. That delegate is
			// whatever From left in its out argument, which starts as the caller's value.
			try
			{
				var comparer = PelsaVan.Runtime.Serialization.SerializableFunction.From(out comparison, expression, comparison, code);
				return new ValueComparerSerializable<T>(comparer);
			}
			catch (Exception e)
			{
				if (null == comparison) { throw e; }
			}
			return comparison.ToComparer();
		}

		/// <exception cref="ArgumentNullException"/>
		/// <exception cref="ArgumentException"/>
		public static IEqualityComparer<T> EqualityComparer<T>(System.Linq.Expressions.Expression<EqualityComparison<T>> expression = null, EqualityComparison<T> comparison = null, string code = null)
		{
			// Follows the same order as Comparer<T>: with no input, the static default equality
			// comparison; otherwise a serializable attempt first, with a fallback to the delegate.
			if (null == expression && null == comparison && null == code)
			{
				var result = new ValueEqualityComparerSerializable<T>(PelsaVan.Runtime.Serialization.SerializableFunction.FromStaticMethod(ValueComparers.EqualityComparison<T>()));
				return result;
			}
			try
			{
				var comparer = PelsaVan.Runtime.Serialization.SerializableFunction.From(out comparison, expression, comparison, code);
				return new ValueEqualityComparerSerializable<T>(comparer);
			}
			catch (Exception e)
			{
				if (null == comparison) { throw e; }
			}
			return comparison.ToComparer();
		}
	}
}

namespace PelsaVan
{
	/// <summary>
	/// Only forwards the format and the invalid value to its serializable base.
	/// </summary>
	[Serializable]
	class StringConverterFormat<T> : StringConverterFormatSerializable<T>
	{
		internal StringConverterFormat(NumberFormatEditable format, T invalidValue)
			: base(format, invalidValue)
		{ }
	}
	/// <summary>
	/// Converts in both directions with two plain delegates: Form1 maps T1 to T2 and From2 maps T2
	/// to T1.
	/// </summary>
	class ValueConverterDelegate<T1, T2> : ValueConverterCore<T1, T2>
	{
		internal readonly Func<T1, T2> _from_1;
		internal readonly Func<T2, T1> _from_2;
		internal ValueConverterDelegate(Func<T1, T2> from1, Func<T2, T1> from2)
		{
			// Both directions are required; a null delegate throws here rather than at conversion
			// time.
			Checker.ArgumentNotNull(from1, 1, null);
			Checker.ArgumentNotNull(from2, 1, null);
			_from_1 = from1;
			_from_2 = from2;
		}
		protected override Func<T1, T2> Form1
		{
			get { return _from_1; }
		}
		protected override Func<T2, T1> From2
		{
			get { return _from_2; }
		}
	}

	/// <summary>
	/// Same as the delegate converter, except that each direction is held as a SerializableFunction
	/// so the converter can be serialized.
	/// </summary>
	[Serializable]
	class ValueConverterSerializable<T1, T2> : ValueConverterCore<T1, T2>
	{
		internal readonly PelsaVan.Runtime.Serialization.SerializableFunction<Func<T1, T2>> _from_1;
		internal readonly PelsaVan.Runtime.Serialization.SerializableFunction<Func<T2, T1>> _from_2;
		internal ValueConverterSerializable(PelsaVan.Runtime.Serialization.SerializableFunction<Func<T1, T2>> from1, PelsaVan.Runtime.Serialization.SerializableFunction<Func<T2, T1>> from2)
		{
			Checker.ArgumentNotNull(from1, 1, null);
			Checker.ArgumentNotNull(from2, 1, null);
			_from_1 = from1;
			_from_2 = from2;
		}
		protected override Func<T1, T2> Form1
		{
			// Each read converts the Invoke method group into a new delegate bound to the stored
			// function.
			get { return _from_1.Invoke;}
		}
		protected override Func<T2, T1> From2
		{
			get { return _from_2.Invoke; }
		}
	}
}
