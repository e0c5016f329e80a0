/*
 * Writes a Type as C# source spelling: keywords for the built-in types, T? for Nullable,
 * element-then-suffix for arrays and pointers, and dotted nested names with generic arguments.
 * ToTypeString checks input, copies the namespace list into a set and starts the recursive
 * WriteTypeString on one StringBuilder. The format flags turn off keywords or namespaces, or add a
 * global:: prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PelsaVan.Reflection;

namespace PelsaVan
{
    /// <summary>
    /// 型を C# の型名で表す拡張メソッドを提供します。
    /// </summary>
    public static class TypeStringExtensions
    {
        /// <summary>
        /// Keys are exact types, so only these sixteen get a keyword; their arrays and Nullables
        /// reach here as element types through recursion.
        /// </summary>
        private static readonly Dictionary<Type, string> __keywords = new Dictionary<Type, string>
        {
            { typeof(void), "void" }, { typeof(object), "object" }, { typeof(string), "string" }, { typeof(bool), "bool" },
            { typeof(char), "char" }, { typeof(byte), "byte" }, { typeof(sbyte), "sbyte" }, { typeof(short), "short" },
            { typeof(ushort), "ushort" }, { typeof(int), "int" }, { typeof(uint), "uint" }, { typeof(long), "long" },
            { typeof(ulong), "ulong" }, { typeof(float), "float" }, { typeof(double), "double" }, { typeof(decimal), "decimal" },
        };

        /// <summary>型を C# の型名で表します。</summary>
        /// <param name="type">型。</param>
        /// <param name="format">書式。</param>
        /// <param name="usingNamespaces">名前空間を省く名前空間の一覧。</param>
        public static string ToTypeString(this Type type, TypeStringFormats format = TypeStringFormats.Default, IEnumerable<string> usingNamespaces = null)
        {
            Checker.ArgumentNotNull(type);
            if ((format & TypeStringFormats.None) != 0) return type.FullName ?? type.Name;
            var builder = new StringBuilder();
            // A set gives quick lookups for each namespace check during the recursion.
            WriteTypeString(builder, type, format, usingNamespaces == null ? new HashSet<string>() : new HashSet<string>(usingNamespaces));
            return builder.ToString();
        }

        private static void WriteTypeString(StringBuilder builder, Type type, TypeStringFormats format, HashSet<string> usings)
        {
            string keyword;
            if (type.IsGenericParameter) { builder.Append(type.Name); return; }
            // By-ref types are written as their element type, with no ref marker.
            if (type.IsByRef) { WriteTypeString(builder, type.GetElementType(), format, usings); return; }
            if (type.IsPointer) { WriteTypeString(builder, type.GetElementType(), format, usings); builder.Append('*'); return; }
            if (type.IsArray)
            {
                WriteTypeString(builder, type.GetElementType(), format, usings);
                // Rank minus one commas: a rank-2 array of int gives "int[,]".
                builder.Append('[').Append(',', type.GetArrayRank() - 1).Append(']');
                return;
            }
            if ((format & TypeStringFormats.WithoutKeyword) == 0 && __keywords.TryGetValue(type, out keyword)) { builder.Append(keyword); return; }
            // The keyword check runs first, so Nullable<int> becomes "int?" unless WithoutKeyword
            // is set.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                WriteTypeString(builder, type.GetGenericArguments()[0], format, usings);
                builder.Append('?');
                return;
            }
            // For a nested type this holds the declaring types' arguments too, outermost first.
            var args = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
            // 入れ子の型は宣言型の型引数も持つので、外側から順に自分の分だけを書く。
            var chain = new List<Type>();
            // Walks out through DeclaringType and inserts at the front, so the chain runs
            // outermost to innermost.
            for (var t = type; t != null; t = t.IsNested ? t.DeclaringType : null) chain.Insert(0, t);
            if ((format & TypeStringFormats.WithoutNamespace) == 0 && !string.IsNullOrEmpty(type.Namespace) && !usings.Contains(type.Namespace))
            {
                if ((format & TypeStringFormats.Global) != 0) builder.Append("global::");
                builder.Append(type.Namespace).Append('.');
            }
            // used counts the arguments already written by outer levels. For Outer<A>.Inner<B>,
            // Inner has two arguments: Outer writes <A> (count 1), Inner writes only <B>. A
            // non-generic Inner gives count 1, which is not above used, so it gets no brackets.
            var used = 0;
            for (var i = 0; i < chain.Count; i++)
            {
                if (i > 0) builder.Append('.');
                var name = chain[i].Name;
                var tick = name.IndexOf('`');
                builder.Append(tick < 0 ? name : name.Substring(0, tick));
                var count = chain[i].IsGenericType ? chain[i].GetGenericArguments().Length : 0;
                if (count > used)
                {
                    builder.Append('<');
                    for (var j = used; j < count; j++)
                    {
                        if (j > used) builder.Append(", ");
                        // An open definition writes no argument names, so List<> stays "List<>".
                        if (!type.IsGenericTypeDefinition) WriteTypeString(builder, args[j], format, usings);
                    }
                    builder.Append('>');
                    used = count;
                }
            }
        }
    }
}
