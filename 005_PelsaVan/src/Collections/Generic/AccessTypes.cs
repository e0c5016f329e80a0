using System;

namespace PelsaVan.Collections.Generic
{
    using PelsaVan.Text;

    [Flags]
    public enum AccessTypes
    {
        /// <summary>
        /// Zero means neither read nor write; Editable is CanRead | CanWrite.
        /// </summary>
        OutOfRange = 0,
        CanRead = 1,
        CanWrite = 2,

        Editable = 3,
    }
}
