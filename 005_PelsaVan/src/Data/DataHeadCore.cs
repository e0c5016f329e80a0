namespace PelsaVan.Data
{
    using PelsaVan.Reflection;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Define the characteristics of a basic data structure in a one-dimensional data table.
    /// </summary>
    /// <remarks>
    /// The description is also called header.
    /// Index is always 0.
    /// This structure is used immutable.
    /// </remarks>
    [Serializable]
    public abstract partial class DataHeadCore :
        ComponentModel.PelsaVanCore.ElementValue<IDataHead>,
        IDataHead
    {
        /// <inheritdoc/>
        public abstract string Name { get; }

        /// <inheritdoc/>
        public abstract Type ValueType { get; }

        /// <summary>
        /// Gets the value a new item of this header starts with: the default of the value type.
        /// </summary>
        public virtual object InitialValue
        {
            get { return ValueType.IsValueType ? Activator.CreateInstance(ValueType) : null; }
        }

        /// <summary>
        /// Gets the specified type information and other header information in the data header.
        /// </summary>
        /// <returns>
        /// other header information.
        /// If null is returned for the implementation class, it is assumed that other information does not exist.
        /// </returns>
        public virtual IEnumerable<KeyValuePair<string, string>> GetOtherHeaders()
        {
            // Null, not an empty sequence, is the convention for having no other header
            // information.
            return null;
        }
    }
    partial class DataHeadCore :
        IEquatable<IDataHead>
    {
        ///<inheritdoc/>
        public override bool Equals(IDataHead other)
        {
            // Equality is delegated to the shared rule in DataHead so every implementation
            // compares the same way.
            var result = DataHead.Equals(this, other);
            return result;
        }
    }
    partial class DataHeadCore
    {
        ///<inheritdoc/>
        public override int GetHashCode()
        {
            // The hash combines only name and value type, matching the equality rule, so headers
            // that differ only in other header information hash alike.
            var result = Name.GetHashCode() ^ ValueType.GetHashCode();
            return result;
        }
    }
    partial class DataHeadCore
    {
        ///<inheritdoc/>
        public override string ToString()
        {
            // A header that has not passed its state check may lack a name or type, so this guards
            // against a null dereference when formatting.
            if (Name == null || ValueType == null) return "Invalid";

            var result = $"{ValueType.ToTypeString()} {Name}";
            return result;
        }
    }
}
