using System;

namespace PelsaVan.Text
{
	///<summary>概要: 文字列検索の方法を指定します。</summary>
	[Flags]
	public enum StringSearchOptions
	{
		None = 0,
		///<summary>大文字と小文字を区別しません。</summary>
		IgnoreCase = 0x1,
		///<summary>行ごとに検索します(行が個々の入力となり、^ と $ は行頭と行末に一致します)。</summary>
		EachLine = 0x2,
		///<summary>単語として一致するもののみを検索します(前後が単語文字でないこと)。</summary>
		AsWord = 0x4,
		///<summary>後方に向かって検索します。</summary>
		BackwardSearch = 0x8,
		///<summary>パターン中の空白を無視します。</summary>
		IgnorePatternWhitespace = 0x10,
		///<summary>パターンを正規表現として扱います。</summary>
		UseRegex = 0x20,
		///<summary>正規表現の ^ と $ を各行の先頭と末尾に一致させます。</summary>
		Multiline = 0x40,
		///<summary>正規表現の . を改行文字にも一致させます。</summary>
		Singleline = 0x80,
		///<summary>日本語の文字も \w などに一致する正規表現。</summary>
		UseJapanses = UseRegex,
		///<summary>. が改行文字にも一致する正規表現。</summary>
		DotMatchNewLine = UseRegex | Singleline,
		///<summary>行ごとに適用する正規表現。</summary>
		FromLineToLine = UseRegex | EachLine,
	}
}
