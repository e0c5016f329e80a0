/*
 * Header contract giving a name, a value type, an initial value and further string key-value
 * pairs, and equatable with other heads so two can be compared directly.
 */
using System;
using System.Collections.Generic;
using PelsaVan.Collections.Generic;
using PelsaVan.Text;

namespace PelsaVan.Data
{
    public interface IDataHead : IEquatable<IDataHead>
    {
        string Name { get; }
        Type ValueType { get; }
        object InitialValue { get; }
        IEnumerable<KeyValuePair<string, string>> GetOtherHeaders();
    }
}
