using System;
using System.Globalization;

namespace PelsaVan.Text
{
	/// <summary>
	/// 数値の書式。下位ビットは解析に使う <see cref="NumberStyles"/> と同じ値で、その上に出力の形式、
	/// 小数部の省略、配置 (<see cref="TextAlignment"/> を 20 ビット左に寄せた値) を持ちます。
	/// </summary>
	[Flags]
	public enum ExtendedNumberStyles
	{
		None = 0,
		AllowLeadingWhite = NumberStyles.AllowLeadingWhite,
		AllowTrailingWhite = NumberStyles.AllowTrailingWhite,
		AllowLeadingSign = NumberStyles.AllowLeadingSign,
		AllowTrailingSign = NumberStyles.AllowTrailingSign,
		AllowParentheses = NumberStyles.AllowParentheses,
		AllowDecimalPoint = NumberStyles.AllowDecimalPoint,
		AllowThousands = NumberStyles.AllowThousands,
		AllowExponent = NumberStyles.AllowExponent,
		AllowCurrencySymbol = NumberStyles.AllowCurrencySymbol,
		/// 16進数で解析し、出力します。
		AllowHexSpecifier = NumberStyles.AllowHexSpecifier,
		Integer = NumberStyles.Integer,
		HexNumber = NumberStyles.HexNumber,
		Float = NumberStyles.Float | NumberStyles.AllowThousands,
		ParseMask = 0x3FF,

		/// 小数点以下を <see cref="System.Globalization.NumberFormatInfo.NumberDecimalDigits"/> 桁の固定小数点で出力します。
		Fixed = 0x1000,
		/// 仮数部の小数点以下を NumberDecimalDigits 桁とした指数表記で出力します。
		Exponent = 0x2000,
		/// Fixed も Exponent も無いときは、値を再現できる一般形式で出力します。
		KindMask = Fixed | Exponent,

		/// 小数部の末尾の 0 を省きます。小数部が無くなれば小数点も省きます。
		DecimalCrop = 0x4000,
		/// 小数部がすべて 0 のときは、小数点と小数部を省きます。
		RadixFormatEmpty = 0x8000,
		/// 指数が 0 のときは、指数部を省きます。
		NearZeroEsuObmit = 0x10000,

		/// 配置の各ビット (<see cref="TextAlignment"/> の Center, Far, Middle, Bottom)。どのビットにも名前があれば、
		/// 組み合わせた値もシリアル化できます。
		AlignCenter = 0x100000,
		AlignFar = 0x200000,
		AlignMiddle = 0x400000,
		AlignBottom = 0x800000,
		AlignmentMask = 0xF00000,
	}
}
