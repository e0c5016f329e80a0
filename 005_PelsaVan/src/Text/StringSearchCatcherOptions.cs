using System;

namespace PelsaVan.Text
{
	/// <summary>Options of <see cref="StringExtensions.RangeOf"/>.</summary>
	[Flags]
	public enum StringSearchCatcherOptions
	{
		None = 0,
		/// 囲みの文字を範囲に含めます。
		SearchOuter = 0x1,
	}
}
