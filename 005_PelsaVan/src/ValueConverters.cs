/*
 * Factory helpers that build converters: identity converters, two-way converters from expressions,
 * delegates or code strings, and string converters based on OperationInfo and number formats.
 * StringConverter fills missing directions with defaults and then defers to Converter, which
 * prefers serializable function wrappers and falls back to plain delegates.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using PelsaVan.Text;
using PelsaVan.Reflection;
using PelsaVan.Runtime.Serialization;

namespace PelsaVan
{
	using static TypeInference;

	public static class ValueConverters {
		[EditorBrowsable(EditorBrowsableState.Never)] public static new bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		[EditorBrowsable(EditorBrowsableState.Never)] public static new bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }
		/// <summary>
		/// Yields ValueConverterSerializable types for each pair from ZipPairs and each identity
		/// pairing, plus StringConverterFormatSerializable for each serializable type, then passes
		/// the sequence through Enumerable2.Where.
		/// </summary>
		public static IEnumerable<Type> SerializableTypes(params Type[] convertTypeList) {
			var standard = Enumerable2.ZipPairs(convertTypeList, (t1, t2) => typeof(ValueConverterSerializable<,>).ChangeGenerics(t1, t2))  // conv types
				.Concat(convertTypeList.Select(tt => typeof(ValueConverterSerializable<,>).ChangeGenerics(tt, tt)))            // non conv type
				.Concat(convertTypeList.Where(tt => tt.IsSerializable).Select(tt => typeof(StringConverterFormatSerializable<>).ChangeGenerics(tt)));
			return Enumerable2.Where(standard);
		}

		public static IValueConverter<T,T> NonConverter<T>() { return new ValueNonConverter<T>(); }
		
		/// <summary>
		/// Each direction may be given as an expression, a delegate or a code string;
		/// SerializableFunction.From also writes the delegate back through its out parameter.
		/// </summary>
		public static IValueConverter<T1, T2> Converter<T1, T2>(Expression<Func<T1, T2>> expressionFrom1 = null, Func<T1, T2> from1 = null, string codeFrom1 = null,
																Expression<Func<T2, T1>> expressionFrom2 = null, Func<T2, T1> from2 = null, string codeFrom2 = null) {
			Exception ex = null;
			SerializableFunction<Func<T1, T2>> x1 = null;
			SerializableFunction<Func<T2, T1>> x2 = null;
			// Failures are caught so the delegate fallback below can still be tried; if both fail,
			// the second exception is the one rethrown.
			try { x1 = SerializableFunction.From(out from1, expressionFrom1, from1, codeFrom1); } catch (Exception e) { ex = e; }
			try { x2 = SerializableFunction.From(out from2, expressionFrom2, from2, codeFrom2); } catch (Exception e) { ex = e; }
			if (x1 != null && x2 != null) { return new ValueConverterSerializable<T1, T2>(x1, x2); }
			// Reached when either wrapper is missing; the delegates as left by From then build a
			// non-serializable converter.
			if (from1 != null && from2 != null) { return new ValueConverterDelegate<T1, T2>(from1, from2); }
			throw (ex ?? new ArgumentException());
		}

		public static IValueConverter<string,T> StringConverter<T>(	Expression<Func<string, T>> expressionFromText = null, Func<string, T> fromText = null, string codeFromText = null, 
																	Expression<Func<T, string>> expressionFromItem = null, Func<T, string> fromItem = null, string codeFromItem = null, T defaultValue = default(T)) {
			// For T equal to string the identity converter is returned and every other argument is
			// ignored.
			if (typeof(T) == typeof(string)) { return NonConverter<string>() as IValueConverter<string,T>; }
			// With no text-parsing input at all, a type that has OperationInfo gets the
			// format-based converter using its output format.
			if (null == expressionFromText && null == fromText && null == codeFromText) {	// no info
				var info = OperationInfo<T>.Info;	// try get converter by OperationInfo
				if (null != info) { return StringConverter<T>(new NumberFormatEditable(info.OutputFormat)); }
			}
			// Without a parsing delegate or code, parsing defaults to returning defaultValue for
			// every input.
			if (null == fromText && null == codeFromText) expressionFromText = expressionFromText ?? (_ => defaultValue);	// default return initial value
			if (typeof(T).IsValueType && null == fromItem && null == codeFromItem) {
				expressionFromItem = expressionFromItem ?? (obj => obj.ToString());	// default ToString
			}
			// A still-null formatting delegate becomes ToStringFunc, so the delegate fallback in
			// Converter has a formatting direction.
			fromItem = fromItem ?? ToStringFunc<T>();
			return Converter(expressionFromText, fromText, codeFromText, expressionFromItem, fromItem, codeFromItem);
		}


		public static IValueConverter<string, T> StringConverter<T>(NumberFormat format, Func<T> invalidGetter = null) {
			// A non-editable format is copied into an editable one; the invalid value defaults to
			// OperationInfo.ConstInvalid and is read once.
			var ob = format as NumberFormatEditable ?? NumberFormatOptions.ToEditableCopy(format);
			invalidGetter = invalidGetter ?? OperationInfo.ConstInvalid<T>;

			return typeof(T).IsSerializable ? (IValueConverter<string, T>)new StringConverterFormatSerializable<T>(ob, invalidGetter()) : new StringConverterFormat<T>(ob, invalidGetter());
		}

		/// <summary>
		/// Prefers OperationInfo formatting with its output format; otherwise value types use
		/// ToString, and a null reference value becomes an empty string.
		/// </summary>
		public static Func<T,string> ToStringFunc<T>() {
			var info = OperationInfo<T>.Info;
			if (null != info) { return delegate(T value) { return info.ToString(value, info.OutputFormat); }; }
			if (typeof(T).IsValueType) { return delegate(T value) { return value.ToString(); }; }
			else { return delegate(T value) { return null == value ? "" : value.ToString(); }; }
		}


		/// <summary>
		/// When S and T are the same type, each null target is filled with the source expression
		/// cast through ReturnAs; otherwise both refs stay unchanged.
		/// </summary>
		private static void CastCheck<S, T>(Expression<Func<string, S>> fromText, ref Expression<Func<string, T>> fromTextCasted, Expression<Func<S, string>> toText, ref Expression<Func<T, string>> toTextCasted) {
			if (typeof(S) == typeof(T)) {
				fromTextCasted = fromTextCasted ?? (Expression<Func<string, T>>)ReturnAs<LambdaExpression>(fromText);
				toTextCasted = toTextCasted ?? (Expression<Func<T, string>>)ReturnAs<LambdaExpression>(toText);
			}
		}

	}
}
