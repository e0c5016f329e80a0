using System;

namespace PelsaVan.Text
{
	/// <summary>語句を比べる前に文字列をどう揃えるか。</summary>
	[Flags]
	public enum StringCompareOptions
	{
		None = 0,
		/// 大文字と小文字を区別しません。
		IgnoreCase = 0x1,
		/// 空白を無視します。
		IgnoreBlank = 0x2,
		/// 全角と半角を区別しません。
		IgnoreWidth = 0x4,
		/// カタカナをひらがなとして比べます。
		IgnoreKatakana = 0x8,
		/// 丸囲みの数字と英字 (①、Ⓐ) を普通の文字として比べます。
		IgnoreCircled = 0x10,
		/// 英数字 (文字と数字) 以外を無視します。
		IgnoreNonAlphanumeric = 0x20,
		/// 括弧で囲まれた部分を無視します。
		SkipParenthesized = 0x40,
		/// 空白類の文字を無視します。
		SkipWhiteSpaceCodePoints = 0x80,
		/// 語を続ける文字 (結合文字、'_'、長音符などの修飾文字) を無視します。
		SkipDifferentWordExtensionCodePoints = 0x100,
		/// 記号と句読点を無視します。
		SkipDifferentSpecialCharactorCodePoints = 0x200,
		/// ハイフン類を語の区切り (空白) として扱います。
		ComplexComparisonWithHyphen = 0x400,
		/// 数字の並びを数値として比べます ("a2" &lt; "a10")。
		NumericValue = 0x800,

		/// 値としての文字列の既定の比べ方。
		VALUEDEFAULT = NumericValue,
		/// 名前を探すときの既定の比べ方。
		DefaultAlgolism = IgnoreCase | IgnoreBlank | IgnoreWidth | IgnoreKatakana | IgnoreCircled | NumericValue,
	}
}
