/*
 * Holds one explanatory or target column as a per-row cached value for model evaluation. A caller
 * moves each cache to a row with SetIndex and then reads Value, which passes the stored raw entry
 * through a transform that the column's usage flags fix at construction. The public MakeDataValue
 * picks the column matching a head, attaches the first delay parameter that applies to it, and
 * builds a subclass: an array-backed reader when the vector exposes its base array, and a lagged,
 * interpolating reader for double columns with a delay. Distinct drops duplicates by usage and
 * head equality. Matching finds a cache by name, then by implementation base name, then by
 * castable type and usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Data;


namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// The subclasses below are private and are created only by the MakeDataValue factories.
    /// </summary>
    abstract class ModelValueCashed : DataHeadCore, IDataHead
    {
        internal ModelValueCashed()
            : base()
        { }

        /// <summary>
        /// Loads the entry for row index into the cache. Only the delayed subclasses read the group
        /// arguments; they keep the lag inside the group that starts at groupStart and spans
        /// groupCount rows, and the defaults leave the upper bound open.
        /// </summary>
        public abstract void SetIndex(int index, int groupStart = 0, int groupCount = Int32.MaxValue);

        public abstract int DataCount { get; }

        public abstract ParameterUsage Usage { get; }

        public abstract IDataVector DataVector();

        #region 実装部分

        /// <summary>
        /// Equality used by Distinct: two caches match when their usage flags and heads are equal,
        /// so one column cached under two usages stays as two entries.
        /// </summary>
        private class Comparer : IEqualityComparer<ModelValueCashed>
        {
            #region IEqualityComparer<ModelValueCashed> メンバ

            public bool Equals(ModelValueCashed x, ModelValueCashed y)
            {
                var result = x.Usage == y.Usage && DataHead.Equals(x, y);
                return result;
            }

            public int GetHashCode(ModelValueCashed obj)
            {
                var result = obj.Usage.GetHashCode() ^ obj.GetHashCode();
                return result;
            }

            #endregion
        }

        /// <summary>
        /// Reads entries through the IDataVector indexer and ignores the group arguments of
        /// SetIndex.
        /// </summary>
        private class ModelValueVectorCashed<T> :
            ModelValueCashed,
            IDataValue<T>, IIOValue<T>
        {
            public IDataVector<T> Data
            {
                get { return this._data; }
            }

            /// <summary>
            /// For the error usages, decides whether a stored entry counts as a real value.
            /// </summary>
            protected static readonly Func<T, bool> __is_valid = TypeInference<T>.IsValid;
            // Read only by the error usages, so a value type with no arithmetic (text, flags) still
            // caches.
            protected static T __zero { get { return TypeInference<T>.Factory.Zero(); } }
            protected static T __one { get { return TypeInference<T>.Factory.One(); } }

            /// <summary>
            /// Raw entry of the current row, as set by SetIndex.
            /// </summary>
            private T _value = default(T);
            private readonly string _name;
            private readonly IDataVector<T> _data;
            private readonly ParameterUsage _usage;
            private readonly Func<T, T> _to_valid;

            /// <summary>
            /// Uses the head's implemented calculation as a T-to-T delegate and falls back to
            /// ReturnAs when the head has none, so plain columns pass through unchanged.
            /// </summary>
            private static Func<T, T> AsDataUsage(IDataHead head)
            {
                var calc = head.ImplementedCalculation().ToDelegate<T>() ?? TypeInference.ReturnAs<T>;
                return calc;
            }
            private Func<T, T> MakeToValid(IDataHead head, ParameterUsage usage)
            {
                // Only the error-option bits choose the transform, and every other combination
                // takes the default. With CoefficientErrorValue a valid entry reads as 0 and an
                // invalid one as 1, so the cache acts as a missing-data indicator. With
                // CoefficientWithError an invalid entry reads as 0 and a valid one goes through
                // the head's calculation.
                switch (usage & ParameterUsage.ValueErrorOption)
                {
                    case ParameterUsage.CoefficientErrorValue:
                        return value => __is_valid(value) ? __zero : __one;
                    case ParameterUsage.CoefficientWithError:
                        var calc = AsDataUsage(head);
                        return value => __is_valid(value) ? calc(value) : __zero;
                    default:
                        return AsDataUsage(head);
                }
            }

            public ModelValueVectorCashed(string name, IDataVector<T> data, ParameterUsage usage)
                : base()
            {
                this._name = name;
                this._data = data;
                this._usage = usage;
                // Built once, with the data vector as head, so every later read of Value uses this
                // same transform.
                this._to_valid = MakeToValid(data, usage);
            }

            public T Value
            {
                // The transform runs on every read, and the stored raw entry is never changed by
                // it.
                get { return this._to_valid(this._value); }
                set { this._value = value; }
            }

            /// <summary>
            /// The row is read exactly at index, and the group arguments play no part.
            /// </summary>
            public override void SetIndex(int index, int groupStart = 0, int groupCount = Int32.MaxValue)
            {
                this.Value = this._data[index];
            }

            public sealed override string Name
            {
                get { return this._name; }
            }

            public sealed override Type ValueType
            {
                get { return typeof(T); }
            }

            public sealed override int DataCount
            {
                get { return this._data.Dim; }
            }

            public sealed override ParameterUsage Usage
            {
                get { return this._usage; }
            }

            public sealed override IDataVector DataVector()
            {
                return this._data;
            }
        }

        /// <summary>
        /// Used when the vector exposes its storage as an IComposite array; SetIndex indexes that
        /// array directly instead of going through the vector indexer.
        /// </summary>
        private class ModelValueArrayCashed<T> :
            ModelValueVectorCashed<T>, IComposite<T[]>
        {
            private readonly T[] _array;

            public ModelValueArrayCashed(string name, T[] array, IDataVector<T> data, ParameterUsage usage)
                : base(name, data, usage)
            {
                this._array = array;
            }

            public T[] Base
            {
                get { return _array; }
            }

            public override void SetIndex(int index, int groupStart = 0, int groupCount = Int32.MaxValue)
            {
                this.Value = this._array[index];
            }
        }

        #endregion

        /// <summary>
        /// Picks the array-backed cache when data implements IComposite&lt;T[]&gt; and yields a
        /// non-null Base, and the vector-backed cache otherwise; both report Name, DataCount and
        /// Usage the same way.
        /// </summary>
        private static ModelValueCashed MakeDataValue<T>(string name, IDataVector<T> data, ParameterUsage usage)
        {
            Checker.ArgumentNotNull(data, 1);

            var result = data.Cash()
                .IfIs<IComposite<T[]>, T[]>(arrayed => arrayed.Base, null)
                .Cash()
                .IfNotNull(
                    array => new ModelValueArrayCashed<T>(name, array, data, usage) as ModelValueVectorCashed<T>,
                    () => new ModelValueVectorCashed<T>(name, data, usage));

            return result;
        }

        private static ModelValueCashed MakeDataValue(string name, IDataVector<double> data, IModelParameterValue<double> delay, ParameterUsage usage)
        {
            Checker.ArgumentNotNull(data, 1);

            // With no delay parameter, a double column is cached like any other type.
            if (delay == null) return MakeDataValue<double>(name, data, usage);

            // Makes the same array-or-vector choice as the generic factory, but with subclasses
            // that interpolate between two rows behind the current one.
            var result = data.Cash()
                .IfIs<IComposite<double[]>, double[]>(arrayed => arrayed.Base, null)
                .Cash()
                .IfNotNull(
                    array => new ModelDelayedValueArrayCashed(name, array, data, delay, usage) as ModelValueCashed,
                    () => new ModelDelayedValueVectorCashed(name, data, delay, usage));

            return result;
        }

        private static ModelValueCashed MakeDataValue(string name, IDataVector data, IModelParameterValue<double> delay, ParameterUsage usage)
        {
            Checker.ArgumentNotNull(data, 1);

            // Only a double column can be delayed. Other columns are cached by their own value type.
            var doubles = data as IDataVector<double>;
            if (doubles != null) return MakeDataValue(name, doubles, delay, usage);

            // T is taken from the first closed IDataVector<T> that the runtime type implements;
            // First throws InvalidOperationException when there is none. The delay is not passed
            // on, because only the double overload uses it.
            var type = data.GetType().GetInterfaces().First(face => face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IDataVector<>)).GetGenericArguments()[0];
            // The expression is not run here: it names the generic factory so the reflection
            // helper can call it with T bound to type and with the given name, data and usage.
            System.Linq.Expressions.Expression<Func<ModelValueCashed>> call = () => MakeDataValue<object>(null, null, usage);
            return PelsaVan.Reflection.ModuleInfo.InvokeStaticMethod(call, type, name, data, usage);
        }

        public static ModelValueCashed MakeDataValue(IDataHead head, DataHeadSet<IDataVector> candicates, IEnumerable<IModelParameter> parameterValues = null, ParameterUsage usage = ParameterUsage.None)
        {
            parameterValues = parameterValues ?? parameterValues.ToEmpty();
            // The column is the candidate that matches the head's implementation base. The delay
            // is the first double parameter flagged PhaseIndexDelay that the head implements, or
            // null, in which case no lagged reader is built.
            var result = MakeDataValue(
                head.Name, candicates.MatchOf(head.ImplementionBase()),
                parameterValues
                    .Select(param => param as IModelParameterValue<double>)
                    .Where(param => param != null && (param.Usage & ParameterUsage.PhaseIndexDelay) != 0 && head.IsImplemented(param))
                    .FirstOrDefault(),
                usage);

            return result;
        }

        public static DataHeadSet<ModelValueCashed> Distinct(IEnumerable<ModelValueCashed> cashValues)
        {
            var result = cashValues
                .Where()
                .Distinct(new Comparer())
                .ToDataHeadSet();

            return result;
        }

        public static ModelValueCashed Matching(DataHeadSet<ModelValueCashed> cashValues, IDataHead head, ParameterUsage usage = ParameterUsage.None)
        {
            Checker.ArgumentNotNull(cashValues, 1);
            Checker.ArgumentNotNull(head, 1);

            // The filter is deferred, so each pass below enumerates it again; every pass requires
            // the exact ValueType of head and skips null entries.
            var candicates = cashValues.Where(value => value != null && value.ValueType == head.ValueType);

            // First pass: an exact name match, whatever the usage.
            foreach (var candicate in candicates)
            {
                if (candicate.Name == head.Name)
                {
                    return candicate;
                }
            }

            // Second pass: the same implementation base name, also whatever the usage.
            foreach (var candicate in candicates)
            {
                if (candicate.ImplementionBaseName() == head.ImplementionBaseName())
                {
                    return candicate;
                }
            }

            // The last resort widens the type check to up- and down-castable types but now
            // requires Usage to equal the usage argument; whatever MatchOf gives back is returned
            // as it is.
            var result = cashValues.MatchOf(head, TypeMatchingOptions.UpCastable | TypeMatchingOptions.DownCastable, value => value.Usage == usage);

            return result;
        }

        /// <summary>
        /// Lagged reader for double columns. The lag is the absolute value of the delay parameter,
        /// read at every SetIndex so it may change between rows, and a fractional lag is linearly
        /// interpolated between two neighbouring rows.
        /// </summary>
        private class ModelDelayedValueVectorCashed : ModelValueVectorCashed<double>
        {
            private readonly IModelParameterValue<double> _delay;

            public ModelDelayedValueVectorCashed(string name, IDataVector<double> data, IModelParameterValue<double> delayedIndex, ParameterUsage usage)
                : base(name, data, usage)
            {
                this._delay = delayedIndex;
            }

            public sealed override void SetIndex(int index, int groupStart = 0, int groupCount = Int32.MaxValue)
            {
                var delay_abs = Math.Abs(this._delay.Value);
                // Position within the group, minus the whole part of the lag.
                var index2 = index - groupStart - (int)Math.Floor(delay_abs);
                // Clamped within the group to 1..groupCount-1, so index2 - 1 stays inside the
                // group.
                index2 = Math.Min(groupCount - 1, index2.LimitMin(1));
                index2 += groupStart;

                // The fractional weight is derived from the clamped index. For example, index 10,
                // groupStart 0 and delay 2.3 give index2 8 and weight 0.3, so Value = 0.3 * D[7] +
                // 0.7 * D[8], the value at position 7.7. After clamping, the weight can fall
                // outside 0..1.
                delay_abs -= index - index2;
                this.Value = delay_abs * Data[index2 - 1] + (1 - delay_abs) * Data[index2];
            }
        }

        /// <summary>
        /// Uses the same lag arithmetic as ModelDelayedValueVectorCashed but reads Base directly.
        /// </summary>
        private class ModelDelayedValueArrayCashed : ModelValueArrayCashed<double>
        {
            private readonly IModelParameterValue<double> _delay;

            public ModelDelayedValueArrayCashed(string name, double[] array, IDataVector<double> data, IModelParameterValue<double> delayedIndex, ParameterUsage usage)
                : base(name, array, data, usage)
            {
                this._delay = delayedIndex;
            }

            public sealed override void SetIndex(int index, int groupStart = 0, int groupCount = Int32.MaxValue)
            {
                var delay_abs = Math.Abs(this._delay.Value);
                var index2 = index - groupStart - (int)Math.Floor(delay_abs);
                index2 = Math.Min(groupCount - 1, index2.LimitMin(1));
                index2 += groupStart;

                // For example, index 105, groupStart 100 and delay 1.5 give index2 4, or 104 after
                // the shift, and weight 0.5, so Value = 0.5 * Base[103] + 0.5 * Base[104].
                delay_abs -= index - index2;
                this.Value = delay_abs * this.Base[index2 - 1] + (1 - delay_abs) * this.Base[index2];
            }
        }
    }
}
