/*
 * Horizontal values take the low two bits and vertical values the next two; Near and Top are both
 * 0, so Default is 0.
 */
using System;

namespace PelsaVan.Text
{
	/// <summary>文字列の配置。水平方向の部分と垂直方向の部分を組み合わせて使います。</summary>
	[Flags]
	public enum TextAlignment
	{
		// 水平方向
		Near = 0x0,
		Center = 0x1,
		Far = 0x2,
		Left = Near,
		Right = Far,
		LEFT = Left,

		// 垂直方向
		Top = 0x0,
		Middle = 0x4,
		Bottom = 0x8,
		BaseLine = 0xC,

		// 組み合わせ
		Default = Near | Top,
		LeftTop = Left | Top,
		NearTop = Near | Top,
		RightTop = Right | Top,
		TopRight = RightTop,
		BottomRight = Right | Bottom,
		CenterMiddle = Center | Middle,
	}
}
