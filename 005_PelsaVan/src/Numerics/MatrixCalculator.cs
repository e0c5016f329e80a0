/*
 * Provides generic dense linear-algebra routines driven by an OperationInfo<T>, which supplies
 * arithmetic, constants and comparisons, so the same code runs for any element type that has them.
 * DeterminantDelegate and InverseSetter check shapes once, allocate pivot vectors and scratch
 * matrices, and return delegates that reuse those buffers on every call. Each delegate copies its
 * input, resets the pivots, factors or eliminates in place, and then undoes the pivot permutation
 * on the result through PivotRerease and the swap actions. The other helpers cover products,
 * transposes, element-wise maps and copies.
 */
using System;

namespace PelsaVan.Numerics
{
	internal static class MatrixCalculator
	{
		/// <summary>
		/// Requires addition and multiplication in every case, and also division and negation when
		/// inverse is true.
		/// </summary>
		internal static OperationInfo<T> GetOperationForCalculator<T>(bool inverse = false)
		{
			var info = OperationInfo.Info<T>();
			info.Add.ShouldNotBeNull();
			info.Multiply.ShouldNotBeNull();
			if (inverse) {
				info.Divide.ShouldNotBeNull();
				info.Negate.ShouldNotBeNull();
			}
			return info;
		}

		internal static Func<T> DeterminantDelegate<T>(IMatrix<T> value)
		{
			Checker.ArgumentTrue(value.DimI == value.DimJ);
			var info = GetOperationForCalculator<T>(true);
			var pivot_x = Matrixs.NewVector<int>(value.DimI);
			var pivot_y = Matrixs.NewVector<int>(value.DimJ);
			var cash_m = Matrixs.NewMatrix<T>(value.DimI, value.DimJ);
			// The scratch matrix and pivots are allocated once; the delegate copies value again on
			// every call, so it reflects value's current contents and leaves value itself
			// unchanged.
			Action cash_value = () => cash_m.Assign(value);
			return () =>
			{
				cash_value();
				ResetPivot(pivot_x);
				ResetPivot(pivot_y);
				// Full pivoting: pivot_y records row swaps, and pivot_x moves dependent rows and
				// columns to the end, leaving a zero on the diagonal so the product becomes zero.
				// Example: [[2,1],[4,3]] factors to diagonal 4 and -0.5 with pivot_y [1,0], which
				// is odd, so -2 is negated to 2.
				LUDecomposition(cash_m, info, pivot_y, pivot_x);
				var result = ProductDiag(cash_m, info);
				// Each odd permutation of rows or columns flips the sign.
				return PivotOdd(pivot_y) != PivotOdd(pivot_x) ? info.Negate(result) : result;
			};
		}

		/// <summary>
		/// The returned delegate writes the inverse of value into answer and returns the size of
		/// the inverted block. That is DimI on success, 0 when a zero pivot stops the method, and
		/// for the LU variants that have pivotx, the number of independent rows. method masked with
		/// InverseMethod picks the algorithm, and PivotSquare and AllowBaseChange act as extra
		/// flags. The pivot vectors are handed out through pivotx and pivoty; any that are not used
		/// stay null.
		/// </summary>
		internal static Func<int> InverseSetter<T>(IIOMatrix<T> answer, IMatrix<T> value, out IIOVector<int> pivotx, out IIOVector<int> pivoty, MatrixInverseMethod method, T epsilon = default(T))
		{
			value.ArgumentNotNull();
			Checker.ArgumentTrue(value.DimI == value.DimJ);
			Checker.ArgumentTrue(value.DimI == answer.DimI);
			Checker.ArgumentTrue(value.DimJ == answer.DimJ);
			var info = GetOperationForCalculator<T>(true);
			IIOVector<int> pivot_x = null, pivot_y = null; pivotx = pivoty = null;
			// swap_x swaps columns of answer and swap_y swaps rows; they are used later to
			// unpermute the result.
			var swap_x = SwapX(answer);
			var swap_y = SwapY(answer);
			var copy_to_this = (Action)(() => AssignValues(answer, value));
			// When answer is value, or shares its backing array, the copy is skipped because the
			// input is already in place.
			if (object.ReferenceEquals(answer, value) || object.ReferenceEquals(answer.GetArray(), value.GetArray()))
				copy_to_this = () =>  { };

			switch (method & MatrixInverseMethod.InverseMethod) {
				case MatrixInverseMethod.GaussJordan:
					{
						var pivot = Matrixs.NewVector<int>(answer.DimI);
						pivot_x = pivot; pivotx = pivot;
						return () =>
						{
							copy_to_this();
							ResetPivot(pivot_x);
							// Column swaps of the input become row swaps of its inverse, so
							// pivot_x is replayed with row swaps. On failure answer is left partly
							// transformed.
							if (!GaussJordan(answer, info, pivot_x))
								return 0;

							PivotRerease(swap_y, pivot_x);
							return answer.DimI;
						};
					}
				case MatrixInverseMethod.GaussElimination:
					{
						var pivot = Matrixs.NewVector<int>(answer.DimI);
						pivot_x = pivot; pivotx = pivot;
						var one = info.ConstInt(1);
						Action cash_value = () => { };
						var mt = value as IIOMatrix<T>;
						// Without AllowBaseChange, or when value is not an IIOMatrix, a private
						// working copy is refilled on each call. With the flag, value itself is
						// reduced and its contents are lost.
						if ((method & MatrixInverseMethod.AllowBaseChange) == 0 || mt == null) {
							mt = Matrixs.NewMatrix<T>(answer.DimI, answer.DimJ);
							cash_value = () => AssignValues(mt, value);
						}

						return () =>
						{
							cash_value();
							ResetPivot(pivot_x);
							AssignValues(answer, _ => one, info);
							if (!GaussElimination(answer, mt, info, pivot_x))
								return 0;

							// Columns were swapped in both the working matrix and the identity
							// block, so the result is unpermuted on both sides.
							PivotRerease(swap_x, pivot_x);
							PivotRerease(swap_y, pivot_x);
							return answer.DimI;
						};
					}
				case MatrixInverseMethod.LUDecomposition:
					{
						var pivot_2 = Matrixs.NewVector<int>(answer.DimJ);
						pivot_y = pivot_2; pivoty = pivot_2;
						// PivotSquare passes a second pivot so that dependent rows and columns are
						// moved aside and the rest is still inverted. Without it, a singular
						// matrix returns 0.
						if ((method & MatrixInverseMethod.PivotSquare) != 0) {
							var pivot_1 = Matrixs.NewVector<int>(answer.DimI);
							pivot_x = pivot_1; pivotx = pivot_1;
							return () =>
							{
								copy_to_this();
								ResetPivot(pivot_x);
								ResetPivot(pivot_y);
								var dim = LUDecomposition(answer, info, pivot_y, pivot_x);
								// For PA = LU the inverse is U^-1 L^-1 P, so the row pivots become
								// column swaps. Traced: [[2,1],[4,3]] packs to [[4,3],[0.5,-0.5]],
								// U^-1 L^-1 is [[-0.5,1.5],[1,-2]], and swapping its columns gives
								// [[1.5,-0.5],[-2,1]].
								LUtoULInv(dim, answer, info);
								ULInvMul(dim, answer, info);
								PivotRerease(swap_x, pivot_y);
								PivotRerease(swap_y, pivot_x);
								return dim;
							};
						}
						else {
							return () =>
							{
								copy_to_this();
								ResetPivot(pivot_y);
								var dim = LUDecomposition(answer, info, pivot_y);
								LUtoULInv(dim, answer, info);
								ULInvMul(dim, answer, info);
								PivotRerease(swap_x, pivot_y);
								return dim;
							};
						}
					}
				case MatrixInverseMethod.LDUIndex:
					{
						// Like LU with PivotSquare, dependent rows and columns are moved to the end:
						// the first dim entries of pivotx index the independent ones.
						var pivot_1 = Matrixs.NewVector<int>(answer.DimI);
						var pivot_2 = Matrixs.NewVector<int>(answer.DimJ);
						pivot_x = pivot_1; pivotx = pivot_1;
						pivot_y = pivot_2; pivoty = pivot_2;
						return () =>
						{
							copy_to_this();
							ResetPivot(pivot_x);
							ResetPivot(pivot_y);
							var dim = LUDecomposition(answer, info, pivot_y, pivot_x);
							LDUInverse(dim, answer, info);
							PivotRerease(swap_x, pivot_y);
							PivotRerease(swap_y, pivot_x);
							return dim;
						};
					}
				case MatrixInverseMethod.QR:
					{
						// QR uses no pivots, so pivotx and pivoty stay null. q is refilled from
						// value on each call, and only the upper triangle of r is written or read.
						var q = Matrixs.NewMatrix<T>(answer.DimI, answer.DimJ);
						var r = Matrixs.NewMatrix<T>(answer.DimI, answer.DimJ);
						return () =>
						{
							AssignValues(q, value);
							if (!QRInverse(answer, q, r, info))
								return 0;
							return answer.DimI;
						};
					}
				default:
					Checker.ArgumentTrue(false);
					return null;
			}
		}

		/// <summary>
		/// Dot product over a's length, starting from zero; b must be at least as long, and empty
		/// vectors give zero.
		/// </summary>
		internal static T Multiply<T>(IVector<T> a, IVector<T> b, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var result = info.ConstInt(0);
			for (var k = 0; k < a.Dim; k++)
				result = add(result, mul(a[k], b[k]));

			return result;
		}

		/// <summary>
		/// answer must not share storage with a or b, because entries written early would be read
		/// back as inputs for later cells.
		/// </summary>
		internal static void AssignMultiply<T>(IMatrixSetter<T> answer, IMatrix<T> a, IMatrix<T> b, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			for (var i = 0; i < answer.DimI; i++) {
				for (var j = 0; j < answer.DimJ; j++) {
					var value = info.ConstInt(0);
					for (var k = 0; k < a.DimJ; k++)
						value = add(value, mul(a[i, k], b[k, j]));

					answer[i, j] = value;
				}
			}
		}

		/// <summary>
		/// answer's shape drives the loops, so matrix must be at least DimJ by DimI. Passing the
		/// same matrix twice would overwrite cells before they are read.
		/// </summary>
		internal static void AssignTranspose<T>(IMatrixSetter<T> answer, IMatrix<T> matrix)
		{
			for (var i = 0; i < answer.DimI; i++) {
				for (var j = 0; j < answer.DimJ; j++) {
					answer[i, j] = matrix[j, i];
				}
			}
		}

		/// <summary>
		/// Sets the identity permutation k -&gt; k, which every pivoting routine expects before it
		/// starts swapping.
		/// </summary>
		internal static void ResetPivot(IVectorSetter<int> pivot)
		{
			for (var k = 0; k < pivot.Dim; k++)
				pivot[k] = k;
		}

		internal static void AssignValues<T>(IMatrixSetter<T> answer, IMatrix<T> matrix)
		{
			// Only the overlapping block is copied; cells of answer outside it keep their old
			// values.
			var lk = Math.Min(answer.DimI, matrix.DimI);
			var lj = Math.Min(answer.DimJ, matrix.DimJ);
			for (var i = 0; i < lk; i++) {
				for (var j = 0; j < lj; j++) {
					answer[i, j] = matrix[i, j];
				}
			}
		}

		internal static void AssignValues<T>(IVectorSetter<T> answer, IVector<T> vector)
		{
			var leng = Math.Min(answer.Dim, vector.Dim);
			for (var i = 0; i < leng; i++)
				answer[i] = vector[i];
		}

		internal static void AssignValues<T>(IVectorSetter<T> answer, Func<int, T> calc)
		{
			for (var i = 0; i < answer.Dim; i++)
				answer[i] = calc(i);
		}

		internal static void AssignValues<T>(IMatrixSetter<T> answer, Func<int, int, T> calc)
		{
			for (var i = 0; i < answer.DimI; i++)
				for (var j = 0; j < answer.DimJ; j++)
					answer[i, j] = calc(i, j);
		}

		/// <summary>
		/// Clears answer and puts calc(i) on the diagonal. A constant one builds an identity, also
		/// for non-square shapes.
		/// </summary>
		internal static void AssignValues<T>(IMatrixSetter<T> answer, Func<int, T> calc, OperationInfo<T> info)
		{
			var zero = info.ConstInt(0);
			for (var i = 0; i < answer.DimI; i++) {
				for (var j = 0; j < answer.DimJ; j++)
					answer[i, j] = zero;

				if (i < answer.DimJ)
					answer[i, i] = calc(i);
			}
		}
		// 両方向にピボット選択行う
		internal static bool GaussJordan<T>(IIOMatrix<T> inverse, OperationInfo<T> info, IIOVector<int> pivotx)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			var zero = info.ConstInt(0);
			var one = info.ConstInt(1);
			for (var k = 0; k < inverse.DimI; k++) {
				var sp_value = mul(inverse[k, k], inverse[k, k]);
				var sp_i = k;
				for (var i = k + 1; i < inverse.DimJ; i++) {
					if (info.Compare(sp_value, mul(inverse[k, i], inverse[k, i])) < 0) {
						sp_value = mul(inverse[k, i], inverse[k, i]);
						sp_i = i;
					}
				}

				if (info.IsSameValue(sp_value, 0))
					return false;

				pivotx.Swap(k, sp_i);
				for (var i = 0; i < inverse.DimI; i++)
					inverse.Swap(i, k, i, sp_i);

				// Setting the pivot to one before scaling the row leaves 1/pivot there. Zeroing
				// column k before each row update leaves -temp/pivot there. Together these build
				// the inverse without a separate identity block.
				var val = div(one, inverse[k, k]);
				inverse[k, k] = one;
				for (var j = 0; j < inverse.DimJ; j++)
					inverse[k, j] = mul(inverse[k, j], val);

				for (var i = 0; i < k; i++) {
					var temp = inverse[i, k];
					inverse[i, k] = zero;
					for (var j = 0; j < inverse.DimJ; j++)
						inverse[i, j] = add(inverse[i, j], neg(mul(inverse[k, j], temp)));
				}

				for (var i = k + 1; i < inverse.DimI; i++) {
					var temp = inverse[i, k];
					inverse[i, k] = zero;
					for (var j = 0; j < inverse.DimJ; j++)
						inverse[i, j] = add(inverse[i, j], neg(mul(inverse[k, j], temp)));
				}
			}

			return true;
		}
		// inverseをmatrix側で階段状に揃える感じで変更
		// 行のみピボット交換
		internal static bool GaussElimination<T>(IIOMatrix<T> inverse, IIOMatrix<T> matrix, OperationInfo<T> info, IIOVector<int> pivotx)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			var one = info.ConstInt(1);
			AssignValues(inverse, _ => one, info);
			for (var k = 0; k < matrix.DimI; k++) {
				var sp_value = mul(matrix[k, k], matrix[k, k]);
				var sp_i = k;
				for (var i = k + 1; i < matrix.DimJ; i++) {
					if (info.Compare(sp_value, mul(matrix[k, i], matrix[k, i])) < 0) {
						sp_value = mul(matrix[k, i], matrix[k, i]);
						sp_i = i;
					}
				}

				if (info.IsSameValue(sp_value, 0))
					return false;

				// Columns are swapped in inverse too, so inverse ends up conjugated by the column
				// permutation; the caller unpermutes both rows and columns.
				pivotx.Swap(k, sp_i);
				for (var i = 0; i < matrix.DimI; i++) {
					inverse.Swap(i, k, i, sp_i);
					matrix.Swap(i, k, i, sp_i);
				}

				for (var i = k + 1; i < matrix.DimI; i++) {
					var tern_zero = div(matrix[i, k], matrix[k, k]);
					for (var j = 0; j < matrix.DimJ; j++) {
						inverse[i, j] = add(inverse[i, j], neg(mul(inverse[k, j], tern_zero)));
						matrix[i, j] = add(matrix[i, j], neg(mul(matrix[k, j], tern_zero)));
					}
				}
			}

			// Works from the last row: each row of inverse is divided by its pivot and then
			// subtracted from the rows above it. matrix is only read here.
			for (var k = matrix.DimI - 1; k >= 0; k--) {
				for (var j = 0; j < matrix.DimJ; j++) {
					inverse[k, j] = div(inverse[k, j], matrix[k, k]);
					for (var i = k - 1; i >= 0; i--)
						inverse[i, j] = add(inverse[i, j], neg(mul(matrix[i, k], inverse[k, j])));
				}
			}
			return true;
		}

		// ピボット選択交換考慮しない(もとのLハットに戻すことできない。
		// 逆行列のみしか対応してない。
		internal static int LUDecomposition<T>(IIOMatrix<T> LU, OperationInfo<T> info, IIOVector<int> pivoty, IIOVector<int> pivotxy = null)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			var zero = info.ConstInt(0);
			var dim = LU.DimI;
			for (var k = 0; k < dim; k++) {
				int i, j;
				// Finishes column k of U for rows 0..k from the earlier columns, which are already
				// complete.
				for (i = 0; i <= k; i++)
					for (j = 0; j < i; j++)
						LU[i, k] = add(LU[i, k], neg(mul(LU[i, j], LU[j, k])));

				var sp_i = k;
				var sp_value = mul(LU[k, k], LU[k, k]);
				// Rows below finish their column-k sums before they are compared, so the pivot is
				// chosen among final values.
				for (i = k + 1; i < dim; i++) {
					for (j = 0; j < k; j++)
						LU[i, k] = add(LU[i, k], neg(mul(LU[i, j], LU[j, k])));

					if (info.Compare(sp_value, mul(LU[i, k], LU[i, k])) < 0) {
						sp_value = mul(LU[i, k], LU[i, k]);
						sp_i = i;
					}
				}

				// With pivotxy, a zero pivot makes row and column k trade places with the last
				// live ones in the matrix and both pivots. The freed row and column are zeroed,
				// dim shrinks and k is tried again.
				if (info.IsSameValue(sp_value, 0)) {
					if (pivotxy == null || dim == 0) // 置き換えてなかったら
						return 0;

					dim--;// ここで、要素置き換えもする
					var temp = pivotxy[k];
					pivotxy[k] = pivotxy[dim];
					pivotxy[dim] = temp;
					temp = pivoty[k];
					pivoty[k] = pivoty[dim];
					pivoty[dim] = temp;
					for (j = 0; j < dim; j++) {
						LU[k, j] = LU[dim, j];
						LU[j, k] = LU[j, dim];
					}

					for (j = 0; j < dim; j++) {
						LU[dim, j] = zero;
						LU[j, dim] = zero;
					}

					LU[k, k] = LU[dim, dim];
					LU[dim, dim] = zero;
					k--;
				}
				else {
					// Swaps whole rows across the live block, finished L entries included, and
					// then scales the entries below the pivot into L multipliers. For
					// [[2,1],[4,3]], k=0 swaps the rows and stores 2/4=0.5 as L[1,0].
					pivoty.Swap(k, sp_i);
					for (j = 0; j < dim; j++)
						LU.Swap(k, j, sp_i, j);

					for (i = k + 1; i < dim; i++)
						LU[i, k] = div(LU[i, k], LU[k, k]);
				}
			}

			return dim;
		}
		// ULの逆行列を求めることに専念する。
		internal static void LUtoULInv<T>(int dim, IIOMatrix<T> LU, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			var one = info.ConstInt(1);
			for (var i = 0; i < dim; i++) {
				for (var j = 0; j < i; j++) {
					LU[i, j] = neg(LU[i, j]);
					for (var k = 0; k < j; k++)
						LU[i, k] = add(LU[i, k], mul(LU[j, k], LU[i, j]));
				}
			}

			for (var i = dim - 1; i >= 0; i--) {
				LU[i, i] = div(one, LU[i, i]);
				for (var j = i + 1; j < dim; j++)
					LU[i, j] = mul(LU[i, j], LU[i, i]);

				for (var j = i - 1; j >= 0; j--) {
					var temp = neg(LU[j, i]);
					LU[j, i] = mul(temp, LU[i, i]);
					for (var k = i + 1; k < dim; k++)
						LU[j, k] = add(LU[j, k], mul(temp, LU[i, k]));
				}
			}
		}
		// UL^-1は転置したのともとの行列(UL^-1のコピーなので、いまのUL^-1になっている)をかけるだけ。
		internal static void ULInvMul<T>(int dim, IIOMatrix<T> ULInv, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			for (var i = 0; i < dim; i++) {
				for (var j = 0; j < i; j++) {
					ULInv[i, j] = mul(ULInv[i, j], ULInv[i, i]);
					for (var k = i + 1; k < dim; k++) // j行 k 列に　i行 k 列 * j 行　k列
						ULInv[i, j] = add(ULInv[i, j], mul(ULInv[i, k], ULInv[k, j]));
				}

				for (var j = i; j < dim; j++) {
					for (var k = j + 1; k < dim; k++)
						ULInv[i, j] = add(ULInv[i, j], mul(ULInv[i, k], ULInv[k, j]));
				}
			}
		}
		// LULU^-1->LU->Aで筋は通っている。
		internal static void LUMul<T>(int dim, IIOMatrix<T> LU, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			for (var i = dim - 1; i >= 0; i--) {
				for (var j = dim - 1; j >= i; j--) {
					for (var k = i - 1; k >= 0; k--) // 行 a　列 i = LU[a, i] * LU[i, k]
						LU[i, j] = add(LU[i, j], mul(LU[i, k], LU[k, j])); // 行 a　列 k = LU[k, k] * LU[k, i]
				}

				for (var k = i - 1; k >= 0; k--) {
					LU[i, k] = mul(LU[i, k], LU[k, k]);
					for (var j = k - 1; j >= 0; j--)
						LU[i, k] = add(LU[i, k], mul(LU[i, j], LU[j, k]));
				}
			}
		}

		/// <summary>
		/// Splits the LU factors into L, D and U (unit diagonals on L and U) and writes
		/// U^-1 D^-1 L^-1 in place.
		/// </summary>
		internal static void LDUInverse<T>(int dim, IIOMatrix<T> LU, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			var one = info.ConstInt(1);
			// Divides each row of U by its diagonal, so U becomes unit upper and the diagonal
			// keeps D.
			for (var i = 0; i < dim; i++)
				for (var j = i + 1; j < dim; j++)
					LU[i, j] = div(LU[i, j], LU[i, i]);

			// Same in-place inversion of unit L as in LUtoULInv.
			for (var i = 0; i < dim; i++) {
				for (var j = 0; j < i; j++) {
					LU[i, j] = neg(LU[i, j]);
					for (var k = 0; k < j; k++)
						LU[i, k] = add(LU[i, k], mul(LU[j, k], LU[i, j]));
				}
			}

			// Works from the bottom row and the rightmost column. The rows below are then already
			// inverted, while the entries of row i left of j still hold U.
			for (var i = dim - 1; i >= 0; i--) {
				for (var j = dim - 1; j > i; j--) {
					var sum = neg(LU[i, j]);
					for (var k = i + 1; k < j; k++)
						sum = add(sum, neg(mul(LU[i, k], LU[k, j])));
					LU[i, j] = sum;
				}
			}

			// Row i of the result needs only row i of U^-1 and the rows of L^-1 from i down, so
			// each row is built aside and then written back.
			var row = new T[dim];
			for (var i = 0; i < dim; i++) {
				for (var j = 0; j < dim; j++) {
					var sum = info.ConstInt(0);
					for (var k = Math.Max(i, j); k < dim; k++)
						sum = add(sum, mul(div(k == i ? one : LU[i, k], LU[k, k]), k == j ? one : LU[k, j]));
					row[j] = sum;
				}
				for (var j = 0; j < dim; j++)
					LU[i, j] = row[j];
			}
		}

		/// <summary>
		/// Gram-Schmidt without normalisation: A = Q R with orthogonal columns in Q and a unit
		/// upper R, so A^-1 = R^-1 (Q^T Q)^-1 Q^T. Returns false when the columns are dependent.
		/// </summary>
		internal static bool QRInverse<T>(IIOMatrix<T> answer, IIOMatrix<T> q, IIOMatrix<T> r, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			var dim = answer.DimI;
			var norm = new T[dim];
			// Each column is made orthogonal to the finished ones: its squared norm is stored, and
			// its projection coefficient on every later column goes into r and is subtracted
			// there.
			for (var k = 0; k < dim; k++) {
				var n = info.ConstInt(0);
				for (var i = 0; i < dim; i++)
					n = add(n, mul(q[i, k], q[i, k]));
				if (info.IsSameValue(n, 0))
					return false;
				norm[k] = n;
				for (var j = k + 1; j < dim; j++) {
					var d = info.ConstInt(0);
					for (var i = 0; i < dim; i++)
						d = add(d, mul(q[i, k], q[i, j]));
					d = div(d, n);
					r[k, j] = d;
					for (var i = 0; i < dim; i++)
						q[i, j] = add(q[i, j], neg(mul(d, q[i, k])));
				}
			}

			// Inverts the unit upper r in place, in the same way as the U step of LDUInverse.
			for (var i = dim - 1; i >= 0; i--) {
				for (var j = dim - 1; j > i; j--) {
					var sum = neg(r[i, j]);
					for (var k = i + 1; k < j; k++)
						sum = add(sum, neg(mul(r[i, k], r[k, j])));
					r[i, j] = sum;
				}
			}

			// answer[i,j] is the sum of R^-1[i,k] times q[j,k]/norm[k], with an implicit one at k
			// == i.
			for (var i = 0; i < dim; i++) {
				for (var j = 0; j < dim; j++) {
					var sum = div(q[j, i], norm[i]);
					for (var k = i + 1; k < dim; k++)
						sum = add(sum, mul(r[i, k], div(q[j, k], norm[k])));
					answer[i, j] = sum;
				}
			}
			return true;
		}

		/// <summary>
		/// Whether the permutation held in pivot is odd.
		/// </summary>
		static bool PivotOdd(IVector<int> pivot)
		{
			var odd = false;
			var visited = new bool[pivot.Dim];
			for (var i = 0; i < pivot.Dim; i++) {
				for (var k = pivot[i]; !visited[i] && k != i; k = pivot[k]) {
					odd = !odd;
					visited[k] = true;
				}
				visited[i] = true;
			}
			return odd;
		}

		/// <summary>
		/// Each cell is read only at its own position, so answer may be one of the inputs; the
		/// inputs must be at least as large as answer.
		/// </summary>
		internal static void AssignCalc<T>(IMatrixSetter<T> answer, IMatrix<T> a, Func<T, T> calc)
		{
			for (var i = 0; i < answer.DimI; i++)
				for (var j = 0; j < answer.DimJ; j++)
					answer[i, j] = calc(a[i, j]);
		}

		internal static void AssignCalc<T>(IMatrixSetter<T> answer, IMatrix<T> a, IMatrix<T> b, Func<T, T, T> calc)
		{
			for (var i = 0; i < answer.DimI; i++)
				for (var j = 0; j < answer.DimJ; j++)
					answer[i, j] = calc(a[i, j], b[i, j]);
		}

		internal static void AssignCalc<T>(IMatrixSetter<T> answer, IMatrix<T> a, IMatrix<T> b, IMatrix<T> c, Func<T, T, T, T> calc)
		{
			for (var i = 0; i < answer.DimI; i++)
				for (var j = 0; j < answer.DimJ; j++)
					answer[i, j] = calc(a[i, j], b[i, j], c[i, j]);
		}

		/// <summary>
		/// Starts from one, so a matrix with no rows gives one.
		/// </summary>
		internal static T ProductDiag<T>(IMatrix<T> matrix, OperationInfo<T> info)
		{
			var mul = info.Multiply;
			var result = info.ConstInt(1);
			for (var k = 0; k < matrix.DimI; k++)
				result = mul(result, matrix[k, k]);

			return result;
		}

		/// <summary>
		/// Replays the permutation through swap by following each cycle and marking handled entries
		/// with their bitwise complement. The last loop flips them back, so pivotAfter holds its
		/// original values on return.
		/// </summary>
		static void Pivot(Action<int,int> swap, IIOVector<int> pivotAfter)
		{
			for (var i = 0; i < pivotAfter.Dim; i++) {
				if (pivotAfter[i] < 0)
					continue;
				var k = pivotAfter[i];
				var pv = i;
				while (k != i) {
					swap(k, pv);
					pivotAfter[pv] = ~pivotAfter[pv];
					pv = k;
					k = pivotAfter[k];
				}

				pivotAfter[pv] = ~pivotAfter[pv];
			}

			for (var i = 0; i < pivotAfter.Dim; i++)
				pivotAfter[i] = ~pivotAfter[i];
		}

		/// <summary>
		/// Undoes the recorded permutation with swaps along each cycle. Visited entries are
		/// complemented to negative values and restored at the end, so the vector still holds the
		/// permutation. Entries must be non-negative indices. For [1,0] it calls swap(0,1) once.
		/// </summary>
		internal static void PivotRerease(Action<int, int> swap, IIOVector<int> pivotBefore)
		{
			for (var i = 0; i < pivotBefore.Dim; i++) {
				if (pivotBefore[i] < 0)
					continue;
				var a = i;
				var k = pivotBefore[i];
				pivotBefore[i] = ~pivotBefore[i];
				while (a != k) {
					swap(a, k);
					var x = pivotBefore[k];
					pivotBefore[k] = ~pivotBefore[k];
					k = x;
				}
			}

			for (var i = 0; i < pivotBefore.Dim; i++)
				pivotBefore[i] = ~pivotBefore[i];
		}

		/// <summary>
		/// Wraps a vector's element swap in the delegate form that the pivot replay functions take.
		/// </summary>
		static Action<int, int> Swap<T>(IIOVector<T> vector)
		{
			return (k, i) => vector.Swap(k, i);
		}

		/// <summary>
		/// Swaps columns k and i across every row.
		/// </summary>
		internal static Action<int, int> SwapX<T>(IIOMatrix<T> matrix)
		{
			return (k, i) => {
				for (var j = 0; j < matrix.DimI; j++)
					matrix.Swap(j, k, j, i);
			};
		}

		/// <summary>
		/// Swaps rows k and i across every column.
		/// </summary>
		internal static Action<int, int> SwapY<T>(IIOMatrix<T> matrix)
		{
			return (k, i) => {
				for (var j = 0; j < matrix.DimJ; j++)
					matrix.Swap(k, j, i, j);
			};
		}
	}
}
