using System;

namespace PelsaVan
{
	/// <summary>
	/// 値に施す基本の一変数関数。Plus は恒等関数です。
	/// </summary>
	[Flags]
	public enum FundamentalUnaryFunctions
	{
		Plus = 0,
		Logarithmic = 1,
	}
}
