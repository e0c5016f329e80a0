/*
 * Records how an origin string became a result string as a list of ranges, each pairing a span in
 * the origin with the span that replaced it. Add appends ranges without checking, and the other
 * members rely on their being in position order and not overlapping. Correct rewrites the
 * replacement texts and recomputes their result positions. Combine chains two consecutive edits
 * into one running from the first origin to the final result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace PelsaVan.Text
{
	///<summary>概要: 変更前の文字列、変更後の文字列(<see cref="StringSource.Text"/>)、およびその変更範囲。変更範囲は重ならず、位置の順に並びます。</summary>
	public class StringChangedRanges : StringSource
	{
		private readonly string _origin;
		private readonly List<ChangedRange> _list = new List<ChangedRange>();
		/// <summary>
		/// A read-only view over _list, so ranges added later through Add also appear in Ranges.
		/// </summary>
		private readonly ReadOnlyCollection<ChangedRange> _ranges;

		internal StringChangedRanges(string origin, string result)
			: base(result)
		{
			_origin = origin;
			_ranges = _list.AsReadOnly();
		}

		internal void Add(IndexRange inOrigin, IndexRange inResult)
		{
			_list.Add(new ChangedRange(this, inOrigin, inResult));
		}

		///<summary>概要: 変更前の文字列。</summary>
		public string Origin { get { return _origin; } }
		///<summary>概要: 変更範囲。</summary>
		public IList<ChangedRange> Ranges { get { return _ranges; } }

		///<summary>概要: 各変更範囲の変更後の文字列を<paramref name="corrector"/>の結果(nullは変更なし)に置き換えます。何も変わらない場合はこのインスタンスを返します。</summary>
		public StringChangedRanges Correct(Func<ChangedRange, string> corrector)
		{
			if (corrector == null) { return this; }
			// The corrector runs once per range; ToArray keeps it from running again in the
			// comparison below.
			var texts = _list.Select(range => corrector(range) ?? range.TextInResult).ToArray();
			if (texts.Zip(_list, (text, range) => text == range.TextInResult).All(same => same)) { return this; }
			var builder = new StringBuilder(Text.Length);
			var inResult = new List<IndexRange>();
			var last = 0;
			for (int i = 0; i < _list.Count; i++)
			{
				// Text between ranges is copied unchanged, and each range restarts where its new
				// text lands. With result abXcd, range (2,1) and corrector output YY, the text
				// becomes abYYcd and the range becomes (2,2), while the origin range is kept.
				builder.Append(Text, last, _list[i].InResult.Start - last);
				inResult.Add(new IndexRange(builder.Length, texts[i].Length));
				builder.Append(texts[i]);
				last = _list[i].InResult.Next;
			}
			builder.Append(Text, last, Text.Length - last);
			var result = new StringChangedRanges(_origin, builder.ToString());
			for (int i = 0; i < _list.Count; i++) { result.Add(_list[i].InOrigin, inResult[i]); }
			return result;
		}

		///<summary>概要: この変更に続く変更<paramref name="next"/>(変更前がこの変更後の文字列)を合わせ、この変更前から<paramref name="next"/>の変更後までの変更を作成します。接するか重なる変更範囲は1つにまとめられます。</summary>
		public StringChangedRanges Combine(StringChangedRanges next)
		{
			var result = new StringChangedRanges(_origin, next.Text);
			var first = _list;
			var second = next._list;
			// 中間の文字列での位置を基準に、両方の変更範囲を前から順にまとめる.
			// toOrigin, toResult は中間の位置から変更前、変更後の位置へのずれ.
			int i = 0, j = 0, toOrigin = 0, toResult = 0;
			while (i < first.Count || j < second.Count)
			{
				// The next group starts at the earlier of the two pending ranges, both measured in
				// the intermediate string: a first-edit range by its result span, a second-edit
				// range by its origin span.
				var begin = Math.Min(i < first.Count ? first[i].InResult.Start : int.MaxValue, j < second.Count ? second[j].InOrigin.Start : int.MaxValue);
				var end = begin;
				// Offsets left by earlier groups convert the intermediate start into positions in
				// the origin and in the final result.
				int beginOrigin = begin + toOrigin, beginResult = begin + toResult;
				for (var merged = true; merged;)
				{
					merged = false;
					// Ranges starting at or before the current end are absorbed, so touching
					// ranges merge too. The loop repeats while either list absorbed one, because
					// each absorption can extend end.
					if (i < first.Count && first[i].InResult.Start <= end)
					{
						end = Math.Max(end, first[i].InResult.Next);
						toOrigin += first[i].InOrigin.Length - first[i].InResult.Length;
						i++;
						merged = true;
					}
					if (j < second.Count && second[j].InOrigin.Start <= end)
					{
						end = Math.Max(end, second[j].InOrigin.Next);
						toResult += second[j].InResult.Length - second[j].InOrigin.Length;
						j++;
						merged = true;
					}
				}
				// For abc → aXYc (b replaced by XY) → aXY (c removed), the group spans 1 to 4 in
				// the middle string with both offsets at -1. That gives origin range (1,2), bc,
				// and result range (1,2), XY.
				result.Add(new IndexRange(beginOrigin, end + toOrigin - beginOrigin), new IndexRange(beginResult, end + toResult - beginResult));
			}
			return result;
		}

		///<summary>概要: 1つの変更範囲。</summary>
		public sealed class ChangedRange
		{
			private readonly StringChangedRanges _owner;
			private readonly IndexRange _in_origin;
			private readonly IndexRange _in_result;

			internal ChangedRange(StringChangedRanges owner, IndexRange inOrigin, IndexRange inResult)
			{
				_owner = owner;
				_in_origin = inOrigin;
				_in_result = inResult;
			}

			///<summary>概要: 変更前の文字列での範囲。</summary>
			public IndexRange InOrigin { get { return _in_origin; } }
			///<summary>概要: 変更後の文字列での範囲。</summary>
			public IndexRange InResult { get { return _in_result; } }
			///<summary>概要: 変更後の文字列のうちこの範囲の部分。</summary>
			public string TextInResult { get { return _owner.Text.Substring(_in_result.Start, _in_result.Length); } }
			///<summary>概要: 変更前の範囲の行数(改行の数+1)。</summary>
			public int LinesInOrigin { get { return Lines(_owner._origin, _in_origin); } }
			///<summary>概要: 変更後の範囲の行数(改行の数+1)。</summary>
			public int LinesInResult { get { return Lines(_owner.Text, _in_result); } }

			private static int Lines(string text, IndexRange range)
			{
				var count = 1;
				// Only '\n' is counted, so \r\n counts once and an empty range counts as one line.
				for (int i = range.Start; i < range.Next; i++) { if (text[i] == '\n') { count++; } }
				return count;
			}
		}
	}
}
