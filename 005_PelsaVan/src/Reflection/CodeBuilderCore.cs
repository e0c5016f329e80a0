/*
 * Turns a name into an underscore-prefixed field name and takes a property name back from that
 * field name.
 */
using PelsaVan.Data;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// ソース コードを書くときの名前の規則を提供します。
    /// </summary>
    public static class CodeBuilderCore
    {
        /// <summary>名前を <see cref="DataSetExtensions.ToCodeWord"/> で識別子にし、_ を前置したフィールド名にします。ラベルとその識別子は同じフィールド名になります。</summary>
        public static string ToFieldName(string name)
        {
            Checker.ArgumentNotNull(name);
            return "_" + DataSetExtensions.ToCodeWord(name);
        }

        /// <summary><see cref="ToFieldName"/> で作ったフィールド名から、公開するプロパティの名前を返します。</summary>
        public static string ToPropertyName(string fieldName)
        {
            Checker.ArgumentNotNull(fieldName);
            // A leading underscore is simply dropped, so "_count" gives "count". Without one, the
            // first character is upper-cased, so "value" gives "Value".
            return fieldName.StartsWith("_") ? fieldName.Substring(1) : char.ToUpperInvariant(fieldName[0]) + fieldName.Substring(1);
        }
    }
}
