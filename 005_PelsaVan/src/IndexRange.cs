/*
 * A half-open range [Start, Next) of positions, with helpers to take the parts before and after
 * it, to clamp it into bounds and to widen it to whole lines of text. It is valid only when start
 * and length are both zero or more. Equality compares the raw fields, so two different invalid
 * ranges are not equal.
 */
using System;

namespace PelsaVan
{
	///<summary>概要: 文字列などの連続した要素の範囲(開始位置と長さ)を表します。既定値は位置0の空の範囲で、<see cref="Invalid"/>とは異なります。</summary>
	[Serializable]
	public struct IndexRange : IEquatable<IndexRange>
	{
		private readonly int _start;
		private readonly int _length;

		public IndexRange(int start, int length)
		{
			_start = start;
			_length = length;
		}

		///<summary>概要: 範囲の開始位置。</summary>
		public int Start { get { return _start; } }
		///<summary>概要: 範囲の長さ。</summary>
		public int Length { get { return _length; } }
		///<summary>概要: 範囲の直後の位置(終端を含まない)。</summary>
		public int Next { get { return _start + _length; } }
		///<summary>概要: 範囲が有効(開始位置と長さが共に0以上)か否か。</summary>
		public bool IsValid { get { return _start >= 0 && _length >= 0; } }
		///<summary>概要: 位置0からこの範囲の直前までの範囲。</summary>
		public IndexRange Before { get { return IsValid ? new IndexRange(0, _start) : Invalid; } }

		///<summary>概要: 無効な範囲。</summary>
		public static IndexRange Invalid { get { return new IndexRange(-1, -1); } }
		///<summary>概要: 位置0から指定された長さの範囲を作成します。</summary>
		public static IndexRange FromLength(int length) { return new IndexRange(0, length); }
		///<summary>概要: 指定された位置の空の範囲を作成します。</summary>
		public static IndexRange FromStartEmpty(int start) { return new IndexRange(start, 0); }

		///<summary>概要: 指定された範囲<paramref name="whole"/>のうち、この範囲より後の部分を取得します。</summary>
		public IndexRange After(IndexRange whole)
		{
			// Example: [2, 4) after whole [0, 10) is [4, 10); when whole ends before Next, the
			// length is 0.
			return new IndexRange(Next, Math.Max(0, whole.Next - Next));
		}
		///<summary>概要: この範囲を<paramref name="bounds"/>の内側に収めます。<paramref name="clamp"/>がfalseの場合、収まらない範囲は<see cref="Invalid"/>となります。</summary>
		public IndexRange In(IndexRange bounds, bool clamp)
		{
			// An invalid range passes through unchanged, even when clamping is asked for.
			if (!IsValid) { return this; }
			if (bounds.Contains(this)) { return this; }
			if (!clamp) { return Invalid; }
			// Start is clamped into [bounds.Start, bounds.Next], then next into [start,
			// bounds.Next]. Example: [2, 10) in [5, 8) gives [5, 8), and [10, 12) in [0, 5) gives
			// the empty range at 5.
			var start = Math.Min(Math.Max(_start, bounds.Start), bounds.Next);
			var next = Math.Min(Math.Max(Next, start), bounds.Next);
			return new IndexRange(start, next - start);
		}
		///<summary>概要: 指定された範囲がこの範囲の内側にあるか否かを取得します。</summary>
		public bool Contains(IndexRange inner)
		{
			return IsValid && inner.IsValid && _start <= inner.Start && inner.Next <= Next;
		}
		///<summary>概要: 開始位置を保ったまま長さを変更した範囲を取得します。</summary>
		public IndexRange ChangeLength(int length) { return new IndexRange(_start, length); }
		///<summary>概要: 開始位置を保ったまま長さを加算した範囲を取得します。</summary>
		public IndexRange AddLength(int delta) { return new IndexRange(_start, _length + delta); }
		///<summary>概要: この範囲を<paramref name="text"/>の行頭から行末(改行文字を除く)まで広げた範囲を取得します。</summary>
		public IndexRange ExpandToLines(string text)
		{
			var start = Math.Min(Math.Max(_start, 0), text.Length);
			// Example: in "ab\r\ncd", the range [1, 4) ends on the line break. Next drops back to
			// 2 and the range widens to [0, 2), the first line only.
			var next = Math.Min(Math.Max(Next, start), text.Length);
			// 行末の改行までを含む範囲は、その次の行を含めない.
			if (next > start && text[next - 1] == '\n')
			{
				next--;
				if (next > start && text[next - 1] == '\r') { next--; }
			}
			// Only '\n' marks a line start when scanning back, while either '\r' or '\n' ends the
			// line going forward.
			while (start > 0 && text[start - 1] != '\n') { start--; }
			while (next < text.Length && text[next] != '\n' && text[next] != '\r') { next++; }
			return new IndexRange(start, next - start);
		}

		public bool Equals(IndexRange other) { return _start == other._start && _length == other._length; }
		public override bool Equals(object obj) { return obj is IndexRange && Equals((IndexRange)obj); }
		public override int GetHashCode() { return unchecked(_start * 397 ^ _length); }
		public static bool operator ==(IndexRange a, IndexRange b) { return a.Equals(b); }
		public static bool operator !=(IndexRange a, IndexRange b) { return !a.Equals(b); }
		public override string ToString() { return IsValid ? "[" + _start + ", " + Next + ")" : "Invalid"; }
	}
}
