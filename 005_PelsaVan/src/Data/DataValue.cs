namespace PelsaVan.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Define a data structure that is a set of headers and values.
    /// </summary>
    /// <typeparam name="T">
    /// Specify the type that this object contains.
    /// </typeparam>
    [Serializable]
    public sealed partial class DataValue<T> :
        DataHeadCore,
        IDataValue<T>,
        IDeserializationCallback
    {
        private readonly string _name;
        private readonly ReadOnlyCollection<KeyValuePair<string, string>> _other;
        /// <summary>
        /// The value is not serialized, so after deserialization it holds the default of T; only
        /// the name and other headers survive.
        /// </summary>
        [NonSerialized]
        private T _value;

        internal DataValue(string name, T value, IEnumerable<KeyValuePair<string, string>> other)
        {
            _name = name;
            _value = value;
            // The other headers go through the same filter as DataHead, so the label and type keys
            // are never kept here.
            _other = DataHead.Distinct(other);

            CheckState();
        }
        internal DataValue(IDataValue<T> core)
        {
            _name = core.Name;
            _value = core.Value;
            _other = DataHead.Distinct(core.GetOtherHeaders());

            CheckState();
        }
    }
    partial class DataValue<T>
    {
        /// <inheritdoc/>
        public sealed override string Name { get => _name; }

        /// <inheritdoc/>
        public sealed override Type ValueType { get => typeof(T); }

        /// <summary>
        /// Gets the specified type information and other header information in the data header.
        /// </summary>
        /// <returns>
        /// other header information.
        /// If null is returned for the implementation class, it is assumed that other information does not exist.
        /// </returns>
        public sealed override IEnumerable<KeyValuePair<string, string>> GetOtherHeaders() =>
            DataHead.GetOtherHeaders(_other);
    }
    partial class DataValue<T> :
        IIOValue<T>
    {
        /// <inheritdoc/>
        public T Value { get => _value; set => _value = value; }
    }
    partial class DataValue<T>
    {
        public sealed override string ToString()
        {
            // The value follows the name after a space only when it has a string form; otherwise
            // only the name is shown.
            var result = $"{_name}{TypeInference.Cash(OperationInfoConverter.ToStringOrNull(_value)).IfNotNull(cash => $" {cash}", "")}";
            return result;
        }
    }
    partial class DataValue<T>
    {
        void CheckState()
        {
            // No type check is needed because the value type is always typeof(T).
            Checker.NotNull(_name, 3);
            Checker.ArgumentTrue(_name.Length > 0, 3);
        }
    }
    partial class DataValue<T>
    {
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            CheckState();
        }
    }
}
