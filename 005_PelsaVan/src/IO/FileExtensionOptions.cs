/*
 * Packs two fields into one value: the low two bits hold an extension count (Single 1, Double 2,
 * Triple 3, covered by CheckCount), and higher bits hold an action. Change and CheckDeal both
 * equal 0x30, the union of Add and AddIfNone, while Remove sits at 0x40; combined names join one
 * action with one count.
 */
using System;

namespace PelsaVan.IO
{
    [Flags]
    public enum FileExtensionOptions
    {
        Ignore = 0,
        
        Single = 1,
        Double = 2,
        Triple = 3,
        CheckCount = 3, 

        Add = 0x10,
        AddIfNone = 0x20,
        Change = 0x30,
        CheckDeal = 0x30,
        Remove = 0x40,

        AddSingle = Add | Single,
        AddSingleIfNone = AddIfNone | Single,
        ChangeSingle = Change | Single,

        AddDouble = Add | Double,
        AddDoubleIfNone = AddIfNone | Double,
        ChangeDouble = Change | Double,

        AddTriple = Add | Triple,
        AddTripleIfNone = AddIfNone | Triple,
        ChangeTriple = Change | Triple,

        RemoveSingle = Remove | Single,
    }
}
