namespace PelsaVan.Data
{
    using PelsaVan.ComponentModel;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a one-dimensional array data structure indirectly referenced from one data array.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the element the array has.
    /// </typeparam>
    internal sealed partial class DataVectorRefered<T> :
        DataVector<T>,
        IComposite<IVector<T>>
    {
        private readonly string _name;
        private readonly IVector<T> _vector;

        /// <summary>
        /// The name is passed to the base class and also kept here. The elements are read through
        /// the given vector on every access rather than copied.
        /// </summary>
        internal DataVectorRefered(string name, IVector<T> data, IEnumerable<KeyValuePair<string, string>> other)
            : base(name, other)
        {
            _name = name;
            _vector = data;
        }
    }
    partial class DataVectorRefered<T>
    {
        /// <inheritdoc/>
        public IVector<T> Base { get => _vector; }
    }
    partial class DataVectorRefered<T>
    {
        /// <inheritdoc/>
        public sealed override int Dim => _vector.Dim;

        /// <inheritdoc/>
        protected sealed override T GetItemCore(int i) => _vector[i];
    }
}
