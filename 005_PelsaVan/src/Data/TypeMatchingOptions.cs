/*
 * Single-bit flags, each shifted one bit past the previous one: UpCastable 1, DownCastable 2,
 * UpConvertable 4, DownConvertable 8, AllowText 16, AllowNonExistsType 32, combinable freely with
 * None as zero.
 */
using System;
using PelsaVan.Runtime;

namespace PelsaVan.Data
{
    [Flags]
    public enum TypeMatchingOptions
    {
        None = 0,

        UpCastable = 1,
        DownCastable = UpCastable << 1,
        UpConvertable = DownCastable << 1,
        DownConvertable = UpConvertable << 1,

        AllowText = DownConvertable << 1,
        AllowNonExistsType = AllowText << 1,
    }
}
