/*
 * Flags that ResolveRange tests in a fixed order, the search-based ones before Current,
 * BeginCurretLineEmptyChar and Limited; CoreString, MultiText, Files and Folder leave that range
 * as the whole text.
 */
using System;

namespace PelsaVan.Text
{
	///<summary>概要: 検索や置換の対象となる範囲を指定します。</summary>
	[Flags]
	public enum StringSearchPlaces
	{
		None = 0,
		///<summary>現在の選択範囲(選択範囲が無効な場合は文字列全体)。</summary>
		Current = 0x1,
		///<summary>選択開始位置を含む行の行頭から文字列の末尾まで。</summary>
		BeginCurretLineEmptyChar = 0x2,
		///<summary>選択開始位置以降(後方検索では以前)で最初に一致する範囲。</summary>
		CurrentOrAfter = 0x4,
		///<summary>現在の選択範囲を飛ばし、その次に一致する範囲。</summary>
		CurrentOrAfterSkip = 0x8,
		///<summary>編集中の文字列全体。</summary>
		CoreString = 0x10,
		///<summary>選択範囲を含む行全体に限定します。</summary>
		Limited = 0x20,
		///<summary>複数の編集者を対象とします。</summary>
		MultiText = 0x40,
		///<summary>ファイルを対象とします。</summary>
		Files = 0x80,
		///<summary>フォルダ内のファイルを対象とします。</summary>
		Folder = 0x100,
	}
}
