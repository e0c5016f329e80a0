using System;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// 型の文字列表現の書式を表します。既定値は名前空間付きの C# の型名です。
    /// </summary>
    [Flags]
    public enum TypeStringFormats
    {
        /// <summary>名前空間付きで、組み込み型はキーワードで書く C# の型名。</summary>
        Default = 0,
        /// <summary>リフレクションの型名 (<see cref="Type.FullName"/>)。ほかのフラグは無視されます。</summary>
        None = 1,
        /// <summary>名前空間を省きます。</summary>
        WithoutNamespace = 2,
        /// <summary>組み込み型もキーワードでなく型名で書きます。</summary>
        WithoutKeyword = 4,
        /// <summary>名前空間の前に global:: を付けます。</summary>
        Global = 8,
    }
}
