namespace PelsaVan.Data
{
    using PelsaVan.Reflection;
    using PelsaVan.Runtime.Serialization;
    using PelsaVan.Text;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Numerics;
    using System.Runtime.Serialization;

    /// <summary>
    /// Define the characteristics of a basic data structure in a one-dimensional data table.
    /// </summary>
    /// <remarks>
    /// The description is also called header.
    /// Index is always 0.
    /// </remarks>
    [Serializable]
    public sealed partial class DataHead :
        DataHeadCore,
        IDeserializationCallback,
        IEqualityComparer<IDataHead>
    {
        private readonly string _name;
        private readonly Type _type;
        private readonly ReadOnlyCollection<KeyValuePair<string, string>> _other;

        internal DataHead(string name, Type type, IEnumerable<KeyValuePair<string, string>> other)
        {
            _name = name;
            _type = type;
            // Other headers are filtered first, so the label and value type keys are never stored
            // twice.
            _other = Distinct(other);

            // The state check runs after all fields are set, so a header without a name or type is
            // never handed out.
            CheckState();
        }
        internal DataHead(IDataHead core)
        {
            _name = core.Name;
            _type = core.ValueType;
            _other = Distinct(core.GetOtherHeaders());

            CheckState();
        }
        /// <summary>
        /// This constructor exists only to build a comparer instance for Distinct; it leaves the
        /// fields null and skips the state check.
        /// </summary>
        private DataHead()
        {
            _name = null;
            _type = null;
        }
    }
    partial class DataHead
    {
        /// <inheritdoc/>
        public sealed override string Name { get => _name; }

        /// <inheritdoc/>
        public sealed override Type ValueType { get => _type; }

        /// <summary>
        /// Gets the specified type information and other header information in the data header.
        /// </summary>
        /// <returns>
        /// other header information.
        /// If null is returned for the implementation class, it is assumed that other information does not exist.
        /// </returns>
        public sealed override IEnumerable<KeyValuePair<string, string>> GetOtherHeaders() =>
            GetOtherHeaders(_other);
    }
    partial class DataHead
    {
        /// <summary>
        /// Gets the fixed dictionary key used by <see cref="GetOtherHeaders"/>.
        /// </summary>
        public static DataHeadKeys Keys { get => StaticSerializableResource<DataHeadKeys>.Data; }

        /// <summary>
        /// Converts elements in the scheme used in this framework to the corresponding type.
        /// </summary>
        /// <param name="typeText">
        /// Extension definition text.
        /// </param>
        /// <returns>
        /// The type defined for this framework.
        /// </returns>
        public static Type ToSpecialType(string typeText)
        {
            // Matching ignores case, so "INT" and "Int" both give int. Note that "short" gives
            // char, not a 16-bit integer.
            switch (typeText.ToLower())
            {
                case "bit": case "bool": case "boolean":
                    return typeof(bool);
                case "byte": case "data":
                    return typeof(byte);
                case "char": case "short": case "character":
                    return typeof(char);
                case "int": case "int32": case "integer":
                    return typeof(int);
                case "long": case "int64":
                    return typeof(long);
                case "float": case "single":
                    return typeof(float);
                case "double": case "real":
                    return typeof(double);
                case "decimal": case "number":
                    return typeof(decimal);
                case "string": case "text":
                    return typeof(string);
                case "bigint": case "biginteger":
                    return typeof(BigInteger);
                case "complex":
                    return typeof(Complex);
                case "date":
                    return typeof(DateTime);
                case "time":
                    return typeof(TimeSpan);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the <see cref="Type"/> instance specified in the description string.
        /// </summary>
        /// <param name="typeText">
        /// Type description.
        /// </param>
        /// <returns>
        /// The acquired <see cref="Type"/> instance.
        /// </returns>
        public static Type ToType(string typeText)
        {
            Checker.ArgumentNotNull(typeText, 1);

            var type = ToSpecialType(typeText);
            // Framework names are tried before reflection, so a short name such as "date" never
            // reaches the assembly search.
            if (type != null) return type;
            var assemblies = ModuleInfoExtensions.GetAssemblies(Reflection.Extensions.StaticInitializatonSource);

            foreach (var assembly in assemblies)
            {
                try
                {
                    // Assemblies are searched in order and the first one that knows the full type
                    // name wins; an ArgumentException from a malformed name only moves on to the
                    // next assembly.
                    type = assembly.GetType(typeText);
                    if (type != null) return type;
                }
                catch (ArgumentException)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Create a data header set from a dictionary containing header information.
        /// </summary>
        /// <param name="headers">
        /// A dictionary containing header information.
        /// </param>
        /// <param name="index">
        /// Index of the corresponding data.
        /// </param>
        /// <returns>
        /// Data header set to create.
        /// </returns>
        public static DataHead FromHeaders(IDictionary<string, string> headers, int index)
        {
            Checker.ArgumentNotNull(headers, 1);

            var labelText = headers.ElementAtOrDefault(Keys.Label);
            // A missing or blank label is replaced by a spreadsheet-style column label made from
            // the index.
            if (string.IsNullOrWhiteSpace(labelText))
            {
                labelText = index.ToExcelColumnLabel();
            }
            // A missing or unresolvable type name falls back to string.
            var typeText = TypeInference.Cash(headers.ElementAtOrDefault(Keys.ValueType)).IfNotNull(ToType, typeof(string)) ?? typeof(string);

            var result = DataSetExtensions.ToDataHead(labelText, typeText, headers.ToArray());
            return result;
        }

        /// <summary>
        /// Check the magnitude relationship between two data headers and make comparison possible.
        /// </summary>
        /// <param name="x">
        /// Left item of comparison.
        /// </param>
        /// <param name="y">
        /// Right item of comparison.
        /// </param>
        /// <returns>
        /// Comparison result.
        /// </returns>
        public static int Compare(IDataHead x, IDataHead y)
        {
            if (x == null)
            {
                if (y != null) return -1;
                return 0;
            }
            if (y == null) return 1;

            if (x.ValueType == y.ValueType)
            {
                var d = String.Compare(x.Name, y.Name);
                return d;
            }
            else
            {
                var d = String.Compare(x.ValueType.Name, y.ValueType.Name);
                if (d != 0) return d;
                // Different types with the same short name, in different namespaces, are ordered
                // by hash code. If the hashes are also equal, 1 is returned either way, so the
                // order is not symmetric.
                d = x.ValueType.GetHashCode().CompareTo(y.ValueType.GetHashCode());
                if (d != 0) return d;

                return 1;
            }
        }

        /// <summary>
        /// Determine if the index of two data headers match.
        /// </summary>
        /// <param name="x">
        /// Data header to be compared.
        /// </param>
        /// <param name="y">
        /// Data header to be compared.
        /// </param>
        /// <returns>
        /// Result of comparison judgment.
        /// </returns>
        public static bool Equals(IDataHead x, IDataHead y)
        {
            if (x == null) return y == null;
            else if (y == null) return false;

            // Only name and value type take part in equality; other header information never does.
            var result = (x.Name == y.Name) && (x.ValueType == y.ValueType);
            return result;
        }

        /// <summary>
        /// Ind the hashcode of this header information.
        /// </summary>
        /// <param name="obj">
        /// data header.
        /// </param>
        /// <returns>
        /// Hashcode corresponding to this header information.
        /// </returns>
        public static int GetHashCode(IDataHead obj)
        {
            if (obj == null) return 0;

            // The argument must have a non-null name and type, or this throws.
            var result = obj.Name.GetHashCode() ^ obj.ValueType.GetHashCode();
            return result;
        }

        bool IEqualityComparer<IDataHead>.Equals(IDataHead x, IDataHead y) => Equals(x, y);

        int IEqualityComparer<IDataHead>.GetHashCode(IDataHead obj) => GetHashCode(obj);

        /// <summary>
        /// Get a data header set removing duplicate items from the enumerated data headers.
        /// </summary>
        /// <param name="heads">
        /// Data header collection.
        /// </param>
        /// <returns>
        /// Data header set to be obtained.
        /// </returns>
        public static DataHeadSet Distinct(IEnumerable<IDataHead> heads)
        {
            // Duplicates are found by name and type through a comparer instance, and each survivor
            // is converted to a DataHead.
            var result = ((heads ?? TypeInference.ToEmpty<IDataHead>(heads))
                .Where()
                .Distinct(new DataHead())
                .Select(head => head.ToDataHead()))
                .ToDataHeadSet();
            return result;
        }

        internal static ReadOnlyCollection<KeyValuePair<string, string>> Distinct(IEnumerable<KeyValuePair<string, string>> other)
        {
            if (other == null) return null;
            // Entries with a null key or value, and the label and value type keys, are dropped
            // because they are held in their own fields.
            var result = other.ToDictionary()
                .Where(pair => (pair.Value != null) && (pair.Key != null) && (pair.Key != Keys.Label) && (pair.Key != Keys.ValueType))
                .ToArray()
                .ToReadOnlyCollection();
            // An empty result becomes null, to keep the convention that null means no other
            // headers.
            if (result.Count == 0) return null;

            return result;
        }
        internal static IEnumerable<KeyValuePair<string, string>> GetOtherHeaders(IEnumerable<KeyValuePair<string, string>> other)
        {
            if (other == null) return null;
            var result = (other ?? TypeInference.ToEmpty<KeyValuePair<string, string>>(other))
                .Where((pair) => (pair.Value != null) && (pair.Key != null));
            return result;
        }
    }
    partial class DataHead
    {
        void CheckState()
        {
            Checker.NotNull(_name, 3);
            // An empty name counts as invalid, just like a null one.
            Checker.ArgumentTrue(_name.Length > 0, 3);
            Checker.NotNull(_type, 3);
        }
    }
    partial class DataHead
    {
        /// <summary>
        /// The state check runs again after deserialization, since serialized data skips the
        /// constructors.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            CheckState();
        }
    }
}
