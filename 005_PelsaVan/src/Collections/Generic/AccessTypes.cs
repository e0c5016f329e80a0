/*
 * Read and write permission flags: Editable is CanRead plus CanWrite (3), and OutOfRange, Empty
 * and NoAccess all share zero.
 */
using System;

namespace PelsaVan.Collections.Generic
{
    [Flags]
    public enum AccessTypes
    {
        OutOfRange = 0,
        Empty = 0,
        NoAccess = 0,
        CanRead = 1,
        CanWrite = 2,

        Editable = 3,
        Regular = CanRead,
        Writable = CanWrite,
    }
}
