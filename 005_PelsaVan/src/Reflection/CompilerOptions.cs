/*
 * Combinable compile settings and assembly-reference scopes. The low bits carry compiler switches,
 * bits 16 and up choose which assemblies ModuleInfoExtensions.GetAssemblies collects, and the last
 * two members are ready-made mixes.
 */
using System;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// 実行時コンパイルの設定と、参照するアセンブリの範囲を表します。
    /// </summary>
    [Flags]
    public enum CompilerOptions
    {
        None = 0,
        /// <summary>最適化してコンパイルします。</summary>
        Optimization = 1,
        /// <summary>デバッグ情報を付けます。</summary>
        DebugInformation = 1 << 1,
        /// <summary>警告をエラーとして扱います。</summary>
        WarningsAsErrors = 1 << 2,
        /// <summary>コンパイルエラーを例外として送出します。指定しなければ結果は null です。</summary>
        WithException = 1 << 3,
        /// <summary>unsafe コードを許可します。</summary>
        AllowUnsafe = 1 << 4,
        /// <summary>警告を出しません。</summary>
        IgnoreAccess = 1 << 5,

        /// <summary>グローバル アセンブリ キャッシュのアセンブリを参照します。</summary>
        ReferenceGlobalAssemblies = 1 << 16,
        /// <summary>エントリ アセンブリと、それが参照するアセンブリを参照します。</summary>
        ReferenceEntryAssemblies = 1 << 17,
        /// <summary>読み込み済みのアセンブリを参照します。</summary>
        ReferenceLoadedAssemblies = 1 << 18,
        /// <summary>このライブラリを参照します。</summary>
        ReferenceThisLibrary = 1 << 19,
        /// <summary>フレームワーク以外のアセンブリを部品として扱います。</summary>
        TreatExternalsAsComponents = 1 << 20,

        /// <summary>
        /// Bits 0, 3, 18 and 19: 1 + 8 + 262144 + 524288 = 786441.
        /// </summary>
        CommonStrong = Optimization | WithException | ReferenceLoadedAssemblies | ReferenceThisLibrary,
        /// <summary>
        /// Without ReferenceLoadedAssemblies, GetAssemblies returns only this library here: the
        /// list is already non-empty, so its fallback to every loaded assembly does not run.
        /// </summary>
        CSharpOptimizationWithException = Optimization | WithException | ReferenceThisLibrary,
    }
}
