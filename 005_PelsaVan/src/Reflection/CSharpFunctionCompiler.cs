/*
 * Turns a code snippet into the body of a static method returning TFunc and compiles it through
 * CSharpCompilerCore. The compilation references the assemblies of TFunc and its generic
 * arguments. The method is then bound as Func<TFunc>. Bound methods are cached per autoReturn flag
 * and code text, and CompiledValue invokes the bound method to obtain the delegate itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// デリゲートを返す C# の文を実行時にコンパイルします。コンパイル結果はコードごとに保持します。
    /// </summary>
    /// <typeparam name="TFunc">コードが返すデリゲートの型。</typeparam>
    public class CSharpFunctionCompiler<TFunc>
        where TFunc : class
    {
        private readonly string[] _usings;
        private readonly CompilerOptions _options;
        private readonly string _className;
        private readonly string _methodName;
        private readonly Dictionary<string, Func<TFunc>> _cache = new Dictionary<string, Func<TFunc>>();

        /// <summary>コンパイラーを作成します。</summary>
        /// <param name="usingNamespaces">コードで using する名前空間。System、System.Linq、System.Collections.Generic、PelsaVan と、<typeparamref name="TFunc"/> に現れる型の名前空間は常に加えます。</param>
        /// <param name="options">コンパイルの設定。</param>
        /// <param name="className">生成するクラスの名前。</param>
        /// <param name="methodName">コードを本体とする静的メソッドの名前。</param>
        public CSharpFunctionCompiler(IEnumerable<string> usingNamespaces, CompilerOptions options, string className, string methodName)
        {
            Checker.ArgumentNotNull(className);
            Checker.ArgumentNotNull(methodName);
            // Namespaces come in this order: the fixed set, the caller's list, then those of TFunc
            // and its generic arguments. Empty names are dropped and duplicates are removed.
            _usings = new[] { "System", "System.Linq", "System.Collections.Generic", "PelsaVan" }
                .Concat(usingNamespaces ?? Enumerable.Empty<string>())
                .Concat(TypesOf(typeof(TFunc)).Select(t => t.Namespace))
                .Where(ns => !string.IsNullOrEmpty(ns)).Distinct().ToArray();
            _options = options;
            _className = className;
            _methodName = methodName;
        }

        /// <summary>
        /// Recurses through generic arguments only: Func&lt;List&lt;int&gt;, string&gt; yields
        /// Func`2, List&lt;int&gt;, int and string.
        /// </summary>
        private static IEnumerable<Type> TypesOf(Type type)
        {
            var result = new[] { type };
            return type.IsGenericType ? result.Concat(type.GetGenericArguments().SelectMany(TypesOf)) : result;
        }

        /// <summary>コードを本体とする静的メソッドを持つクラスのソースを作成します。</summary>
        /// <param name="code">デリゲートを返す文。</param>
        /// <param name="autoReturn"><c>true</c> なら、return で始まらないコードを返す値の式とみなして return を前置し、; で終わらなければ ; を補います。</param>
        public string CreateCode(string code, bool autoReturn)
        {
            Checker.ArgumentNotNull(code);
            var body = code.Trim();
            // Because of the word boundary, "returnValue" still gets a prefix and becomes "return
            // returnValue;", while "return f;" is left alone.
            if (autoReturn && !Regex.IsMatch(body, @"^return\b")) body = "return " + body;
            if (autoReturn && !body.EndsWith(";", StringComparison.Ordinal)) body += ";";
            var builder = new StringBuilder();
            foreach (var ns in _usings) builder.Append("using ").Append(ns).AppendLine(";");
            builder.AppendLine()
                .Append("public static class ").AppendLine(_className)
                .AppendLine("{")
                .Append("    public static ").Append(typeof(TFunc).ToTypeString(TypeStringFormats.Global)).Append(' ').Append(_methodName).AppendLine("()")
                .AppendLine("    {")
                .AppendLine(body)
                .AppendLine("    }")
                .AppendLine("}");
            return builder.ToString();
        }

        /// <summary>コードをコンパイルし、デリゲートを返すメソッドを返します。コンパイルできなければ null です。</summary>
        /// <param name="code">デリゲートを返す文。</param>
        /// <param name="autoReturn"><see cref="CreateCode"/> を参照。</param>
        /// <param name="errors">コンパイル エラーの書き込み先。null 可。</param>
        public Func<TFunc> CompileFunction(string code, bool autoReturn, TextWriter errors)
        {
            // The key uses the untrimmed code, so "x" and " x" compile separately. The True and
            // False prefixes keep the two autoReturn modes apart.
            var key = autoReturn + ":" + code;
            Func<TFunc> result;
            lock (_cache)
            {
                if (_cache.TryGetValue(key, out result)) return result;
            }
            // Compilation runs outside the lock, which guards only the dictionary. Concurrent
            // first calls with one key may each compile, and the later store replaces the earlier
            // one.
            var assembly = CSharpCompilerCore.Compile(_options, TypesOf(typeof(TFunc)).Select(t => t.Assembly), null, errors, CreateCode(code, autoReturn), null);
            // Failed compilations are not cached, so the same failing code is compiled again on
            // every call.
            if (assembly == null) return null;
            // The generated class has no namespace, so its simple name finds it in the new
            // assembly.
            result = assembly.GetType(_className).GetMethod(_methodName, BindingFlags.Public | BindingFlags.Static).ToDelegate<Func<TFunc>>();
            lock (_cache)
            {
                _cache[key] = result;
            }
            return result;
        }

        /// <summary>コードをコンパイルして実行し、返されたデリゲートを返します。コンパイルできなければ null です。</summary>
        public TFunc CompiledValue(string code, bool autoReturn)
        {
            var function = CompileFunction(code, autoReturn, null);
            // Only compilation is cached; the generated method runs on every call, so its code
            // executes again each time.
            return function == null ? null : function();
        }
    }
}
