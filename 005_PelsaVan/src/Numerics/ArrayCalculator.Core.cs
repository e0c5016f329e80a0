/*
 * Low-level dense numeric routines on double arrays: products of matrices and vectors, copying,
 * filling, row and column swaps, and in-place inversion or factoring by Gauss-Jordan, Gauss
 * elimination, LU, LDU and unnormalized QR. Products and copies pin the arrays and walk them by
 * pointer, relying on a double[,] being stored row by row, so shapes must match the offsets used.
 * The factoring routines that check pivots overwrite their inputs and report a pivot or column
 * norm below epsilon as false or a reduced dimension. Swaps are recorded in int arrays of the kind
 * PivotSign and UnsafePivotRerease read.
 */
using System;

namespace PelsaVan.Numerics
{
	internal static partial class ArrayCalculator
	{
		/// <summary>
		/// ベクトルの内積。<paramref name="a"/>は連続して、<paramref name="b"/>は<paramref name="stride"/>おきに進みます。
		/// </summary>
		private unsafe static double Multiply(int length, double* a, double* b, int stride)
		{
			// The loop ends when a reaches a + length, so length 0 returns 0.0, and b needs
			// (length - 1) * stride + 1 readable elements. With stride 1 this is a plain dot
			// product; with a column count as stride, b walks down one matrix column.
			double answer = 0.0;
			double* aend = a + length;
			while (a != aend)
			{
				answer += *(a++) * *b;
				b += stride;
			}
			return answer;
		}
		/// <summary>
		/// 行列の積。
		/// </summary>
		private unsafe static void Multiply(double[,] answer, double[,] a, double[,] b)
		{
			// In row-major storage, row i of a starts at offset i * dim_k and column j of b starts
			// at offset j with step dim_j. This holds only if a has dim_k columns and b has dim_j
			// columns. ans walks answer in the same order as the i, j loops. Example: a 2×3 times
			// a 3×2 gives answer[1, 0] as a's elements 3..5 dotted with b's elements 0, 2, 4.
			int dim_i = Matrixs.DimI(answer), dim_j = Matrixs.DimJ(answer), dim_k = Matrixs.DimJ(a);
			fixed (double* ap = a)
			fixed (double* bp = b)
			fixed (double* ansp = answer)
			{
				double* ans = ansp;
				for (int i = 0; i < dim_i; ++i)
				{
					for (int j = 0; j < dim_j; ++j)
					{ *(ans++) = Multiply(dim_k, ap + i * dim_k, bp + j, dim_j); }
				}
			}
		}
		/// <summary>
		/// 行列と縦ベクトルの積。
		/// </summary>
		private unsafe static void Multiply(double[,] answer, double[,] a, double[] b)
		{
			fixed (double* ansp = answer)
			{ Multiply(Matrixs.DimI(answer), ansp, a, b); }
		}
		/// <summary>
		/// 横ベクトルと行列の積。
		/// </summary>
		private unsafe static void Multiply(double[,] answer, double[] a, double[,] b)
		{
			fixed (double* ansp = answer)
			{ Multiply(Matrixs.DimJ(answer), ansp, a, b); }
		}
		private unsafe static void Multiply(double[] answer, double[,] a, double[] b)
		{
			fixed (double* ansp = answer)
			{ Multiply(answer.Length, ansp, a, b); }
		}
		private unsafe static void Multiply(double[] answer, double[] a, double[,] b)
		{
			fixed (double* ansp = answer)
			{ Multiply(answer.Length, ansp, a, b); }
		}
		/// <summary>
		/// Element i is row i of a dotted with b. Since dim_k is b.Length, a must have exactly
		/// b.Length columns, or later rows start at the wrong offset.
		/// </summary>
		private unsafe static void Multiply(int length, double* answer, double[,] a, double[] b)
		{
			int dim_k = b.Length;
			fixed (double* ap = a)
			fixed (double* bp = b)
			{
				for (int i = 0; i < length; ++i)
				{ answer[i] = Multiply(dim_k, ap + i * dim_k, bp, 1); }
			}
		}
		/// <summary>
		/// Element j is a dotted with column j of b, stepping length elements per row, so b must
		/// have exactly length columns.
		/// </summary>
		private unsafe static void Multiply(int length, double* answer, double[] a, double[,] b)
		{
			fixed (double* ap = a)
			fixed (double* bp = b)
			{
				for (int j = 0; j < length; ++j)
				{ answer[j] = Multiply(a.Length, ap, bp + j, length); }
			}
		}
		/// <summary>
		/// 縦ベクトルと横ベクトルの積(外積)。
		/// </summary>
		private unsafe static void Multiply(double[,] answer, double[] a, double[] b)
		{
			// Row-major fill with answer[i, j] = a[i] * b[j] and ans advancing once per pair, so
			// answer must have b.Length columns and at least a.Length rows.
			fixed (double* ansp = answer)
			{
				double* ans = ansp;
				for (int i = 0; i < a.Length; ++i)
				{
					for (int j = 0; j < b.Length; ++j)
					{ *(ans++) = a[i] * b[j]; }
				}
			}
		}

		private unsafe static void CopyValue(int length, double* a, double* answer)
		{
			double* aend = a + length;
			while (a != aend)
			{ *(answer++) = *(a++); }
		}
		private unsafe static void CopyValues(double[,] a, double[,] answer)
		{
			// Copies answer.Length values in storage order, so a must hold at least that many;
			// with equal shapes this is a full copy.
			fixed (double* ap = a)
			fixed (double* ansp = answer)
			{ CopyValue(answer.Length, ap, ansp); }
		}
		/// <summary>
		/// 左上の<paramref name="dimI"/>行<paramref name="dimJ"/>列をコピーします。
		/// </summary>
		private unsafe static void CopyValues(int dimI, int dimJ, int dimFromJ, int dimAnsJ, double[,] a, double[,] answer)
		{
			// Rows are located through each array's own column count, dimFromJ for a and dimAnsJ
			// for answer, so a block can move between matrices of different widths.
			fixed (double* ap = a)
			fixed (double* ansp = answer)
			{
				for (int i = 0; i < dimI; ++i)
				{ CopyValue(dimJ, ap + i * dimFromJ, ansp + i * dimAnsJ); }
			}
		}

		private unsafe static void SetValue(int length, double* answer, Func<int, double> value)
		{
			for (int i = 0; i < length; ++i)
			{ answer[i] = value(i); }
		}
		private static void SetValue(double[,] answer, Func<int, int, double> value)
		{
			int dim_i = Matrixs.DimI(answer), dim_j = Matrixs.DimJ(answer);
			for (int i = 0; i < dim_i; ++i)
				for (int j = 0; j < dim_j; ++j)
				{ answer[i, j] = value(i, j); }
		}
		private unsafe static void SetAll(int length, double* answer, double value)
		{
			double* ansend = answer + length;
			while (answer != ansend)
			{ *(answer++) = value; }
		}
		/// <summary>
		/// 対角の<paramref name="dim"/>個を<paramref name="value"/>に、それ以外を0にします。
		/// </summary>
		private unsafe static void SetDiag(int dim, double[,] answer, double value)
		{
			// Clearing the whole storage first means diagonal entries beyond dim also end up 0.
			fixed (double* ansp = answer)
			{ SetAll(answer.Length, ansp, 0.0); }
			for (int i = 0; i < dim; ++i)
			{ answer[i, i] = value; }
		}

		/// <summary>
		/// Swaps columns i and n over the first dim rows.
		/// </summary>
		private static void SwapColumn(int dim, double[,] m, int i, int n)
		{
			for (int k = 0; k < dim; ++k)
			{
				var temp = m[k, i];
				m[k, i] = m[k, n];
				m[k, n] = temp;
			}
		}
		/// <summary>
		/// Swaps rows i and n over the first dim columns.
		/// </summary>
		private static void SwapLow(int dim, double[,] m, int i, int n)
		{
			for (int k = 0; k < dim; ++k)
			{
				var temp = m[i, k];
				m[i, k] = m[n, k];
				m[n, k] = temp;
			}
		}
		private static void Transpose(int dimI, int dimJ, double[,] answer, double[,] a)
		{
			for (int i = 0; i < dimI; ++i)
				for (int j = 0; j < dimJ; ++j)
				{ answer[j, i] = a[i, j]; }
		}

		private static double ProductDiag(int dimI, int dimJ, double[,] m)
		{
			// The product starts at 1.0, so an empty matrix yields 1, and only the leading
			// min(dimI, dimJ) diagonal entries are used. After an LU decomposition, this product
			// times the PivotSign of the row permutation is the determinant.
			double answer = 1.0;
			for (int k = Math.Min(dimI, dimJ) - 1; k >= 0; --k)
			{ answer *= m[k, k]; }
			return answer;
		}
		/// <summary>
		/// 置換の符号(偶置換で1、奇置換で-1)。
		/// </summary>
		private static double PivotSign(int[] pivot)
		{
			// Each cycle of the permutation is walked once, flipping the sign at every step after
			// its first element, so a cycle of length L flips L - 1 times. Example: {1, 2, 0}
			// visits 1 and 2 from 0, two flips, sign 1; {1, 0} gives one flip, -1. pivot must be a
			// permutation of 0..Length-1.
			double sign = 1.0;
			var visited = new bool[pivot.Length];
			for (int i = 0; i < pivot.Length; ++i)
			{
				for (int k = pivot[i]; !visited[i] && k != i; k = pivot[k])
				{ sign = -sign; visited[k] = true; }
				visited[i] = true;
			}
			return sign;
		}

		/// <summary>
		/// ピボットの交換を元に戻します。<see cref="MatrixCalculator.PivotRerease"/>と同じ手順です。
		/// </summary>
		private static void UnsafePivotRerease(int dim, Action<int, int> swap, int[] pivot)
		{
			// A visited entry is marked by replacing it with its bitwise complement, which is
			// negative for any index ≥ 0. The final loop complements every entry again, so pivot
			// is unchanged on return, and all entries must be non-negative on entry. Each cycle is
			// walked from its first index i, calling swap(i, k) for each further member k: {1, 2,
			// 0} calls swap(0, 1), then swap(0, 2).
			for (int i = 0; i < dim; ++i)
			{
				if (pivot[i] < 0) continue;
				int a = i;
				int k = pivot[i];
				pivot[i] = ~pivot[i];
				while (a != k)
				{
					swap(a, k);
					int x = pivot[k];
					pivot[k] = ~pivot[k];
					k = x;
				}
			}
			for (int i = 0; i < dim; ++i)
			{ pivot[i] = ~pivot[i]; }
		}

		// 両方向にピボット選択行う(列を交換する)
		private static bool UnsafeGaussJordan(int dim, double[,] inverse, int[] pivotX, double epsilon)
		{
			// In row k, the largest |value| from column k onward is chosen as the pivot, its
			// column is swapped into place, and the swap is recorded in pivotX; the recorded swaps
			// are not undone here.
			for (int k = 0; k < dim; ++k)
			{
				double sp_value = Math.Abs(inverse[k, k]);
				int sp_i = k;
				for (int i = k + 1; i < dim; ++i)
				{
					if (sp_value < Math.Abs(inverse[k, i]))
					{ sp_value = Math.Abs(inverse[k, i]); sp_i = i; }
				}
				// A pivot below epsilon returns false, with inverse and pivotX already partly
				// modified.
				if (sp_value < epsilon) return false;

				var temp_p = pivotX[k]; pivotX[k] = pivotX[sp_i]; pivotX[sp_i] = temp_p;
				SwapColumn(dim, inverse, k, sp_i);

				double val = 1.0 / inverse[k, k];
				// Setting the pivot slot to 1 before scaling leaves 1/pivot there, which lets the
				// same array end up holding the inverse. For the 1×1 matrix [4], the slot ends at
				// 0.25.
				inverse[k, k] = 1.0;
				for (int j = 0; j < dim; ++j)
				{ inverse[k, j] *= val; }

				for (int i = 0; i < dim; ++i)
				{
					if (i == k) continue;
					double temp = inverse[i, k];
					// Likewise, zeroing column k before the row update leaves -temp/pivot there.
					inverse[i, k] = 0.0;
					for (int j = 0; j < dim; ++j)
					{ inverse[i, j] -= inverse[k, j] * temp; }
				}
			}
			return true;
		}

		// 行のみピボット交換(列の交換を記録)
		private static bool UnsafeGaussElimination(int dim, double[,] inverse, double[,] value, int[] pivotX, double epsilon)
		{
			// value is reduced to upper triangular form, and every row operation and column swap
			// is repeated on inverse. Back substitution then solves against value's triangle. Both
			// arrays are overwritten, and a near-zero pivot returns false part way through.
			for (int k = 0; k < dim; ++k)
			{
				double sp_value = Math.Abs(value[k, k]);
				int sp_i = k;
				for (int i = k + 1; i < dim; ++i)
				{
					if (sp_value < Math.Abs(value[k, i]))
					{ sp_value = Math.Abs(value[k, i]); sp_i = i; }
				}
				if (sp_value < epsilon) return false;

				var temp_p = pivotX[k]; pivotX[k] = pivotX[sp_i]; pivotX[sp_i] = temp_p;
				SwapColumn(dim, inverse, k, sp_i);
				SwapColumn(dim, value, k, sp_i);

				for (int i = k + 1; i < dim; ++i)
				{
					// The factor is taken before the j loop because value[i, k] itself changes
					// inside it, becoming zero at j == k.
					double tern_zero = value[i, k] / value[k, k];
					for (int j = 0; j < dim; ++j)
					{
						inverse[i, j] -= inverse[k, j] * tern_zero;
						value[i, j] -= value[k, j] * tern_zero;
					}
				}
			}

			// Rows are solved from the bottom. Row k of inverse is divided by the pivot, then
			// removed from every row above it, so each row is final before it is used.
			for (int k = dim - 1; k >= 0; --k)
			{
				for (int j = 0; j < dim; ++j)
				{
					inverse[k, j] /= value[k, k];
					for (int i = k - 1; i >= 0; --i)
					{ inverse[i, j] -= value[i, k] * inverse[k, j]; }
				}
			}
			return true;
		}

		/// <summary>
		/// 行の交換を伴うLU分解(Lの対角は1)。<paramref name="pivotX"/>があれば、0の枢軸の行と列を末尾へ送り次元を縮めます。
		/// </summary>
		/// <returns>分解できた次元。<paramref name="pivotX"/>がなく0の枢軸に会ったときは0。</returns>
		private static int UnsafeLUDecomposition(int dim, double[,] lu, int[] pivotY, int[] pivotX, double epsilon)
		{
			// Column k is completed in place. Rows 0..k subtract the products that finish U's
			// column, rows below finish L's column before the division, and the largest magnitude
			// from row k down becomes the pivot.
			for (int k = 0; k < dim; ++k)
			{
				int i, j;
				for (i = 0; i <= k; ++i)
					for (j = 0; j < i; ++j)
					{ lu[i, k] -= lu[i, j] * lu[j, k]; }

				int sp_i = k;
				double sp_value = Math.Abs(lu[k, k]);
				for (i = k + 1; i < dim; ++i)
				{
					for (j = 0; j < k; ++j)
					{ lu[i, k] -= lu[i, j] * lu[j, k]; }
					if (sp_value < Math.Abs(lu[i, k]))
					{ sp_value = Math.Abs(lu[i, k]); sp_i = i; }
				}

				// With pivotX, a near-zero pivot's row and column are swapped with the last active
				// ones, which are then cleared; dim shrinks by one and k-- repeats column k with
				// the moved data. The returned dim is the size of the part that could be factored.
				if (sp_value < epsilon)
				{
					if (pivotX == null) return 0;

					dim--;
					var temp = pivotX[k]; pivotX[k] = pivotX[dim]; pivotX[dim] = temp;
					temp = pivotY[k]; pivotY[k] = pivotY[dim]; pivotY[dim] = temp;
					for (j = 0; j < dim; ++j)
					{
						lu[k, j] = lu[dim, j];
						lu[j, k] = lu[j, dim];
					}
					for (j = 0; j < dim; ++j)
					{
						lu[dim, j] = 0.0;
						lu[j, dim] = 0.0;
					}
					// The loops above overwrite lu[k, k], so the diagonal entry is moved
					// separately.
					lu[k, k] = lu[dim, dim];
					lu[dim, dim] = 0.0;
					k--;
				}
				else
				{
					// Rows are swapped across all dim columns, carrying along the L multipliers
					// already stored to the left of column k.
					var temp = pivotY[k]; pivotY[k] = pivotY[sp_i]; pivotY[sp_i] = temp;
					SwapLow(dim, lu, k, sp_i);
					// Example [[0, 1], [2, 3]]: column 0 picks row 1 (|2|), the rows swap, and
					// lu[1, 0] = 0 / 2 = 0. Column 1 then gives U = [[2, 3], [0, 1]] and L = I,
					// with pivotY swapped once, so the determinant is 2 · 1 · -1 = -2.
					for (i = k + 1; i < dim; ++i)
					{ lu[i, k] /= lu[k, k]; }
				}
			}
			return dim;
		}

		// Lの逆行列とUの逆行列を、それぞれの位置に求める。
		private static void UnsafeLUtoULInv(int dim, int step, double[,] lu)
		{
			// Row i of L^-1 is built left to right. Each lu[i, j] is negated when reached, and its
			// multiples of the already inverted row j are added to the entries left of it; L's
			// unit diagonal is implied and never stored.
			for (int i = 0; i < step; ++i)
			{
				for (int j = 0; j < i; ++j)
				{
					lu[i, j] = -lu[i, j];
					for (int k = 0; k < j; ++k)
					{ lu[i, k] += lu[j, k] * lu[i, j]; }
				}
			}
			// U is inverted from the bottom row up. The diagonal becomes its reciprocal, the rest
			// of the row is scaled by it, and column i is eliminated from the rows above.
			for (int i = step - 1; i >= 0; --i)
			{
				lu[i, i] = 1.0 / lu[i, i];
				for (int j = i + 1; j < step; ++j)
				{ lu[i, j] *= lu[i, i]; }
				for (int j = i - 1; j >= 0; --j)
				{
					double temp = -lu[j, i];
					lu[j, i] = temp * lu[i, i];
					for (int k = i + 1; k < step; ++k)
					{ lu[j, k] += temp * lu[i, k]; }
				}
			}
		}
		// U^-1 L^-1 を求める。
		private static void UnsafeULInvMul(int dim, int step, double[,] lu)
		{
			// Rows are replaced top-down, and row i reads only rows below it, which are not yet
			// overwritten. Within row i, each entry reads only entries further right, which are
			// updated later. Because L^-1 has a unit diagonal, for j ≥ i the stored U^-1[i, j]
			// already is the k = j term.
			for (int i = 0; i < step; ++i)
			{
				for (int j = 0; j < i; ++j)
				{
					// For j < i, the sum starts from U^-1[i, i] · L^-1[i, j].
					lu[i, j] *= lu[i, i];
					for (int k = i + 1; k < step; ++k)
					{ lu[i, j] += lu[i, k] * lu[k, j]; }
				}
				for (int j = i; j < step; ++j)
				{
					for (int k = j + 1; k < step; ++k)
					{ lu[i, j] += lu[i, k] * lu[k, j]; }
				}
			}
		}
		/// <summary>
		/// LU分解済みの行列を L・D・U に分け、U^-1・D^-1・L^-1 を求めます。
		/// </summary>
		private static void UnsafeLDUInverse(int step, double[,] lu)
		{
			// row holds one result row, because the entries of row i must stay readable until the
			// whole row has been computed.
			var row = new double[step];
			// Uの各行を対角(D)で割り、Uの対角を1にする。
			for (int i = 0; i < step; ++i)
				for (int j = i + 1; j < step; ++j)
				{ lu[i, j] /= lu[i, i]; }
			// 単位下三角Lの逆行列。
			for (int i = 0; i < step; ++i)
				for (int j = 0; j < i; ++j)
				{
					lu[i, j] = -lu[i, j];
					for (int k = 0; k < j; ++k)
					{ lu[i, k] += lu[j, k] * lu[i, j]; }
				}
			// 単位上三角Uの逆行列(下の行から)。
			UnsafeUnitUpperInverse(step, lu);
			// 上から1行ずつ、U^-1[i,k]・(1/d_k)・L^-1[k,j] (k >= max(i, j))。
			for (int i = 0; i < step; ++i)
			{
				for (int j = 0; j < step; ++j)
				{
					double sum = 0.0;
					// U^-1 is upper and L^-1 is lower, so only k ≥ max(i, j) contribute. Their
					// unit diagonals are written as the 1.0 cases, and lu[k, k] still holds d_k.
					// Rows below i are read unchanged because rows are replaced top-down.
					for (int k = Math.Max(i, j); k < step; ++k)
					{ sum += (k == i ? 1.0 : lu[i, k]) / lu[k, k] * (k == j ? 1.0 : lu[k, j]); }
					row[j] = sum;
				}
				for (int j = 0; j < step; ++j)
				{ lu[i, j] = row[j]; }
			}
		}

		/// <summary>
		/// 単位上三角行列 (対角は1とみなす) の対角より上を、その逆行列の値に置き換えます (下の行から)。
		/// </summary>
		private static void UnsafeUnitUpperInverse(int dim, double[,] u)
		{
			// Each entry reads original U entries to its left in the same row, still unchanged
			// because j runs downward, and already inverted entries in rows below: X[i, j] = -U[i,
			// j] - Σ U[i, k] X[k, j]. For a 2×2 with u[0, 1] = a, this gives -a. The diagonal and
			// the lower part are never read or written.
			for (int i = dim - 1; i >= 0; --i)
				for (int j = dim - 1; j > i; --j)
				{
					double sum = -u[i, j];
					for (int k = i + 1; k < j; ++k)
					{ sum -= u[i, k] * u[k, j]; }
					u[i, j] = sum;
				}
		}

		/// <summary>
		/// 正規化しないグラム・シュミット法による QR 分解 (A = Q・R、Qの列は直交、Rは単位上三角) から逆行列を求めます。
		/// A^-1 = R^-1・(Q^T・Q)^-1・Q^T。
		/// </summary>
		/// <returns>列が一次従属のとき false。</returns>
		private static bool UnsafeQRInverse(int dim, double[,] answer, double[,] q, double[,] r, double epsilon)
		{
			// q must hold the matrix on entry and is orthogonalized in place, column by column.
			// norm keeps each squared length, and r receives only entries above its diagonal.
			var norm = new double[dim];
			for (int k = 0; k < dim; ++k)
			{
				double n = 0.0;
				for (int i = 0; i < dim; ++i)
				{ n += q[i, k] * q[i, k]; }
				// epsilon is compared with the squared length, so a column shorter than √epsilon
				// counts as dependent. Returning false leaves q and r partly changed.
				if (n < epsilon) return false;
				norm[k] = n;
				for (int j = k + 1; j < dim; ++j)
				{
					double d = 0.0;
					for (int i = 0; i < dim; ++i)
					{ d += q[i, k] * q[i, j]; }
					d /= n;
					r[k, j] = d;
					for (int i = 0; i < dim; ++i)
					{ q[i, j] -= d * q[i, k]; }
				}
			}
			// Rの逆行列(単位上三角)。
			UnsafeUnitUpperInverse(dim, r);
			// Q^T · Q is diagonal with entries norm[k], so its inverse is a division by norm[k]. k
			// starts at i because R^-1 is upper with a unit diagonal. Example: for the 1×1 matrix
			// [2], norm is 4 and the answer is 2 / 4 = 0.5.
			for (int i = 0; i < dim; ++i)
				for (int j = 0; j < dim; ++j)
				{
					double sum = 0.0;
					for (int k = i; k < dim; ++k)
					{ sum += (k == i ? 1.0 : r[i, k]) * q[j, k] / norm[k]; }
					answer[i, j] = sum;
				}
			return true;
		}
	}
}
