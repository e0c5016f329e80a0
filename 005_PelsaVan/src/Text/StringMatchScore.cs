using System;

namespace PelsaVan.Text
{
	/// <summary>
	/// How close a name is to the one searched for (<see cref="StringExtensions.BestMatch{T}(System.Collections.Generic.IEnumerable{T}, string, Func{T, string}, StringCompareOptions)"/>).
	/// Rank 3: equal, 2: one holds the other, 1: more than half of the longer one in common, 0: absolutely different.
	/// </summary>
	public struct StringMatchScore : IComparable<StringMatchScore>
	{
		private readonly int _rank;
		private readonly double _ratio;

		public StringMatchScore(int rank, double ratio)
		{
			_rank = rank;
			_ratio = ratio;
		}

		public int Rank => _rank;

		/// <summary>The longest common subsequence over the length of the longer text.</summary>
		public double Ratio => _ratio;

		public bool IsAbsolutelyDifferent => _rank <= 0;

		public int CompareTo(StringMatchScore other) => _rank != other._rank ? _rank.CompareTo(other._rank) : _ratio.CompareTo(other._ratio);

		/// <summary>The score of <paramref name="text"/> against <paramref name="target"/>, both already normalized.</summary>
		public static StringMatchScore Of(string text, string target)
		{
			if (text == null || target == null) return default(StringMatchScore);
			var max = Math.Max(text.Length, target.Length);
			var ratio = max == 0 ? 1.0 : (double)CommonLength(text, target) / max;
			if (text == target) return new StringMatchScore(3, ratio);
			if (text.Length > 0 && target.Length > 0 && (text.Contains(target) || target.Contains(text))) return new StringMatchScore(2, ratio);
			return new StringMatchScore(ratio > 0.5 ? 1 : 0, ratio);
		}

		private static int CommonLength(string a, string b)
		{
			var row = new int[b.Length + 1];
			foreach (var c in a)
			{
				var diagonal = 0;
				for (int j = 1; j <= b.Length; j++)
				{
					var above = row[j];
					row[j] = c == b[j - 1] ? diagonal + 1 : Math.Max(row[j], row[j - 1]);
					diagonal = above;
				}
			}
			return row[b.Length];
		}
	}
}
