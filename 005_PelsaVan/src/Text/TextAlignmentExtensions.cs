/*
 * Splits and replaces the horizontal and vertical bits of a TextAlignment, and pads text to a
 * width by its horizontal part.
 */
using System;

namespace PelsaVan.Text
{
	public static class TextAlignmentExtensions
	{
		private const TextAlignment __horizontal = TextAlignment.Center | TextAlignment.Far;
		private const TextAlignment __vertical = TextAlignment.Middle | TextAlignment.Bottom;

		/// <summary>水平方向の部分だけを返します。</summary>
		public static TextAlignment Horizontal(this TextAlignment alignment) => alignment & __horizontal;

		/// <summary>垂直方向の部分だけを返します。</summary>
		public static TextAlignment Vertical(this TextAlignment alignment) => alignment & __vertical;

		/// <summary>水平方向の部分を置き換えます。</summary>
		public static TextAlignment Horizontal(this TextAlignment alignment, TextAlignment horizontal) => (alignment & __vertical) | (horizontal & __horizontal);

		/// <summary>垂直方向の部分を置き換えます。</summary>
		public static TextAlignment Vertical(this TextAlignment alignment, TextAlignment vertical) => (alignment & __horizontal) | (vertical & __vertical);

		/// <summary>
		/// 文字列を水平方向の配置に従って空白で <paramref name="length"/> 文字に揃えます。長すぎる文字列は
		/// <paramref name="overflowMark"/> が null ならそのまま、そうでなければ切り詰めて末尾をその印にします。
		/// </summary>
		public static string AlignText(this TextAlignment alignment, string text, int length, string overflowMark = null)
		{
			text = text ?? "";
			if (length <= 0 || text.Length == length)
				return text;
			if (text.Length > length)
			{
				if (overflowMark == null)
					return text;
				var mark = overflowMark.Length > length ? overflowMark.Substring(0, length) : overflowMark;
				// The mark replaces the tail: "abcdef" at width 4 with mark "…" gives "abc…"; a
				// mark longer than the width is itself cut.
				return text.Substring(0, length - mark.Length) + mark;
			}
			// Center|Far (3) matches no case and pads on the right like Near.
			switch (alignment.Horizontal())
			{
				case TextAlignment.Far:
					return text.PadLeft(length);
				case TextAlignment.Center:
					// Center puts the smaller half on the left: "ab" at width 5 has 3 spaces to
					// add, one left and two right.
					return text.PadLeft(text.Length + (length - text.Length) / 2).PadRight(length);
				default:
					return text.PadRight(length);
			}
		}
	}
}
