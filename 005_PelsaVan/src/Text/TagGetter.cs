using System.Text.RegularExpressions;

namespace PelsaVan.Text
{
	///<summary>概要: 置換文字列のタグ(\#n, \@n)を展開する文字列を取得します。</summary>
	///<param name="source">置換中の文字列と一致部分の位置の情報。</param>
	///<param name="match">一致した部分。</param>
	///<param name="index">タグの番号(\#4 の 4)。</param>
	public delegate string TagGetter(StringEditArgs.TagSource source, Match match, int index);
}
