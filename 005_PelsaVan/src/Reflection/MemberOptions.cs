/*
 * Modifiers as separate bits, so they combine: Public | Static is 3, and Public | Override is 5.
 */
using System;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// <see cref="ClrCodeBuilder"/> が書くメンバーの修飾を表します。
    /// </summary>
    [Flags]
    public enum MemberOptions
    {
        None = 0,
        Public = 1,
        Static = 1 << 1,
        Override = 1 << 2,
        /// <summary>コンストラクターを基底のコンストラクターと同じ引数で書き、引数をそのまま基底へ渡します。</summary>
        ParentArguemt = 1 << 3,
    }
}
