using System;

namespace PelsaVan.Text
{
	/// <summary>Options of <see cref="StringExtensions.Split(string, System.Collections.Generic.IList{string}, StringSplitAdditionalOptions)"/>.</summary>
	[Flags]
	public enum StringSplitAdditionalOptions
	{
		None = 0,
		/// 空の要素を除きます。
		RemoveEmptyEntries = 0x1,
		/// 区切りを次の要素の先頭に残します。
		TrimStartSpace = 0x2,
	}
}
