/*
 * Helpers for choosing text encodings: a settable default, fixed and system-wide lists, and a
 * round trip between an Encoding and a display name. Name embeds the upper-cased web name in a
 * label, and GetEncoding pulls it back out before the lookup. The lists are lazy, so each
 * enumeration re-runs the lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using PelsaVan.Text;

namespace PelsaVan.IO
{
    public static class TextEncorders
    {
        /// <summary>
        /// Hides object.Equals on this static class from IntelliSense and forwards to it unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        static Encoding __default = Encoding.Default;

        public static Encoding Default 
        {
            get { return __default; }
            // Assigning null keeps the current value, so Default never becomes null through this
            // setter.
            set { __default = value ?? __default; }
        }

        public static IEnumerable<Encoding> Universal
        {
            get
            {
                yield return Encoding.UTF8;
                yield return Encoding.UTF7;
                yield return Encoding.ASCII;
                yield return Encoding.Unicode;
                yield return Encoding.BigEndianUnicode;
                yield return Encoding.UTF32;
            }
        }

        public static IEnumerable<Encoding> All
        {
            get
            {
                // An encoding whose code page cannot be instantiated is reported to the internal
                // error console and dropped, so one failure does not break the whole list.
                IEnumerable<Encoding> array = Encoding.GetEncodings().
                    Select(encode_info => { 
                        try 
                        {
                            Encoding encoding = Encoding.GetEncoding(encode_info.CodePage);
                            return encoding;
                        }
                        catch (Exception ex)
                        {
                            ex.Inform(Consoles.ErrorInternal);
                        }

                        return null;
                    }).
                    Where(encoding => encoding != null);

                return array;
            }
        }

        public static IEnumerable<Encoding> List 
        {
            get {
                // The Japanese encodings come first, then Universal. Distinct removes any encoding
                // that appears in both.
                var collection = ListNameJP.
                    Select(name => {
                        try
                        {
                            Encoding encoding = Encoding.GetEncoding(name);
                            return encoding;
                        }
                        catch (Exception ex)
                        {
                            ex.Inform(Consoles.ErrorInternal);
                        }
                        return null;
                    }).
                    Where(encoding => encoding != null).
                    Concat(Universal).
                    Distinct();

                    return collection;
            } 
        }

        public static IEnumerable<string> ListNameJP
        {
            get
            {
                yield return "SHIFT_JIS";
                yield return "EUC-JP";
                yield return "ISO-2022-JP";
            }
        }

        const string NameSp = " : ";

        /// <summary>
        /// If the name already contains the upper-cased web name, it is returned as is. Example:
        /// EncodingName "Western (Win)" with web name "WIN-1" has the bracket text "Win". Contains
        /// is case-sensitive, so "Win" is not found in "WIN-1", and the result is "Western (Win :
        /// WIN-1)". Without brackets, "Foo" with web name "BAR" becomes "Foo (BAR)".
        /// </summary>
        public static string Name(this Encoding encoding)
        {
            var name = encoding.EncodingName;
            var webName = encoding.WebName.ToUpper();

            if (name.Contains(webName))
            {
                return name;
            }

            IndexRange range = name.RangeOf("(", ")");
            
            if(range.IsValid)
            {
                string originName = name.Substring(range);

                if (webName.Contains(originName))
                {
                    var name2 = name.Substring(name.RangeOf("(",")", StringSearchCatcherOptions.SearchOuter).Before) + NumberFormatOptions.ToCatched(webName, "()");
                    return name2;
                }
                else
                {
                    var name3 = name.TrimEnd(") ".ToCharArray()) + NameSp + webName + ")";
                    return name3;
                }
            }
            else
            {
                var name4 = name + " (" + webName + ")";
                return name4;
            }
        }

        public static Encoding GetEncoding(string name)
        {
            Checker.ArgumentNotNull(name, 1);

            // First takes the text between " : " and ")", which recovers "WIN-1" from "Western
            // (Win : WIN-1)". Otherwise it falls back to the bracketed text, as in "Foo (BAR)". A
            // name with neither marker passes through unchanged.
            IndexRange range = name.RangeOf(NameSp, ")");

            if (range.IsValid) { name = name.Substring(range); }

            range = name.RangeOf("(", ")");

            if (range.IsValid) { name = name.Substring(range); }

            Encoding encoding = Encoding.GetEncoding(name);
            return encoding;
        }


    }
}
