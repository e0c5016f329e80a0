/*
 * Provides extension methods that chain, reverse and apply value converters, and that build,
 * convert and project comparers and equality comparers. Converter chains are built by Combine,
 * which uses Switch to flip any converter whose type parameters run the wrong way for the chain.
 * Compound comparers for key/value pairs and tuples are made by handing two comparers and two
 * selectors to ValueComparers.Comparer; three- and four-element tuples nest or join these pairs.
 * The Select methods first try to keep a serializable comparer serializable and otherwise wrap a
 * plain delegate that projects both arguments before comparing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using PelsaVan.Runtime.Serialization;
using System.ComponentModel;

namespace PelsaVan
{
    public static class ValueConvertingExtensions
    {
        #region Equals Reference
        /// <summary>
        /// The new modifier hides the static Equals and ReferenceEquals that object supplies, and
        /// EditorBrowsable Never keeps them out of completion lists; both simply forward to
        /// object's versions.
        /// </summary>
        [EditorBrowsable (EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        } 
        #endregion

        #region Combine
        /// <summary>
        /// Each overload yields a T1 to T2 chain through TM; the later overloads accept one or both
        /// converters declared in the reverse direction and flip them with Switch before combining.
        /// </summary>
        public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<T1, TM> m1, IValueConverter<TM, T2> m2)
        {
            return new ValueConverterCombined<T1, TM, T2>(m1, m2);
        }
        public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<T1, TM> m1, IValueConverter<T2, TM> m2)
        {
            return new ValueConverterCombined<T1, TM, T2>(m1, m2.Switch<TM, T2>());
        }
        public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<TM, T1> m1, IValueConverter<TM, T2> m2)
        {
            return new ValueConverterCombined<T1, TM, T2>(m1.Switch<T1, TM>(), m2);
        }
        public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<TM, T1> m1, IValueConverter<T2, TM> m2)
        {
            return new ValueConverterCombined<T1, TM, T2>(m1.Switch<T1, TM>(), m2.Switch<TM, T2>());
        } 
        #endregion

        #region Column
        /// <summary>
        /// Gives a converter for the opposite direction. Known converter kinds are rebuilt with
        /// their two stored functions swapped; any other converter is wrapped around its own
        /// Convert method group.
        /// </summary>
        public static IValueConverter<T1, T2> Switch<T1, T2>(this IValueConverter<T2, T1> original)
        {

            Checker.NotNull(original);

            switch (original)
            {
                // The serializable kind is rebuilt as a serializable converter so its stored
                // functions keep that form.
                case ValueConverterSerializable<T2, T1> cast: return ((IValueConverter<T1, T2>)new ValueConverterSerializable<T1, T2>(cast._from_2, cast._from_1)).ReturnAs<IValueConverter<T1, T2>>();
                case ValueConverterDelegate<T2, T1> cast: return new ValueConverterDelegate<T1, T2>(cast._from_2, cast._from_1);
                // The method group original.Convert is passed twice, and C# resolves it separately
                // against each constructor parameter's delegate type, so each slot binds to the
                // Convert overload for that direction.
                default: return new ValueConverterDelegate<T1, T2>(original.Convert, original.Convert);
            }
        }
        #endregion

        #region Null
        /// <summary>
        /// Feeds a null string through the converter to get the value it maps null text to.
        /// </summary>
        internal static T Null<T>(this IValueConverter<string, T> converter)
        {
            var result = converter.Convert(null);
            return result;
        }

        /// <summary>
        /// FromValue and ToValue pick the Convert overload by the static type of the argument, T or
        /// string, so the same converter serves both directions.
        /// </summary>
        public static string FromValue<T>(this IValueConverter<string, T> converter, T value)
        {
            return converter.Convert(value);
        }

        public static T ToValue<T>(this IValueConverter<string, T> converter, string text)
        {
            return converter.Convert(text);
        }
        #endregion

        #region from Comparer
        /// <summary>
        /// Both selectors are identity functions, so each comparer receives the whole item rather
        /// than a part of it.
        /// </summary>
        public static IComparer<T> Combine<T>(this IComparer<T> comparer1, IComparer<T> comparer2)
        {
            var result = ValueComparers.Comparer<T, T, T>(comparer1, comparer2,
                selector1: TypeInference.ReturnAs<T>,
                selector2: TypeInference.ReturnAs<T>
                );
            return result;
        }

        #region WithValue
        /// <summary>
        /// Because extension methods are static calls, a null receiver is allowed; it is replaced
        /// below by the default comparer for TKey, just as a null value comparer is for TValue.
        /// </summary>
        public static IComparer<KeyValuePair<TKey, TValue>> WithValue<TKey, TValue>(
            this IComparer<TKey> comparerKey,
            IComparer<TValue> comparerValue = null)
        {
            comparerKey = comparerKey ?? ValueComparers.Comparer<TKey>();
            comparerValue = comparerValue ?? ValueComparers.Comparer<TValue>();
            // The key comparer and key selector are passed first and the value ones second;
            // WithKey passes them in the reverse order.
            var result = ValueComparers.Comparer<KeyValuePair<TKey, TValue>, TKey, TValue>(comparerKey, comparerValue,
                selector1: OperationInfoConverter.KeyGetter,
                selector2: OperationInfoConverter.ValueGetter
                );
            return result;
        }

        public static IComparer<KeyValuePair<TKey, TValue>> WithKey<TKey, TValue>(
            this IComparer<TValue> comparerValue,
            IComparer<TKey> comparerKey = null)
        {
            comparerKey = comparerKey ?? ValueComparers.Comparer<TKey>();
            comparerValue = comparerValue ?? ValueComparers.Comparer<TValue>();
            // Same construction as WithValue with the roles swapped: the value comparer and value
            // selector go in the first slot and the key ones in the second.
            var result = ValueComparers.Comparer<KeyValuePair<TKey, TValue>, TValue, TKey>(comparerValue, comparerKey,
                selector1: OperationInfoConverter.ValueGetter,
                selector2: OperationInfoConverter.KeyGetter
                );
            return result;
        } 
        #endregion

        #region Tuple
        public static IComparer<Tuple<T1, T2>> With<T1, T2>(
            this IComparer<T1> comparer1,
            IComparer<T2> comparer2 = null)

        {
            // Null comparers, including a null receiver, fall back to the default comparer for
            // their element type.
            comparer1 = comparer1 ?? ValueComparers.Comparer<T1>();
            comparer2 = comparer2 ?? ValueComparers.Comparer<T2>();
            var result = ValueComparers.Comparer<Tuple<T1, T2>, T1, T2>(comparer1, comparer2,
                selector1: OperationInfoConverter.Item1Getter,
                selector2: OperationInfoConverter.Item2Getter
                );
            return result;
        }

        public static IComparer<Tuple<T1, T2, T3>> With<T1, T2, T3>(
            this IComparer<T1> comparer1,
            IComparer<T2> comparer2 = null,
            IComparer<T3> comparer3 = null)

        {
            comparer1 = comparer1 ?? ValueComparers.Comparer<T1>();
            comparer2 = comparer2 ?? ValueComparers.Comparer<T2>();
            comparer3 = comparer3 ?? ValueComparers.Comparer<T3>();
            // Nested in two levels: the inner comparer handles Item1 and Item2, and the outer one
            // hands it the whole tuple through an identity selector while comparer3 receives
            // Item3.
            var result = ValueComparers.Comparer<Tuple<T1, T2, T3>, Tuple<T1, T2, T3>, T3>(ValueComparers.Comparer<Tuple<T1, T2, T3>, T1, T2>(comparer1, comparer2,
                selector1: OperationInfoConverter.Item1Getter,
                selector2: OperationInfoConverter.Item2Getter
                ), comparer3,
                selector1: TypeInference.ReturnAs<Tuple<T1, T2, T3>>,
                selector2: OperationInfoConverter.Item3Getter
            );
            return result;

        }
        public static IComparer<Tuple<T1, T2, T3, T4>> With<T1, T2, T3, T4>(
            this IComparer<T1> comparer1,
            IComparer<T2> comparer2 = null,
            IComparer<T3> comparer3 = null,
            IComparer<T4> comparer4 = null)
        {
            comparer1 = comparer1 ?? ValueComparers.Comparer<T1>();
            comparer2 = comparer2 ?? ValueComparers.Comparer<T2>();
            comparer3 = comparer3 ?? ValueComparers.Comparer<T3>();
            comparer4 = comparer4 ?? ValueComparers.Comparer<T4>();

            // Two pair comparers, Item1/Item2 and Item3/Item4, are joined through the Combine<T>
            // overload above, which passes the whole tuple to each of them.
            var result = Combine(
                ValueComparers.Comparer<Tuple<T1, T2, T3, T4>, T1, T2>(comparer1, comparer2,
                selector1: OperationInfoConverter.Item1Getter,
                selector2: OperationInfoConverter.Item2Getter
                ),
                ValueComparers.Comparer<Tuple<T1, T2, T3, T4>, T3, T4>(comparer3, comparer4,
                selector1: OperationInfoConverter.Item3Getter,
                selector2: OperationInfoConverter.Item4Getter
                ));
            return result;
        }
        #endregion
        #endregion

        #region to Comparer & EqualityComparer
        /// <summary>
        /// When the delegate was made from an IComparer&lt;T&gt; instance method, such as
        /// comparer.Compare, its Target is that comparer, which is returned as is instead of being
        /// wrapped. For a static method Target is null, the type test fails, and a new wrapper is
        /// built.
        /// </summary>
        public static IComparer<T> ToComparer<T>(this Comparison<T> comparison)
        {
            Checker.NotNull(comparison);

            if (comparison.Target is IComparer<T> comparer) return comparer;

            return new ValueComparerDelegate<T>(comparison);
        }
        /// <summary>
        /// Same Target check as above, for equality delegates.
        /// </summary>
        public static IEqualityComparer<T> ToComparer<T>(this EqualityComparison<T> comparison)
        {
            Checker.NotNull(comparison);

            if (comparison.Target is IEqualityComparer<T> comparer) return comparer;

            return new ValueEqualityComparerDelegate<T>(comparison);

        }
        public static Comparison<T> ToComparison<T>(this IComparer<T> comparer)
        {
            Checker.NotNull(comparer);

            // A ValueComparerCore exposes its Comparison, which is reused; any other comparer is
            // turned into a delegate bound to its Compare method.
            var result = TypeInference.TypeSwitch(comparer.Cash()).Case<ValueComparerCore<T>, Comparison<T>>(cash =>
            {

                return cash.Comparison;
            }).Default(() => comparer.Compare);
            return result;
        }
        public static EqualityComparison<T> ToComparison<T>(this IEqualityComparer<T> comparer)
        {

            Checker.NotNull(comparer);

            // Same as the ordering version: reuse the core's EqualityComparison, else bind to
            // comparer.Equals.
            var result = TypeInference.TypeSwitch(comparer.Cash()).Case<ValueEqualityComparerCore<T>, EqualityComparison<T>>(cash =>
            {

                return cash.Comparison;
            }).Default(() => comparer.Equals);
            return result;
        }
        /// <summary>
        /// A comparer that already implements IEqualityComparer&lt;T&gt; is returned unchanged;
        /// otherwise two items count as equal exactly when Compare gives 0.
        /// </summary>
        public static IEqualityComparer<T> ToEquality<T>(this IComparer<T> comparer)
        {
            Checker.NotNull(comparer);


            if (comparer is IEqualityComparer<T> result) return result;
            Comparison<T> comparison = comparer.Compare;
            return ValueComparers.EqualityComparer<T>((x, y) => comparison.CompareEquals(x, y));
        }
        public static IComparer<T> ToComparer<T>(this IEqualityComparer<T> comparer)
        {
            Checker.NotNull(comparer);


            // An object that also implements IComparer<T> is reused; otherwise comparison.Compare
            // binds to the Compare extension below.
            if (comparer is IComparer<T> result) return result;
            EqualityComparison<T> comparison = comparer.Equals;
            return ValueComparers.Comparer<T>((x, y) => comparison.Compare(x, y));
        }
        public static bool CompareEquals<T>(this Comparison<T> comparison, T x, T y)
        {

            // Only a result of exactly 0 means equal; any positive or negative result means
            // unequal.
            var result = comparison(x, y) == 0;
            return result;
        }
        /// <summary>
        /// Not a true ordering: equal items give 0; otherwise null sorts after non-null, then by
        /// hash code, and equal hashes fall back to 1, so Compare(x, y) and Compare(y, x) can
        /// both be positive.
        /// </summary>
        public static int Compare<T>(this EqualityComparison<T> comparison, T x, T y)
        {

            // The equality delegate is checked first, so two nulls yield 0 only if it treats them
            // as equal; otherwise a null x gives 1.
            if (comparison(x, y)) return 0;
            if (x is null) return 1;
            if (y is null) return -1;
            // The sign of the result follows the order of the hash codes.
            var result = x.GetHashCode().CompareTo(y.GetHashCode());
            if (result != 0) return result;
            // Example: two unequal items whose hash codes are both 7 reach this line and give 1 in
            // either argument order.
            return 1;
        }
        #endregion

        #region Select
        /// <summary>
        /// The comparer may be given a delegate selector, an expression or code text; the resulting
        /// comparer compares two T values by comparing their projected TCompare values.
        /// </summary>
        public static IComparer<T> Select<T, TCompare>(
            this IComparer<TCompare> comparer,
            Func<T, TCompare> selector = default,
            Expression<Func<T, TCompare>> expression = default,
            string code = default)
        {
            Checker.NotNull(comparer);

            Comparison<TCompare> source_comparison = default;
            try
            {
                var serializable = comparer as ValueComparerSerializable<TCompare>;
                if (serializable != null) source_comparison = serializable._comparison.Invoke;
                // The out argument and the plain selector argument refer to the same variable; the
                // plain value is read when the arguments are evaluated, so From receives the
                // caller's selector while it may write a new one back through the out slot.
                var serializedSelector = SerializableFunction.From(out selector, expression, selector, code);
                // When the source comparer is serializable, the result stays serializable by
                // pairing its stored comparison with the serialized selector, and no delegate
                // wrapper is built.
                if (serializable != null) return new ValueComparerSerializable<T, TCompare>(serializable._comparison, serializedSelector);

            }
            catch (Exception ex)
            {
                // If the serializable path throws, a missing selector is recovered by compiling
                // the expression; with neither available the exception is rethrown.
                selector = selector ?? expression.Cash().IfNotNull(compiled => compiled.Compile(), null);
                if (selector == null) throw ex;
            }

            Checker.ArgumentTrue(selector != null);
            // The serializable comparer's stored comparison is preferred; otherwise the comparer's
            // own Compare is used, with both arguments projected through the selector.
            return new ValueComparerDelegate<T>(Select<T, TCompare>(source_comparison ?? new Comparison<TCompare>(comparer.Compare), selector)) { };
        }
        public static IEqualityComparer<T> Select<T, TCompare>(
            this IEqualityComparer<TCompare> comparer,
            Func<T, TCompare> selector = default,
            Expression<Func<T, TCompare>> expression = default,
            string code = default)
        {
            Checker.NotNull(comparer);

            EqualityComparison<TCompare> source_comparison = default;
            try
            {
                // Mirrors the ordering Select above for equality comparers, including the
                // serializable path and the fallback compile of the expression.
                var serializable = comparer as ValueEqualityComparerSerializable<TCompare>;
                if (serializable != null) source_comparison = serializable._comparison.Invoke;
                var serializedSelector = SerializableFunction.From(out selector, expression, selector, code);
                if (serializable != null) return new ValueEqualityComparerSerializable<T, TCompare>(serializable._comparison, serializedSelector);

            }
            catch (Exception ex)
            {
                selector = selector ?? expression.Cash().IfNotNull(compiled => compiled.Compile(), null);
                if (selector == null) throw ex;
            }

            Checker.ArgumentTrue(selector != null);
            return new ValueEqualityComparerDelegate<T>(Select<T, TCompare>(source_comparison ?? new EqualityComparison<TCompare>(comparer.Equals), selector)) { };
        }

        /// <summary>
        /// Example: with selector s =&gt; s.Length and an int comparison, comparing "ab" with "xyz"
        /// compares 2 with 3.
        /// </summary>
        public static Comparison<T> Select<T, TCompare>(this Comparison<TCompare> comparison, Func<T, TCompare> selector) =>
            new Comparison<T>((T x, T y) => comparison(selector(x), selector(y)));
        public static EqualityComparison<T> Select<T, TCompare>(this EqualityComparison<TCompare> comparison, Func<T, TCompare> selector) =>
            new EqualityComparison<T>((T x, T y) => comparison(selector(x), selector(y)));
        #endregion

        #region Factories
        /// <summary>
        /// The TypeFactory argument serves only to fix T for type inference; every factory forwards
        /// to ValueComparers.
        /// </summary>
        public static Comparison<T> Comparison<T>(this TypeInference<T>.TypeFactory arg) => ValueComparers.Comparison<T>();
        public static EqualityComparison<T> EqualityComparison<T>(this TypeInference<T>.TypeFactory arg) => ValueComparers.EqualityComparison<T>();

        public static IComparer<T> Comparer<T>(this TypeInference<T>.TypeFactory arg,
            Expression<Comparison<T>> expression = null,
            Comparison<T> comparison = null,
            string code = null) => ValueComparers.Comparer(expression, comparison, code);
        public static IEqualityComparer<T> EqualityComparer<T>(this TypeInference<T>.TypeFactory arg,
            Expression<EqualityComparison<T>> expression = null,
            EqualityComparison<T> comparison = null,
            string code = null) => ValueComparers.EqualityComparer(expression, comparison, code);
        #endregion
    } 
}
