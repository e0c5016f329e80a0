/*
 * Wraps a single typed value held in the header of a data column, with optional editing, a
 * validation hook and a change event. It turns that value into a serializable Scheme snapshot that
 * can rebuild an equivalent adapter on a column. Every write goes from the Value setter to
 * SetItemCore, then CheckValidItem, then ValueChanged, so derived kinds change only the validation
 * step: the column kind asks the column, and the checked kind calls a stored delegate. Each
 * adapter kind pairs with a nested Scheme whose MakeHeader recreates that same kind, and the
 * format kind hooks ValueChanged to keep a column's number format in step.
 */
namespace PelsaVan.Data
{
    using PelsaVan;
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using PelsaVan.Reflection;
    using PelsaVan.Runtime.Serialization;
    using PelsaVan.Collections;

    public class DataHeaderAdapter<T> : DataHeaderAdapterCore, IDataValue<T>
    {
        public sealed override Type ValueType => typeof(T);
        T _value;

        readonly bool _editable;

        protected DataHeaderAdapter(string name, DataColumnCore column, T value, bool editable) : base(name, column)
        {
            _value = value;
            _editable = editable;
        }

        public T Value
        {
            get => _value;
            set
            {
                // Writes through Value are refused unless the adapter was built editable; the
                // protected SetItemCore does no such check, so derived classes can change a
                // read-only header through it.
                Checker.StateTrue(IsEditable);
                SetItemCore(value);
            }
        }
        protected void SetItemCore(T value)
        {
            // The candidate passes through CheckValidItem first, and ValueChanged fires even when
            // the candidate was refused and the old value kept, so handlers may receive an
            // unchanged value.
            _value = CheckValidItem(value, _value);
            ValueChanged?.Invoke(_value);
        }
        protected virtual T CheckValidItem(T value, T oldValue)
        {
            // Default rule: null is refused and the old value kept, e.g. with T string and old
            // value "a", setting null leaves "a"; for a non-nullable value type T the test always
            // passes.
            if (value != null) return value;
            return oldValue;
        }
        internal sealed override bool SetItemCore(DataValueAdapterCore value)
        {
            // Accepts another value adapter only when it carries the same T; the copy goes through
            // the Value setter, so the editability check and validation still apply, and any other
            // kind returns false with this header unchanged.
            if (value is DataValueAdapterCore<T> value_t)
            {
                Value = value_t.Value;
                return true;
            }
            return false;
        }

        public event Action<T> ValueChanged;

        public sealed override bool IsEditable => _editable;

        public override string ValueText
        {
            // Uses the converter's text when it gives one and otherwise the value's own ToString.
            get => OperationInfoConverter.ToStringOrNull(Value) ?? Value.ToString();
            // Text that fails to parse is ignored without error; parsed text is assigned through
            // Value, so it needs an editable header.
            set { if (OperationInfoConverter.TryParse(value, out T result)) Value = result; }
        }

        public override SchemeCore GetScheme()
        {
            // The snapshot keeps the name, current value and editability but not the column, which
            // is supplied again to MakeHeader.
            var scheme = new Scheme(Name, Value, IsEditable);
            return scheme;
        }

        /// <summary>
        /// The known types let a data contract serializer handle T, the nested Scheme types of the
        /// related adapter kinds and the stored check delegate wherever a Scheme is declared as its
        /// base type.
        /// </summary>
        [Serializable]
        [KnownType(nameof(GetKnownTypes))]
        public class Scheme : SchemeCore
        {
            protected readonly T HeaderValue;

            static IEnumerable<Type> GetKnownTypes()
            {
                yield return typeof(T);
                yield return typeof(SchemeCore);
                yield return typeof(Scheme);
                yield return typeof(DataHeaderAdapterWithColumn<T>.Scheme);
                yield return typeof(DataHeaderAdapterChecked<T>.Scheme);
                yield return typeof(DataHeaderAdapterException<T>.Scheme);
                yield return typeof(DataHeaderAdapterExceptionText<T>.Scheme);
                yield return typeof(SerializableFunction<Func<T, T, T>>);
            }
            internal Scheme(string name, T value, bool editable) : base(name, editable) => HeaderValue = value;

            public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
            {
                var adapter = new DataHeaderAdapter<T>(Name, column, HeaderValue, HeaderEditable);
                return adapter;
            }

            /// <summary>
            /// Text is the declaring adapter type's type string followed by "Scheme", with an empty
            /// prefix when there is no declaring type.
            /// </summary>
            public override string ToString() => $"{GetType().DeclaringType.Cash().IfNotNull(dec=> dec.ToTypeString(), "")}Scheme";
        }
    }
}
namespace PelsaVan.Data
{
    using PelsaVan.Reflection;
    using PelsaVan.Text;

    /// <summary>
    /// String-valued header that is always read-only, since it passes false for editable, and is
    /// named from the converted type's text plus the converter key; derived classes supply the
    /// converted values and the string converter.
    /// </summary>
    public abstract class DataHeaderAdapterConverter<TConverted> : DataHeaderAdapter<string>
    {
        public static string GetAdapterName() => $"{typeof(TConverted).ToTypeString()} {DataHead.Keys.Converter}";

        protected DataHeaderAdapterConverter(DataColumnCore column, string value) : base(GetAdapterName(), column, value, false)
        {
        }

        public abstract IDataVector<TConverted> ConvertedValues { get; }
        public abstract IValueConverter<TConverted, string> StringConverter { get; }
    }
}
namespace PelsaVan.Data
{
    using PelsaVan.Text;

    public abstract class DataHeaderAdapterFormat<T, TValue> : DataHeaderAdapter<TValue>
    {
        protected DataHeaderAdapterFormat(string name, DataColumnCore<T> column, TValue value, bool editable)
            : base(name, column, value, editable)
        {
        }

        /// <summary>
        /// Only when the column's converter is a StringConverterFormatSerializable does this apply
        /// the header value to its format at once and then subscribe, so each later change reaches
        /// the same format object; with any other converter nothing happens.
        /// </summary>
        internal sealed override void LinkConverter()
        {
            if (((DataColumnCore<T>)ColumnCore).Converter is StringConverterFormatSerializable<T> converter)
            {
                var format = converter.Format;
                SetValueFormat(format, Value);

                ValueChanged += (new_value) => SetValueFormat(format, new_value);
            }
        }

        protected abstract void SetValueFormat(NumberFormatEditable format, TValue value);
    }
}
namespace PelsaVan.Data
{
    using System;
    using PelsaVan.Runtime.Serialization;

    public class DataHeaderAdapterWithColumn<T> : DataHeaderAdapter<T>
    {
        readonly DataColumnCore<T> _column_t;

        protected DataHeaderAdapterWithColumn(string name, DataColumnCore<T> column, T value, bool editable)
            : base(name, column, value, editable)
        {
            _column_t = column;
        }
        public DataColumnCore<T> Column => _column_t;

        public sealed override string ValueText
        {
            // Text goes through the column's own converter in both directions instead of the
            // generic converter, so the header uses the same conversion as its column.
            get => _column_t.Converter.Convert(Value);
            set => Value = _column_t.Converter.Convert(value);
        }

        protected override T CheckValidItem(T value, T oldValue)
        {
            // A value the column's IsValid refuses is replaced by the old one, leaving the
            // previous header value in place.
            var newValue = _column_t.IsValid(value) ? value : oldValue;
            return newValue;
        }

        public override SchemeCore GetScheme()
        {
            var scheme = new Scheme(Name, Value, IsEditable);
            return scheme;
        }

        [Serializable]
        public new class Scheme : DataHeaderAdapter<T>.Scheme
        {
            internal Scheme(string name, T value, bool editable) : base(name, value, editable) { }

            public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
            {
                // The column is cast to DataColumnCore<T>, so this scheme can only be rebuilt on a
                // column of element type T; any other column fails the cast.
                var adapter = new DataHeaderAdapterWithColumn<T>(Name, (DataColumnCore<T>)column, HeaderValue, HeaderEditable);
                return adapter;
            }
        }
    }
}
namespace PelsaVan.Data
{
    using System;
    using PelsaVan.Runtime.Serialization;

    public class DataHeaderAdapterChecked<T> : DataHeaderAdapter<T>
    {
        /// <summary>
        /// Called with the candidate and the current value; whatever it returns becomes the stored
        /// value.
        /// </summary>
        readonly SerializableFunction<Func<T, T, T>> _check_valid;

        protected DataHeaderAdapterChecked(string name, DataColumnCore column, T value, bool editable, SerializableFunction<Func<T, T, T>> checkValid)
            : base(name, column, value, editable)
        {
            Checker.ArgumentNotNull(checkValid);
            _check_valid = checkValid;
        }

        protected sealed override T CheckValidItem(T value, T oldValue)
        {
            T newValue = _check_valid.Invoke(value, oldValue);
            return newValue;
        }

        public override SchemeCore GetScheme()
        {
            var scheme = new Scheme(Name, Value, IsEditable, _check_valid);
            return scheme;
        }

        [Serializable]
        public new class Scheme : DataHeaderAdapter<T>.Scheme
        {
            /// <summary>
            /// Carried in the snapshot so a rebuilt adapter applies the same check.
            /// </summary>
            readonly SerializableFunction<Func<T, T, T>> HeaderCheckValid;

            internal Scheme(string name, T value, bool editable, SerializableFunction<Func<T, T, T>> checkValid) : base(name, value, editable) => HeaderCheckValid = checkValid;

            public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
            {
                var adapter = new DataHeaderAdapterChecked<T>(Name, column, HeaderValue, HeaderEditable, HeaderCheckValid);
                return adapter;
            }
        }
    }
}
