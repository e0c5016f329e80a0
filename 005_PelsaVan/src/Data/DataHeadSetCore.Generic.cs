namespace PelsaVan.Data
{
    using PelsaVan.Collections.Generic;
    using PelsaVan.Numerics;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Define a set of families of structural features of a data table.
    /// </summary>
    /// <typeparam name="T">
    /// Specify the type of feature.
    /// </typeparam>
    [Serializable]
    public abstract partial class DataHeadSetCore<T>
        where T : class, IDataHead
    {
        /// <summary>
        /// Implementations must return the header for a zero-based column position; the base class
        /// and every lookup here route through this method.
        /// </summary>
        protected abstract T GetItem(int columnIndex);
    }
    partial class DataHeadSetCore<T>
    {
        /// <summary>
        /// Gets the kind of dimension that has the element.
        /// </summary>
        public TensorTypes Type { get => TensorTypes.Vector; }
    }
    partial class DataHeadSetCore<T> :
        DataHeadSetCore
    {
        /// <summary>
        /// Gets enumerable with the specified instances converted to <see cref="IDataHead"/>.
        /// </summary>
        public sealed override IEnumerable<IDataHead> Cast { get => this; }

        /// <inheritdoc/>
        protected sealed override IDataHead GetItemCore(int columnIndex) =>
            GetItem(columnIndex);
    }
    partial class DataHeadSetCore<T>
    {
        /// <inheritdoc/>
        public T MatchOf(IDataHead head, TypeMatchingOptions options = TypeMatchingOptions.None, Predicate<T> predicate = null)
        {
            // Only the name and value type of the given header are used for matching; its other
            // header information is ignored.
            Checker.ArgumentNotNull(head, 1);

            var result = MatchOf(head.Name, head.ValueType, options, predicate);
            return result;
        }

        /// <summary>
        /// Locates data matches the specified data name or type in this data set.
        /// </summary>
        /// <param name="label">
        /// The description text for data that should be located.
        /// </param>
        /// <param name="type">
        /// The type of the appropriate object that should be located.
        /// </param>
        /// <param name="options">
        /// Matching options to be used.
        /// </param>
        /// <param name="predicate">
        /// Filter for the result to match the condition.
        /// </param>
        /// <returns>
        /// data that is located <paramref name="label"/> and <paramref name="type"/>.
        /// </returns>
        public T MatchOf(object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None, Predicate<T> predicate = null)
        {
            // A negative index means no column matched, so the caller gets null rather than an
            // exception.
            var index = MatchIndexOf(label, type, options, predicate);
            if (index < 0) return default(T);

            var result = GetItem(index);
            return result;
        }

        /// <inheritdoc/>
        public T GetColumn(object label, Type type = null, IEqualityComparer<string> comparer = null)
        {
            // A comparer switches to plain label lookup, with the type check only when a type is
            // given; without a comparer, matching uses default options.
            var index = comparer != null ?
                type != null ? IndexOf(label, type, comparer) : IndexOf(label, comparer) :
                MatchIndexOf(label, type, TypeMatchingOptions.None);
            if (index < 0) return default(T);

            var result = GetItem(index);
            return result;
        }
    }
    partial class DataHeadSetCore<T> :
        IVector<T>,
        ComponentModel.IKeyValueCollection<int, T>,
        IDimension<T>,
        IDimension
    {
        /// <summary>
        /// The dimension of the set is its column count, so the set can be treated as a vector of
        /// headers.
        /// </summary>
        int IDimension.Dim => ColumnCount;

        T ComponentModel.IKeyValueCollection<int, T>.this[int index] => GetItem(index);
    }
    partial class DataHeadSetCore<T> :
        ComponentModel.IKeyCollection<int>
    {
        /// <summary>
        /// Keys are column positions, so the key collection enumerates indexes rather than labels.
        /// </summary>
        IEnumerable<int> ComponentModel.IKeyCollection<int>.Indexes => this.IndexesCore();
    }
    partial class DataHeadSetCore<T> :
        IEnumerable<T>
    {
        /// <summary>
        /// Both enumerators walk the set through its index-keyed view, so items come back in column
        /// order.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.GetEnumeratorCore<int, T>();
        }
    }
    partial class DataHeadSetCore<T> :
        IEnumerable
    {
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumeratorCore<int, T>();
        }
    }
}
