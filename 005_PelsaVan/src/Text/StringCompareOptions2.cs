using System;

namespace PelsaVan.Text
{
	/// <summary>名前を探すときの比べ方 (<see cref="StringExtensions.BestMatch{T}(System.Collections.Generic.IEnumerable{T}, string, Func{T, string}, StringCompareOptions2)"/>)。</summary>
	[Flags]
	public enum StringCompareOptions2
	{
		None = 0,
		/// 大文字と小文字を区別せず (インバリアント カルチャ) に比べます。
		EditInvariantIgnoreCase = 0x1,
	}
}
