/*
 * Renders values as C# literal text. Null and booleans become keywords, and chars and strings are
 * quoted with escapes. Integers get a suffix or cast that keeps their type, and floating values
 * are written in round-trip form. Enums are written by name, as a | combination of flag names, or
 * as a cast. Numbers use the invariant culture, and any other type raises NotSupportedException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// 値を C# のリテラル (列挙値は名前の式) で表します。
    /// </summary>
    public class ClrCodeLiteralizer
    {
        /// <summary>値を C# のリテラルで表します。null は null、列挙値は名前空間付きの名前の式です。</summary>
        /// <exception cref="NotSupportedException">リテラルで表せない型の値です。</exception>
        public virtual string Literalize(object value)
        {
            if (value == null) return "null";
            // Calling the generic overload with the value typed as Enum still works, because that
            // overload reads the runtime type from GetType.
            if (value is Enum) return Literalize((Enum)value, type => type.ToTypeString(TypeStringFormats.Global));
            var invariant = CultureInfo.InvariantCulture;
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean: return (bool)value ? "true" : "false";
                case TypeCode.Char: return "'" + Escape(value.ToString(), '\'') + "'";
                case TypeCode.String: return "\"" + Escape((string)value, '"') + "\"";
                // These types have no literal suffix, so the number is wrapped in a cast to keep
                // its type.
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                    return "(" + value.GetType().ToTypeString() + ")" + ((IFormattable)value).ToString(null, invariant);
                case TypeCode.Int32: return ((int)value).ToString(invariant);
                case TypeCode.UInt32: return ((uint)value).ToString(invariant) + "U";
                case TypeCode.Int64: return ((long)value).ToString(invariant) + "L";
                case TypeCode.UInt64: return ((ulong)value).ToString(invariant) + "UL";
                case TypeCode.Single: return Real((float)value, (float)value, "F");
                case TypeCode.Double: return Real((double)value, (double)value, "D");
                case TypeCode.Decimal: return ((decimal)value).ToString(invariant) + "M";
                default: throw new NotSupportedException(value.GetType().ToTypeString());
            }
        }

        /// <summary>
        /// The widened double is used only for the NaN and infinity tests. "R" gives text that
        /// parses back to the same value, so 0.1f becomes "0.1F" and 1e20 becomes "1E+20D".
        /// </summary>
        private static string Real(double check, IFormattable value, string suffix)
        {
            var type = suffix == "F" ? "float" : "double";
            if (double.IsNaN(check)) return type + ".NaN";
            if (double.IsPositiveInfinity(check)) return type + ".PositiveInfinity";
            if (double.IsNegativeInfinity(check)) return type + ".NegativeInfinity";
            return value.ToString("R", CultureInfo.InvariantCulture) + suffix;
        }

        private static string Escape(string text, char quote)
        {
            var builder = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '\\': builder.Append(@"\\"); break;
                    case '\0': builder.Append(@"\0"); break;
                    case '\a': builder.Append(@"\a"); break;
                    case '\b': builder.Append(@"\b"); break;
                    case '\f': builder.Append(@"\f"); break;
                    case '\n': builder.Append(@"\n"); break;
                    case '\r': builder.Append(@"\r"); break;
                    case '\t': builder.Append(@"\t"); break;
                    case '\v': builder.Append(@"\v"); break;
                    default:
                        if (c == quote) builder.Append('\\').Append(c);
                        else if (char.IsControl(c)) builder.Append(@"\u").Append(((int)c).ToString("x4"));
                        else builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>列挙値を、名前 (フラグ列挙型では名前の論理和) の式で表します。名前で表せない値はキャストで表します。</summary>
        /// <param name="value">列挙値。</param>
        /// <param name="typeName">列挙型の名前の書き方。</param>
        public string Literalize<TEnum>(TEnum value, Func<Type, string> typeName)
        {
            Checker.ArgumentNotNull(typeName);
            var type = value.GetType();
            Checker.ArgumentTrue(type.IsEnum);
            var name = typeName(type);
            var number = ToBits(type, value);
            // Values that equal a declared member, including a member declared as a combination,
            // are written as "Type.Name".
            if (Enum.IsDefined(type, value)) return name + "." + Enum.GetName(type, value);
            if (type.IsDefined(typeof(FlagsAttribute), false) && number != 0)
            {
                var rest = number;
                // Flag names are taken greedily from the largest value down, and each is kept only
                // if all its bits are still unclaimed. With A=1, B=2 and C=4, the value 5 takes C,
                // skips B, takes A and leaves no bits over.
                var names = Enum.GetValues(type).Cast<object>()
                    .Select(v => new { Name = Enum.GetName(type, v), Bits = ToBits(type, v) })
                    .Where(v => v.Bits != 0).OrderByDescending(v => v.Bits)
                    .Where(v => { if ((rest & v.Bits) != v.Bits || (number & v.Bits) != v.Bits) return false; rest &= ~v.Bits; return true; })
                    .Select(v => name + "." + v.Name).ToArray();
                // Reversal lists the names from smallest to largest, giving "T.A | T.C". Leftover
                // bits fall through to the cast form.
                if (rest == 0) return string.Join(" | ", names.Reverse());
            }
            // Values no names can express, including an undefined zero, become a cast such as
            // "((T)(8))".
            return "((" + name + ")(" + Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture) + "))";
        }

        private static bool IsSigned(Type type)
        {
            var code = Type.GetTypeCode(Enum.GetUnderlyingType(type));
            return code == TypeCode.SByte || code == TypeCode.Int16 || code == TypeCode.Int32 || code == TypeCode.Int64;
        }

        private static ulong ToBits(Type type, object value)
        {
            var underlying = Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture);
            // Signed values pass through long so negatives sign-extend, and -1 becomes all ones.
            // Unsigned types convert directly, which gives one ulong form for bit tests across
            // every underlying type.
            return IsSigned(type) ? (ulong)Convert.ToInt64(underlying, CultureInfo.InvariantCulture) : Convert.ToUInt64(underlying, CultureInfo.InvariantCulture);
        }
    }
}
