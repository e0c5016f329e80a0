using System;

namespace PelsaVan.Text
{
	/// <summary>
	/// 小数部の扱い。PRE0～PRE16 は小数点以下の桁数、FIX は末尾の 0 を残し、CROP は末尾の 0 を省きます。
	/// </summary>
	public enum DecimalPoint
	{
		PRE0 = 0, PRE1, PRE2, PRE3, PRE4, PRE5, PRE6, PRE7, PRE8,
		PRE9, PRE10, PRE11, PRE12, PRE13, PRE14, PRE15, PRE16,
		FIX = 0x100,
		CROP = 0x200,
	}
}
