using System;

namespace PelsaVan.Text
{
	///<summary>概要: 置換文字列の解釈と置換の方法を指定します。</summary>
	[Flags]
	public enum StringEditOptions
	{
		None = 0,
		///<summary>\t \r \n \\ を制御文字として展開します。</summary>
		UseRegexTag = 0x1,
		///<summary>\0 から \9 を一致したグループの文字列として展開します。</summary>
		UseMatchTag = 0x2,
		///<summary>\2U \3L をグループの文字列の大文字化、小文字化として展開します。</summary>
		UseCaseTag = 0x4,
		///<summary>\#n を<see cref="StringEditArgs.TextTagFunction"/>の文字列として展開します。</summary>
		UseTextTag = 0x8,
		///<summary>\@@ \@n を<see cref="StringEditArgs.NumberTagFunction"/>の番号として展開します。</summary>
		UseNumberTag = 0x10,
		///<summary>置換の前後で一致部分の行数を保ちます。</summary>
		KeepSameNumberOfLines = 0x20,
		///<summary>各入力(行ごとの場合は各行)で最初に一致した部分のみを置換します。一致タグを使用します。</summary>
		ReplaceOnce = 0x40 | UseMatchTag,
		///<summary>行ごとに置換します。一致タグと行のテキストタグを使用します。</summary>
		FromLineToLine = 0x80 | UseMatchTag | UseTextTag,
	}
}
