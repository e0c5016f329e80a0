using System;
using System.Drawing;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 2次元の添字を示します。
	/// </summary>
	[Serializable]
	public struct Indexes2 : IEquatable<Indexes2>
	{
		private readonly int _i;
		private readonly int _j;

		public Indexes2(int i, int j)
		{
			_i = i;
			_j = j;
		}

		public int I { get { return _i; } }
		public int J { get { return _j; } }

		/// <summary>
		/// 指定された量だけずらした添字を返します。
		/// </summary>
		public Indexes2 Offset(int i, int j)
		{
			return new Indexes2(_i + i, _j + j);
		}

		public Point ToPoint()
		{
			return new Point(_i, _j);
		}

		public bool Equals(Indexes2 other)
		{
			return _i == other._i && _j == other._j;
		}
		public override bool Equals(object obj)
		{
			return obj is Indexes2 && Equals((Indexes2)obj);
		}
		public override int GetHashCode()
		{
			// Order matters: (2, 3) hashes to 794 ^ 3 = 793, while (3, 2) gives 1191 ^ 2 = 1189.
			return (_i * 397) ^ _j;
		}
	}
}
