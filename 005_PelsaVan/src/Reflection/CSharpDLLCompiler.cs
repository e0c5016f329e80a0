/*
 * Keeps an assembly name and options and forwards each Compile call to CSharpCompilerCore without
 * extra references. Because a name is always passed, every call writes its DLL into a new
 * temporary directory.
 */
using System.IO;
using System.Reflection;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// C# のソースをライブラリとして実行時にコンパイルします。
    /// </summary>
    public class CSharpDLLCompiler
    {
        private readonly string _assemblyName;
        private readonly CompilerOptions _options;

        /// <param name="assemblyName">作成するアセンブリの名前。</param>
        /// <param name="options">コンパイルの設定と参照の範囲。</param>
        public CSharpDLLCompiler(string assemblyName, CompilerOptions options)
        {
            Checker.ArgumentNotNull(assemblyName);
            _assemblyName = assemblyName;
            _options = options;
        }

        /// <summary>ソース コードをコンパイルし、読み込んだアセンブリを返します。コンパイルできなければ null です。</summary>
        /// <param name="errors">コンパイル エラーの書き込み先。null 可。</param>
        /// <param name="sourceCode">ソース コード。</param>
        public Assembly Compile(TextWriter errors, string sourceCode)
        {
            Checker.ArgumentNotNull(sourceCode);
            // Whether a failure returns null or throws depends on the WithException flag in the
            // stored options.
            return CSharpCompilerCore.Compile(_options, null, _assemblyName, errors, sourceCode, null);
        }

        /// <summary>ソース ファイルをコンパイルし、読み込んだアセンブリを返します。コンパイルできなければ null です。</summary>
        public Assembly Compile(TextWriter errors, FileInfo sourceFile)
        {
            Checker.ArgumentNotNull(sourceFile);
            // Passing null as the source makes CSharpCompilerCore compile from the file's full
            // path.
            return CSharpCompilerCore.Compile(_options, null, _assemblyName, errors, null, sourceFile);
        }
    }
}
