/*
 * Lays out sequences, arrays and matrices as tables through the Write and WriteLine calls that
 * subclasses override. Every public entry point reaches the virtual WriteTableCoreImpl. Its
 * default, WriteTableCore, writes strings whole, adds a Name or Key label, and sends arrays of
 * non-array elements to WriteArray. Anything else goes to a switch on the sequence's type. Nested
 * rows recurse through WriteTableCoreImpl, so an override sees each row too. The fluent methods
 * return this for chaining and, unlike WriteTable, add no surrounding blank lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics;
using PelsaVan.Reflection;

namespace PelsaVan.IO
{
    [Serializable]
    public abstract class TableWriter
        : TextWriterComposite<TextWriter>
    {
        protected internal abstract object GetFormat();

        protected TableWriter(TextWriter baseWriter)
            : base(baseWriter)
        { }

        public void WriteTable(IEnumerable items)
        {
            WriteLine();
            WriteTableCoreImpl(items);
            WriteLine();
        }

        public TableWriter WriteNextTableItems(params object[] items)
        {
            // A lone IEnumerable argument is unwrapped, so passing one list lays out the list
            // itself rather than a one-item row holding it; a lone string is unwrapped too and
            // then written whole.
            if (
                items != null &&
                (items.Length == 1) &&
                (items[0] is IEnumerable)
                )
            {
                WriteTableCoreImpl(items[0] as IEnumerable);
            }
            else
            {
                WriteTableCoreImpl(items);
            }
            return this;
        }

        public TableWriter WriteNextTableItems(IEnumerable items)
        {
            WriteTableCoreImpl(items);
            return this;
        }

        public TableWriter WriteNextLine()
        {
            WriteLine();
            return this;
        }

        protected internal virtual void WriteTableCoreImpl(IEnumerable items)
        {
            WriteTableCore(items);
        }
        protected void WriteTableCore(IEnumerable items)
        {
            if (items == null)
                return;

            {
                // A string is an IEnumerable of char, so it is written whole here before the cases
                // below could split it into single characters.
                var str = items as string;
                if (str != null)
                {
                    Write(str);
                    return;
                }
            }

            {
                // An object exposing a Name or Key member gets that value and a colon written
                // before its items, e.g. Name "A" gives "A:".
                var name_value = GetNameValue(items);
                if (name_value != null)
                {
                    Write(name_value);
                    Write(":");
                }
            }

            if (items is Array)
            {
                var array = (Array)items;
                {
                    var element_type = array.GetType().GetElementType();
                    if (!element_type.Inherits(typeof(Array)))
                    {
                        // The dimension list is reversed because WriteArray counts its first entry
                        // fastest, while a multidimensional array enumerates with its last index
                        // fastest.
                        WriteArray(array, array.GetDimensions().Reverse().ToArray());
                        return;
                    }
                }
            }

            items.Cash()
                .TypeSwitch()
                .Case<IEnumerable<IEnumerable<string>>>(
                    lines =>
                    {
                        foreach (var array in lines)
                        {
                            foreach (var item in array)
                                Write(item);
                            WriteLine();
                        }
                    }
                )
                .Case<IEnumerable<string>>(
                    line =>
                    {
                        foreach (object s in line)
                            Write(s);
                    })
                .Case<IEnumerable<IEnumerable>>(
                    lines =>
                    {
                        // Newlines go only between rows, so the caller's own WriteLine ends the
                        // last row without an extra empty line.
                        var isfirst = true;
                        foreach (var items_row in lines)
                        {
                            if (isfirst)
                                isfirst = false;
                            else
                                WriteLine();

                            WriteTableCoreImpl(items_row);
                        }
                    })
                .Case<IMatrix>(
                    matrix =>
                    {
                        WriteArray(items, matrix.DimJ, matrix.DimI);
                    })
                .Default(
                    () =>
                    {
                        foreach (var item in items)
                            Write(item);
                    })
                ;
        }

        /// <summary>
        /// Treats dim as an odometer whose first entry turns fastest, and counts the rollovers k
        /// before each item. The copy starts at the limits, so the first item rolls every counter,
        /// k equals the length, and no separator is written. Rollovers in the lower half write k
        /// empty cells; those in the upper half write k - Length/2 + 1 newlines. With dim = {3, 2},
        /// the fourth item gives k = 1, which is not below 2/2, so one WriteLine splits two rows of
        /// three.
        /// </summary>
        void WriteArray(IEnumerable array, params int[] dim)
        {
            var increment = dim.ToArray();
            foreach (var item in array)
            {
                var k = 0;
                for (; k < increment.Length; k++)
                    if (++increment[k] < dim[k])
                        break;
                    else
                        increment[k] = 0;
                // A one-dimensional dim has Length/2 = 0, so no k passes this test and its items
                // run on without separators.
                if (0 < k && k < increment.Length)
                {
                    if (k < increment.Length / 2)
                    {
                        for (var _k = 0; _k < k; _k++)
                            Write("");
                    }
                    else
                    {
                        k -= increment.Length / 2;
                        for (var _k = -1; _k < k; _k++)
                            WriteLine();
                    }
                }
                Write(item);
            }
        }
    }
}
