/*
 * Compiles C# source text or a source file with CSharpCodeProvider into a library loaded in
 * memory, and returns that assembly. CompilerOptions flags are mapped onto CompilerParameters.
 * Reference paths come from a fixed core set, the caller's assemblies and, when reference flags
 * are set, ModuleInfoExtensions.GetAssemblies. On failure the error messages go to the optional
 * writer, and the call then either throws or returns null.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// CodeDom の C# コンパイラーを呼び出します。
    /// </summary>
    internal static class CSharpCompilerCore
    {
        /// <summary>ソースまたはソース ファイルをコンパイルし、読み込んだアセンブリを返します。失敗すると null、または例外です。</summary>
        /// <param name="options">コンパイルの設定と参照の範囲。</param>
        /// <param name="references">常に参照するアセンブリ。</param>
        /// <param name="outputName">出力するアセンブリの名前。null なら一時的な名前。</param>
        /// <param name="errors">エラーの書き込み先。null 可。</param>
        /// <param name="source">ソース コード。</param>
        /// <param name="file">ソース ファイル。<paramref name="source"/> が null のとき使います。</param>
        public static Assembly Compile(CompilerOptions options, IEnumerable<Assembly> references, string outputName, TextWriter errors, string source, FileInfo file)
        {
            // Compiler switches are built by concatenation: Optimization and AllowUnsafe together
            // give "/optimize+ /unsafe", while AllowUnsafe alone gives " /unsafe" with a leading
            // space.
            var parameters = new CompilerParameters
            {
                GenerateInMemory = true,
                GenerateExecutable = false,
                IncludeDebugInformation = (options & CompilerOptions.DebugInformation) != 0,
                TreatWarningsAsErrors = (options & CompilerOptions.WarningsAsErrors) != 0,
                WarningLevel = (options & CompilerOptions.IgnoreAccess) != 0 ? 0 : 4,
                CompilerOptions = ((options & CompilerOptions.Optimization) != 0 ? "/optimize+" : "") + ((options & CompilerOptions.AllowUnsafe) != 0 ? " /unsafe" : ""),
            };
            if (outputName != null)
            {
                // A fresh GUID directory for each call keeps two compilations with the same
                // outputName from writing the same file; the directory is created here and is not
                // removed.
                var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(directory);
                parameters.OutputAssembly = Path.Combine(directory, outputName + ".dll");
            }
            // Names compare case-insensitively and the first assembly with a given simple name
            // wins. The core set is listed first, so it takes precedence over caller or loaded
            // assemblies with the same name.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in new[] { typeof(object).Assembly, typeof(Uri).Assembly, typeof(Enumerable).Assembly, typeof(ModuleInfo).Assembly }
                .Concat(references ?? Enumerable.Empty<Assembly>())
                .Concat((options & (CompilerOptions.ReferenceGlobalAssemblies | CompilerOptions.ReferenceEntryAssemblies | CompilerOptions.ReferenceLoadedAssemblies | CompilerOptions.TreatExternalsAsComponents)) != 0
                    ? ModuleInfoExtensions.GetAssemblies(options) : Enumerable.Empty<Assembly>()))
            {
                // Dynamic assemblies and those without a file location cannot be referenced by
                // path, so they are skipped.
                if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location)) continue;
                if (names.Add(assembly.GetName().Name)) parameters.ReferencedAssemblies.Add(assembly.Location);
            }
            CompilerResults results;
            using (var provider = new CSharpCodeProvider())
            {
                results = source != null
                    ? provider.CompileAssemblyFromSource(parameters, source)
                    : provider.CompileAssemblyFromFile(parameters, file.FullName);
            }
            if (!results.Errors.HasErrors) return results.CompiledAssembly;
            // Warnings are dropped, and each error becomes one line such as "(3,5): CS1002: ;
            // expected".
            var messages = results.Errors.Cast<CompilerError>().Where(error => !error.IsWarning)
                .Select(error => "(" + error.Line + "," + error.Column + "): " + error.ErrorNumber + ": " + error.ErrorText).ToArray();
            if (errors != null) foreach (var message in messages) errors.WriteLine(message);
            if ((options & CompilerOptions.WithException) != 0) throw new InvalidOperationException(string.Join(Environment.NewLine, messages));
            return null;
        }
    }
}
