/*
 * Represents a 3×3 matrix as three immutable row vectors X, Y and Z and builds element access,
 * comparison and arithmetic on top of SpatialVector's own operators. Component access goes through
 * the row indexer and then the vector's indexer, so (i, j) positions and the flattened enumeration
 * follow the row order X, Y, Z. The * operator between two matrices is the row-by-row Multiply,
 * while the matrix product is the & operator and ~ is Transpose. ToInverse builds the adjugate and
 * divides by Determinant, and MatrixProduct relies on Transpose to turn the right operand's
 * columns into rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Spatial
{
	/// <summary>
	/// 3行3列の行列を表す型
	/// </summary>
	[Serializable]
	public struct SpatialMatrix : INumeric<SpatialMatrix>, IComparable<SpatialMatrix>, IEquatable<SpatialMatrix>, IEnumerable<SpatialVector>, IMatrix<double>
	{
		/// <summary>
		/// Rows are readonly; a default instance holds three default vectors.
		/// </summary>
		readonly SpatialVector _x;
		readonly SpatialVector _y;
		readonly SpatialVector _z;

		/// <summary>
		/// 行列のX行を表すベクトル値を取得します。
		/// </summary>
		public SpatialVector X { get { return this._x; } }

		/// <summary>
		/// 行列のY行を表すベクトル値を取得します。
		/// </summary>
		public SpatialVector Y { get { return this._y; } }

		/// <summary>
		/// 行列のZ行を表すベクトル値を取得します。
		/// </summary>
		public SpatialVector Z { get { return this._z; } }

		/// <summary>
		/// 指定した方向の行ベクトルを取得します。
		/// </summary>
		public SpatialVector this[SpatialIndex index] { get { return this[(int)index]; } }

		/// <summary>
		/// 指定した方向の行ベクトルを取得します。
		/// </summary>
		public SpatialVector this[int index]
		{
			get
			{
				// Same wrapping as the angle indexer: absolute value modulo 3, so 3 is row X and
				// -1 is row Y; the SpatialIndex indexer also lands here through the enum's numeric
				// value.
				switch (Math.Abs(index) % 3)
				{
					case 2: return this.Z;
					case 1: return this.Y;
					case 0:
					default: return this.X;
				}
			}
		}

		/// <summary>
		/// <see cref="SpatialMatrix"/>の値を指定して、<see cref="SpatialMatrix"/>型の新しいインスタンスを初期化します。
		/// </summary>
		public SpatialMatrix(double xx, double xy, double xz, double yx, double yy, double yz, double zx, double zy, double zz)
			: this(new SpatialVector(xx, xy, xz), new SpatialVector(yx, yy, yz), new SpatialVector(zx, zy, zz)) { }

		/// <summary>
		/// <see cref="SpatialMatrix"/>の値を指定して、<see cref="SpatialMatrix"/>型の新しいインスタンスを初期化します。
		/// </summary>
		public SpatialMatrix(SpatialVector x, SpatialVector y, SpatialVector z)
		{
			this._x = x;
			this._y = y;
			this._z = z;
		}

		#region Override members

		/// <summary>
		/// この<see cref="SpatialMatrix"/>を表す文字列を返します。
		/// </summary>
		public override string ToString()
		{
			// Each row is formatted by SpatialVector's own ToString and wrapped in braces.
			return "{" + this.X + "," + this.Y + "," + this.Z + "}";
		}

		/// <summary>
		/// <see cref="SpatialMatrix"/>のハッシュ値を返します。
		/// </summary>
		public override int GetHashCode()
		{
			// OR of the row hash codes; equal matrices hash alike, while different ones may
			// collide.
			return this.X.GetHashCode() | this.Y.GetHashCode() | this.Z.GetHashCode();
		}

		/// <summary>
		/// 指定した<see cref="Object"/>が、この<see cref="SpatialMatrix"/>と等しいかどうかを決定します。
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SpatialMatrix)) return false;
			else return this.Equals((SpatialMatrix)obj);
		}

		#endregion

		#region IEquatable members

		/// <summary>
		/// <see cref="SpatialMatrix"/>の等値比較を行います。
		/// </summary>
		public bool Equals(SpatialMatrix other)
		{
			// Equality delegates to SpatialVector == row by row.
			return other.X == this.X && other.Y == this.Y && other.Z == this.Z;
		}

		#endregion

		#region IComparable members

		/// <summary>
		/// 現在のインスタンスを同じ型の別のオブジェクトと比較し、現在のインスタンスと比較対象の値が同じかどうか決定します。
		/// </summary>
		public int CompareTo(SpatialMatrix other)
		{
			int v;

			// Lexicographic order: the first row that differs decides, so Y is compared only when
			// the X rows compare equal, and Z only when both X and Y do.
			v = this.X.CompareTo(other.X);
			if (v != 0) return v;
			v = this.Y.CompareTo(other.Y);
			if (v != 0) return v;
			v = this.Z.CompareTo(other.Z);
			if (v != 0) return v;

			return 0;
		}

		#endregion

		public SpatialMatrix Cast { get { return this; } }

		#region IEnumerable<SpatialVector> members

		IEnumerator<SpatialVector> IEnumerable<SpatialVector>.GetEnumerator()
		{
			yield return this.X;
			yield return this.Y;
			yield return this.Z;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			yield return this.X;
			yield return this.Y;
			yield return this.Z;
		}

		#endregion

		#region IMatrix members

		/// <summary>
		/// Reads row i through the wrapping indexer, then component j from that row vector.
		/// </summary>
		double IMatrix<double>.this[int i, int j] { get { return this[i][j]; } }

		int IMatrix.DimI { get { return 3; } }

		int IMatrix.DimJ { get { return 3; } }

		/// <summary>
		/// Dim counts all nine entries, while DimI and DimJ give three rows and three columns.
		/// </summary>
		int IDimension.Dim { get { return 3 * 3; } }

		TensorTypes IDimension.Type { get { return TensorTypes.Vector2; } }

		/// <summary>
		/// Enumerates the nine positions in row-major order; for example, ix 5 becomes (5 / 3, 5 %
		/// 3) = (1, 2).
		/// </summary>
		IEnumerable<Indexes2> IKeyCollection<Indexes2>.Indexes { get { return Enumerable.Range(0, 3 * 3).Select(ix => new Indexes2(ix / 3, ix % 3)); } }

		IEnumerator<double> IEnumerable<double>.GetEnumerator()
		{
			// Flattens the rows in X, Y, Z order, with each row contributing its own double
			// enumeration.
			return ((IEnumerable<SpatialVector>)this).AsEnumerable().SelectMany(vec => ((IEnumerable<double>)vec).AsEnumerable()).GetEnumerator();
		}

		double IKeyValueCollection<Indexes2, double>.this[Indexes2 index] { get { return this[index.I][index.J]; } }

		#endregion

		#region Operator

		/// <summary>
		/// 左辺と右辺が等値である場合に値 true を返し、それ以外の場合は false を返します。
		/// </summary>
		public static bool operator ==(SpatialMatrix left, SpatialMatrix right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// 左辺と右辺が異なる場合に値 true を返し、それ以外の場合は false を返します。
		/// </summary>
		public static bool operator !=(SpatialMatrix left, SpatialMatrix right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// 単項プラス演算を実行します。
		/// </summary>
		public static SpatialMatrix operator +(SpatialMatrix value)
		{
			return value;
		}

		/// <summary>
		/// 単項マイナス演算を実行します。
		/// </summary>
		public static SpatialMatrix operator -(SpatialMatrix value)
		{
			return value.ToMinus();
		}

		/// <summary>
		/// 加算演算を実行します。
		/// </summary>
		public static SpatialMatrix operator +(SpatialMatrix left, SpatialMatrix right)
		{
			return left.Add(right);
		}

		/// <summary>
		/// 減算演算を実行します。
		/// </summary>
		public static SpatialMatrix operator -(SpatialMatrix left, SpatialMatrix right)
		{
			// Subtraction is addition of the negated right side.
			return left.Add(right.ToMinus());
		}

		/// <summary>
		/// 乗算演算を実行します。
		/// </summary>
		public static SpatialMatrix operator *(SpatialMatrix left, SpatialMatrix right)
		{
			return left.Multiply(right);
		}

		/// <summary>
		/// 乗算演算を実行します。
		/// </summary>
		public static SpatialMatrix operator *(double left, SpatialMatrix right)
		{
			return right.Multiply(left);
		}

		/// <summary>
		/// 乗算演算を実行します。
		/// </summary>
		public static SpatialMatrix operator *(SpatialMatrix left, double right)
		{
			return left.Multiply(right);
		}

		/// <summary>
		/// 除算演算を実行します。
		/// </summary>
		public static SpatialMatrix operator /(SpatialMatrix left, double right)
		{
			// A zero divisor makes the factor infinite, which is the path ToInverse takes for a
			// singular matrix.
			return left.Multiply(1 / right);
		}

		/// <summary>
		/// 転置演算を実行します。
		/// </summary>
		public static SpatialMatrix operator ~(SpatialMatrix value)
		{
			return value.Transpose();
		}

		/// <summary>
		/// 行列積演算を実行します。
		/// </summary>
		public static SpatialMatrix operator &(SpatialMatrix left, SpatialMatrix right)
		{
			return left.MatrixProduct(right);
		}

		/// <summary>
		/// 行列式を取得します。
		/// </summary>
		public double Determinant()
		{
			// Rule of Sarrus: the three products along the down-right diagonals minus the three
			// along the up-right ones. Example: a diagonal matrix (2, 4, 5) gives 2·4·5 = 40,
			// because every other term is zero.
			return this.X.X * this.Y.Y * this.Z.Z + this.X.Y * this.Y.Z * this.Z.X + this.X.Z * this.Y.X * this.Z.Y - this.X.X * this.Y.Z * this.Z.Y - this.X.Y * this.Y.X * this.Z.Z - this.X.Z * this.Y.Y * this.Z.X;
		}

		/// <summary>
		/// このオブジェクトの値と指定したオブジェクトの加算結果を取得します。
		/// </summary>
		public SpatialMatrix Add(SpatialMatrix value)
		{
			return new SpatialMatrix(this.X + value.X, this.Y + value.Y, this.Z + value.Z);
		}

		/// <summary>
		/// このオブジェクトの値と指定したオブジェクトの減算結果を取得します。
		/// </summary>
		public SpatialMatrix Substruct(SpatialMatrix value)
		{
			return new SpatialMatrix(this.X - value.X, this.Y - value.Y, this.Z - value.Z);
		}

		/// <summary>
		/// このオブジェクトの値と指定したオブジェクトの行ごとの乗算結果を取得します。
		/// </summary>
		public SpatialMatrix Multiply(SpatialMatrix value)
		{
			// Each row of this is combined with the matching row of value through SpatialVector's
			// * operator; rows never mix.
			return new SpatialMatrix(this.X * value.X, this.Y * value.Y, this.Z * value.Z);
		}

		/// <summary>
		/// このオブジェクトの値の符号を反転した結果を取得します。
		/// </summary>
		public SpatialMatrix ToMinus()
		{
			return new SpatialMatrix(
				-this.X,
				-this.Y,
				-this.Z);
		}

		/// <summary>
		/// このオブジェクトの逆行列を取得します。
		/// </summary>
		public SpatialMatrix ToInverse()
		{
			// Entries are the cofactors placed transposed (the adjugate), so row X holds the
			// cofactors of column X. Example: for diagonal (2, 4, 5) the first entry is 4·5 = 20,
			// and 20 / 40 = 0.5. With a determinant of zero the division goes through
			// Multiply(1/0), so entries come out infinite or NaN rather than raising an exception.
			return new SpatialMatrix(
				+(this.Y.Y * this.Z.Z - this.Y.Z * this.Z.Y), -(this.X.Y * this.Z.Z - this.X.Z * this.Z.Y), +(this.X.Y * this.Y.Z - this.X.Z * this.Y.Y),
				-(this.Y.X * this.Z.Z - this.Y.Z * this.Z.X), +(this.X.X * this.Z.Z - this.X.Z * this.Z.X), -(this.X.X * this.Y.Z - this.X.Z * this.Y.X),
				+(this.Y.X * this.Z.Y - this.Y.Y * this.Z.X), -(this.X.X * this.Z.Y - this.X.Y * this.Z.X), +(this.X.X * this.Y.Y - this.X.Y * this.Y.X)
				) / this.Determinant();
		}

		/// <summary>
		/// このオブジェクトの値と指定した値の乗算結果を取得します。
		/// </summary>
		public SpatialMatrix Multiply(double value)
		{
			return new SpatialMatrix(
				this.X * value,
				this.Y * value,
				this.Z * value);
		}

		/// <summary>
		/// このオブジェクトの値を転置した結果を取得します。
		/// </summary>
		public SpatialMatrix Transpose()
		{
			// Element (i, j) of the result is element (j, i) of this, so the columns of this
			// become its rows.
			return new SpatialMatrix(
				this.X.X, this.Y.X, this.Z.X,
				this.X.Y, this.Y.Y, this.Z.Y,
				this.X.Z, this.Y.Z, this.Z.Z);
		}

		/// <summary>
		/// このオブジェクトの値と指定したオブジェクトの行列積の演算結果を取得します。
		/// </summary>
		public SpatialMatrix MatrixProduct(SpatialMatrix value)
		{
			// Transposing value turns its columns into rows, so entry (i, j) of the result pairs
			// row i of this with column j of value through SpatialVector's & operator.
			var v = value.Transpose();
			return new SpatialMatrix(
				this.X & v.X, this.X & v.Y, this.X & v.Z,
				this.Y & v.X, this.Y & v.Y, this.Y & v.Z,
				this.Z & v.X, this.Z & v.Y, this.Z & v.Z);
		}

		#endregion
	}
}
