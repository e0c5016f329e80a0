/*
 * Provides pointer-based vector and matrix routines, plus factories that check matrix shapes once
 * and return delegates which redo the work on the same captured arrays each time they are invoked.
 * The managed overloads pin their arrays with fixed and pass a length and raw pointers to pointer
 * overloads. Determinant and inverse delegates reset their pivot arrays and recopy their input on
 * every call, because decomposition overwrites the working matrix. Inverse delegates then undo the
 * recorded pivots. Shape checks run only when a delegate is created; the pointer routines
 * themselves check nothing.
 */
using System;
using System.ComponentModel;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 配列操作による計算。
	/// </summary>
	internal static partial class ArrayCalculator
	{
		/*	----------	削除	----------
		 *	高速化のため、不要なチェックを削除
		 *	引数の配列が、正規のものかのチェックは行わない。
		 *	引数の配列の長さが等しいかのチェックは行わない。
		 *	配列にnullが含まれているかのチェックは行わない。
		 *	
		 *	これらのチェックは、呼出し元の責任で行う。
		 *	クラスライブラリ内では、これらの引数が正規の配列であることは保証する。
		 *	EditorBrowsableAttribute.Neverにより、デバッグ以外は見えないようにする。
		 * 
		 *	----------	追加	----------
		 *	コンパイラでの最適化を加えるために、以下を修正した。
		 *	
		 *	配列へのアクセスは、fixed文を使ったポインタで行う。
		 */
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{ return Object.Equals(objA, objB); }
		/// <summary>
		/// Hidden from IntelliSense with EditorBrowsable Never, and forwards straight to Object's
		/// version.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB)
		{ return Object.ReferenceEquals(objA, objB); }


		/// <summary>
		/// ベクトルの内積。
		/// </summary>
		/// <param name="a">ベクトル。</param>
		/// <param name="b">ベクトル。</param>
		/// <returns>内積。</returns>
		internal unsafe static double Multiply(double[] a, double[] b)
		{
			// Pins both arrays while the pointer overload runs; the length comes from a alone, so
			// b must be at least as long.
			fixed (double* ap = a)
			fixed (double* bp = b)
			{
				var answer = Multiply(a.Length, ap, bp, 1);
				return answer;
			}
		}
		/// <summary>
		/// ベクトルのすべての要素を、他の配列のそれと同じ長さの要素にコピーします。
		/// </summary>
		/// <param name="a">コピーする配列。</param>
		/// <param name="answer">コピー先の配列。</param>
		private static unsafe void CopyValues(double[] a, double[] answer)
		{
			// The element count is taken from answer, so a must hold at least answer.Length
			// elements.
			fixed (double* ap = a)
			fixed (double* ansp = answer)
			{
				CopyValue(answer.Length, ap, ansp);
			}
		}
		/// <summary>
		/// ベクトルの要素を、他の配列の要素にコピーします。
		/// </summary>
		/// <param name="length">コピーする長さ。</param>
		/// <param name="a">コピーする配列。</param>
		/// <param name="answer">コピー先の配列。</param>
		private static unsafe void CopyValues(int length, double[]a, double[] answer)
		{
			// Only the first length elements are copied, so both arrays must be at least that
			// long.
			fixed (double* ap = a)
			fixed (double* ansp = answer)
			{
				CopyValue(length, ap, ansp);
			}
		}
		/// <summary>
		/// ベクトルの要素の合計。
		/// </summary>
		/// <param name="array">ベクトル。</param>
		/// <returns>ベクトルの要素の合計。</returns>
		private unsafe static double Sum(double[] array)
		{
			fixed (double* ap = array)
			{
				var answer = Sum(array.Length, ap);
				return answer;
			}
		}
		/// <summary>
		/// ベクトルの要素の合計。
		/// </summary>
		/// <param name="length">配列長さ。</param>
		/// <param name="array">ベクトル配列の先頭ポインタ。</param>
		/// <returns>ベクトルの要素の合計。</returns>
		private unsafe static double Sum(int length, double* array)
		{
			// Walks a pointer up to one past the last element; a length of 0 returns 0.0, and {1,
			// 2, 3} returns 6.0.
			double answer = 0.0;
			double* arrayend = array + length;
			while (array != arrayend)
			{
				answer += *(array++);
			}
			return answer;
		}
		/// <summary>
		/// ピボットの値を初期化します。
		/// </summary>
		/// <param name="pivot">ピボット配列。</param>
		internal static void ResetPivot(int[] pivot)
		{
			// Builds the identity permutation, e.g. {0, 1, 2} for length 3; each decomposition
			// needs this starting state because it records its swaps in the array.
			for (int i = 0; i < pivot.Length; ++i)
			{ pivot[i] = i; }
		}

		/// <summary>
		/// ベクトルの要素を、<see cref="Func{int, double}"/>で得られる値に設定します。
		/// </summary>
		/// <param name="answer">値の設定されるベクトル。</param>
		/// <param name="value">値の設定に使用する<see cref="Func{int, double}"/>。</param>
		private static unsafe void SetValue(double[] answer, Func<int, double> value)
		{
			fixed (double* ansp = answer)
			{
				SetValue(answer.Length, ansp, value);
			}
		}
		/// <summary>
		/// ベクトルの要素を、指定された値に設定します。
		/// </summary>
		/// <param name="answer">値が設定される配列。</param>
		/// <param name="value">値。</param>
		internal static unsafe void SetAll(double[] answer, double value = 0.0)
		{
			fixed (double* ansp = answer)
			{
				SetAll(answer.Length, ansp, value);
			}
		}

		/// <summary>
		/// 指定された行列の、X方向へのピボットの交換を行うメソッドを返します。
		/// </summary>
		/// <param name="dim">行列の列数。</param>
		/// <param name="matrix">行列配列。</param>
		/// <returns>X方向へのピボットの交換を行うメソッド。</returns>
		internal static Action<int, int> SwapX(int dim, double[,] matrix)
		{
			// The returned action captures dim and matrix and passes each index pair to
			// SwapColumn.
			return (i, n) => SwapColumn(dim, matrix, i, n);
		}
		/// <summary>
		/// 指定された行列の、Y方向へのピボットの交換を行うメソッドを返します。
		/// </summary>
		/// <param name="dim">行列の行数。</param>
		/// <param name="matrix">行列配列。</param>
		/// <returns>Y方向へのピボットの交換を行うメソッド。</returns>
		internal static Action<int, int> SwapY(int dim, double[,] matrix)
		{
			// The returned action captures dim and matrix and passes each index pair to SwapLow.
			return (i, n) => SwapLow(dim, matrix, i, n);
		}

		/// <summary>
		/// 指定された行列の行列式を計算するメソッドを返します。
		/// <para>動的に配列を作ります。</para>
		/// </summary>
		/// <param name="value">行列配列。</param>
		/// <returns>行列式を計算するメソッド。</returns>
		internal static Func<double> UnsafeDeterminantDelegate(double[,] value)
		{
			Checker.ArgumentTrue(Matrixs.DimI(value) == Matrixs.DimJ(value));

			// Pivot arrays and the working copy are allocated once here and shared by every call
			// of the returned delegate.
			int dim = Matrixs.DimI(value);
			var pivot_x = new int[dim];
			var pivot_y = new int[dim];
			var cash_m_array = new double[dim, dim];

			var copy = SetterValuesM(cash_m_array, value);
			return () =>
				{
					// The copy must come first, since the previous call's decomposition left LU
					// factors in the cache; repeated calls therefore see the current contents of
					// value.
					copy();

					ResetPivot(pivot_x);
					ResetPivot(pivot_y);
					UnsafeLUDecomposition(dim, cash_m_array, pivot_y, pivot_x, Double.Epsilon);
					// The determinant is the product of the diagonal of the LU factors, with the
					// sign of the row and column permutations.
					double determinant = ProductDiag(dim, dim, cash_m_array) * PivotSign(pivot_y) * PivotSign(pivot_x);

					return determinant;
				};
		}

		/// <summary>
		/// 指定された行列の逆行列を計算するメソッドを返します。
		/// <para>動的に配列を作ります。</para>
		/// </summary>
		/// <param name="answer">逆行列の設定先となる行列配列。</param>
		/// <param name="value">逆行列を算出するための行列配列。</param>
		/// <param name="method">使用するアルゴリズムの種類。</param>
		/// <param name="pivotx">X方向へのピボットの交換結果。</param>
		/// <param name="pivoty">Y方向へのピボットの交換結果。</param>
		/// <param name="epsilon">0とみなす範囲。</param>
		/// <returns>逆行列を設定するメソッド。</returns>
		internal static Func<int> UnsafeInverseSetter(double[,] answer, double[,] value, out IIOVector<int> pivotx, out IIOVector<int> pivoty, MatrixInverseMethod method, double epsilon)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(value);
			int dim = Matrixs.DimI(answer);
			Checker.ArgumentTrue(Matrixs.DimJ(answer) == dim);
			Checker.ArgumentTrue(Matrixs.DimI(value) == dim);
			Checker.ArgumentTrue(Matrixs.DimJ(value) == dim);

			// Clamps the zero tolerance: NaN, 0 or any negative value becomes Double.Epsilon.
			if (Double.IsNaN(epsilon) || epsilon < Double.Epsilon)
			{ epsilon = Double.Epsilon; }

			// Both out parameters start as null; each algorithm branch assigns only the pivot
			// vectors it uses.
			pivotx = pivoty = null;
			var swap_x = SwapX(dim, answer);
			var swap_y = SwapY(dim, answer);

			var copy_to_this = SetterValuesM(answer, value);
			// When answer and value are the same array, the data are already in place, so the copy
			// becomes a no-op.
			if (Object.ReferenceEquals(answer, value))
			{ copy_to_this = () => { }; }

			// 戻り値の値を変更して、アルゴリズムを実装する。
			switch (method & MatrixInverseMethod.InverseMethod)
			{
				// The mask keeps only the algorithm bits; flags such as AllowBaseChange and
				// PivotSquare are tested inside the branches.
				case MatrixInverseMethod.GaussJordan:
					{
						var pivot_x = new int[dim];
						pivotx = new VectorArray<int>(pivot_x);

						return () =>
							{
								copy_to_this();

								ResetPivot(pivot_x);
								// Inverts answer in place; 0 is returned on failure, and dim is
								// returned once the recorded pivots have been undone.
								if (!UnsafeGaussJordan(dim, answer, pivot_x, epsilon))
								{ return 0; }
								UnsafePivotRerease(dim, swap_y, pivot_x);
								return dim;
							};
					}
				// This branch does not use copy_to_this: answer is reset to the identity and value
				// serves as the working matrix.
				case MatrixInverseMethod.GaussElimination:
					{
						var pivot_x = new int[dim];
						pivotx = new VectorArray<int>(pivot_x);

						// 変換先の行列を自動生成するメソッド。
						Action cash_value = () => { };

						// Unless AllowBaseChange is set, every call first copies value into a
						// private buffer, so the caller's matrix is left untouched. With the flag
						// set, value itself is overwritten.
						if ((method & MatrixInverseMethod.AllowBaseChange) == 0)
						{
							double[,] value_tmp;
							value_tmp = new double[dim, dim];
							cash_value = SetterValuesM(value_tmp, value);
							// The captured variable is reassigned before the closure below is
							// created, so the closure works on the buffer.
							value = value_tmp;
						}

						var set_diag = SetterDiagMatrix(answer, 1.0);
						return () =>
							{
								cash_value();
								set_diag();

								ResetPivot(pivot_x);
								if (!UnsafeGaussElimination(dim, answer, value, pivot_x, epsilon))
								{ return 0; }
								UnsafePivotRerease(dim, swap_x, pivot_x);
								UnsafePivotRerease(dim, swap_y, pivot_x);
								return dim;
							};
					}
				// Row pivoting is always recorded; column pivoting is added only when PivotSquare
				// is set.
				case MatrixInverseMethod.LUDecomposition:
					{
						var pivot_y = new int[dim];
						pivoty = new VectorArray<int>(pivot_y);

						if ((method & MatrixInverseMethod.PivotSquare) != 0)
						{
							var pivot_x = new int[dim];
							pivotx = new VectorArray<int>(pivot_x);

							return () =>
								{
									copy_to_this();

									ResetPivot(pivot_x);
									ResetPivot(pivot_y);

									// The step returned by the decomposition bounds the inversion
									// steps and is also the delegate's result, unlike dim in the
									// Gauss branches.
									int step = UnsafeLUDecomposition(dim, answer, pivot_y, pivot_x, epsilon);
									UnsafeLUtoULInv(dim, step, answer);
									UnsafeULInvMul(dim, step, answer);
									// Row swaps of the decomposition are undone as column swaps of
									// the inverse, and column swaps as row swaps.
									UnsafePivotRerease(dim, swap_x, pivot_y);
									UnsafePivotRerease(dim, swap_y, pivot_x);

									return step;
								};
						}

						return () =>
							{
								copy_to_this();

								ResetPivot(pivot_y);

								// Passing null for the column pivots limits the decomposition to
								// row pivoting.
								int step = UnsafeLUDecomposition(dim, answer, pivot_y, null, epsilon);
								UnsafeLUtoULInv(dim, step, answer);
								UnsafeULInvMul(dim, step, answer);
								UnsafePivotRerease(dim, swap_x, pivot_y);

								return step;
							};
					}
				case MatrixInverseMethod.LDUIndex:
					{
						// Like LU with PivotSquare, dependent rows and columns are moved to the end:
						// the first step entries of pivotx index the independent ones.
						var pivot_x = new int[dim];
						var pivot_y = new int[dim];
						pivotx = new VectorArray<int>(pivot_x);
						pivoty = new VectorArray<int>(pivot_y);

						return () =>
							{
								copy_to_this();

								ResetPivot(pivot_x);
								ResetPivot(pivot_y);
								int step = UnsafeLUDecomposition(dim, answer, pivot_y, pivot_x, epsilon);
								// Unlike the LU branch, only step is passed, not dim.
								UnsafeLDUInverse(step, answer);
								UnsafePivotRerease(dim, swap_x, pivot_y);
								UnsafePivotRerease(dim, swap_y, pivot_x);

								return step;
							};
					}
				case MatrixInverseMethod.QR:
					{
						// Each call copies value into q, so the input is read from value even when
						// answer is a different array.
						var q = new double[dim, dim];
						var r = new double[dim, dim];
						var copy_to_q = SetterValuesM(q, value);

						return () =>
							{
								copy_to_q();
								// answer receives the result; 0 is returned on failure and dim on
								// success.
								if (!UnsafeQRInverse(dim, answer, q, r, epsilon))
								{ return 0; }
								return dim;
							};
					}
				default:
					// An unrecognised algorithm fails the argument check; null is returned only if
					// that check does not throw.
					Checker.ArgumentTrue(false);
					return null;
			}
		}

		/// <summary>
		/// 指定された行列同士の積を設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">積の設定先となる行列。</param>
		/// <param name="a">行列。</param>
		/// <param name="b">行列。</param>
		/// <returns>積を設定するメソッド。</returns>
		internal static Func<int> SetterMultiplyMatrix(double[,] answer, double[,] a, double[,] b)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			Checker.ArgumentTrue(Matrixs.DimI(answer) == Matrixs.DimI(a));
			Checker.ArgumentTrue(Matrixs.DimJ(answer) == Matrixs.DimJ(b));
			Checker.ArgumentTrue(Matrixs.DimJ(a) == Matrixs.DimI(b));

			// Shapes are fixed when the delegate is created. The result is the element count of
			// answer, e.g. 12 for a 3×4 product.
			return () => { Multiply(answer, a, b); return answer.Length; };
		}
		/// <summary>
		/// 指定された行列と縦ベクトルの積を設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">積の設定先となる行列。</param>
		/// <param name="a">行列。</param>
		/// <param name="b">ベクトル。</param>
		/// <returns>積を設定するメソッド。</returns>
		internal static Func<int> SetterMultiplyMatrixJ(double[,] answer, double[,] a, double[] b)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			Checker.ArgumentTrue(Matrixs.DimI(answer) == Matrixs.DimI(a));
			// answer must be a single column whose height matches the rows of a.
			Checker.ArgumentTrue(Matrixs.DimJ(answer) == 1);
			Checker.ArgumentTrue(Matrixs.DimJ(a) == Matrixs.Dim(b));

			return () => { Multiply(answer, a, b); return answer.Length; };
		}
		/// <summary>
		/// 指定された横ベクトルと行列の積を設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">積の設定先となる行列。</param>
		/// <param name="a">ベクトル。</param>
		/// <param name="b">行列。</param>
		/// <returns>積を設定するメソッド。</returns>
		internal static Func<int> SetterMultiplyMatrixI(double[,] answer, double[] a, double[,] b)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			// answer must be a single row whose width matches the columns of b.
			Checker.ArgumentTrue(Matrixs.DimI(answer) == 1);
			Checker.ArgumentTrue(Matrixs.DimJ(answer) == Matrixs.DimJ(b));
			Checker.ArgumentTrue(Matrixs.Dim(a) == Matrixs.DimI(b));

			return () => { Multiply(answer, a, b); return answer.Length; };
		}
		/// <summary>
		/// 指定された横ベクトルと縦ベクトルの積を設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">積をスカラ演算した結果が設定される行ベクトル。</param>
		/// <param name="a">縦ベクトル。</param>
		/// <param name="b">横ベクトル。</param>
		/// <returns>積を設定するメソッド。</returns>
		internal static Func<int> SetterMultiplyVectorJ(double[] answer, double[,] a, double[] b)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			// The result is a plain vector with one entry per row of a.
			Checker.ArgumentTrue(Matrixs.Dim(answer) == Matrixs.DimI(a));
			Checker.ArgumentTrue(Matrixs.DimJ(a) == Matrixs.Dim(b));

			return () => { Multiply(answer, a, b); return answer.Length; };
		}
		/// <summary>
		/// 指定された横ベクトルと縦ベクトルの積を設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">積をスカラ演算した結果が設定される縦ベクトル。</param>
		/// <param name="a">縦ベクトル。</param>
		/// <param name="b">横ベクトル。</param>
		/// <returns>積を設定するメソッド。</returns>
		internal static Func<int> SetterMultiplyVectorI(double[] answer, double[] a, double[,] b)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			// The result is a plain vector with one entry per column of b.
			Checker.ArgumentTrue(Matrixs.Dim(answer) == Matrixs.DimJ(b));
			Checker.ArgumentTrue(Matrixs.Dim(a) == Matrixs.DimI(b));

			return () => { Multiply(answer, a, b); return answer.Length; };
		}
		/// <summary>
		/// 指定された縦ベクトルと横ベクトルの積を設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">積の設定先となる行列。</param>
		/// <param name="a">縦ベクトル。</param>
		/// <param name="b">横ベクトル。</param>
		/// <returns>積を設定するメソッド。</returns>
		internal static Func<int> SetterMultiplyMatrixV(double[,] answer, double[] a, double[] b)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentNotNull(b);
			// Forms the outer product: answer has a's length as its rows and b's length as its
			// columns.
			Checker.ArgumentTrue(Matrixs.DimI(answer) == Matrixs.Dim(a));
			Checker.ArgumentTrue(Matrixs.DimJ(answer) == Matrixs.Dim(b));

			return () => { Multiply(answer, a, b); return answer.Length; };
		}

		/// <summary>
		/// 指定された行列の転置行列を設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">設定先となる行列。</param>
		/// <param name="a">行列。</param>
		/// <returns>行列を設定するメソッド。</returns>
		internal static Func<int> SetterTranspose(double[,] answer, double[,] a)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			Checker.ArgumentTrue(Matrixs.DimI(answer) == Matrixs.DimJ(a));
			Checker.ArgumentTrue(Matrixs.DimJ(answer) == Matrixs.DimI(a));

			// The dimensions are captured once; for a 2×3 a, answer is 3×2 and the delegate
			// returns 6.
			int dim_i = Matrixs.DimI(a);
			int dim_j = Matrixs.DimJ(a);

			return () => { Transpose(dim_i, dim_j, answer, a); return answer.Length; };
		}

		/// <summary>
		/// 指定された値を、他の値に設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">設定先となる行列。</param>
		/// <param name="a">値。</param>
		/// <returns>値を設定するメソッド。</returns>
		internal static Action SetterValuesM(double[,] answer, double[,] a)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			// Both dimensions must match exactly; for differing shapes use SetterValuesDifferentM.
			Checker.ArgumentTrue(Matrixs.DimI(answer) == Matrixs.DimI(a));
			Checker.ArgumentTrue(Matrixs.DimJ(answer) == Matrixs.DimJ(a));

			return () => { CopyValues(a, answer); };
		}
		/// <summary>
		/// 指定された値を、他の値に設定します。
		/// <para>行列long, 実質を違えて指定できる。正方の最小長はあわせて行なう。</para>
		/// </summary>
		/// <param name="answer">設定先となる行列。</param>
		/// <param name="a">値。</param>
		/// <returns>値を設定するメソッド。</returns>
		internal static Action SetterValuesDifferentM(double[,] answer, double[,] a)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);
			int dimFromJ = Matrixs.DimJ(a);
			int dimAnsJ = Matrixs.DimJ(answer);

			// Identical shapes take the plain full copy.
			if (Matrixs.DimI(answer) == Matrixs.DimI(a) && dimAnsJ == dimFromJ)
			{ return () => { CopyValues(a, answer); }; }

			// Otherwise only the overlapping top-left block is copied. Both row lengths are passed
			// so that each row can be located; for a 3×5 a and a 4×2 answer, a 3×2 block is copied
			// with row lengths 5 and 2.
			int dimI = Math.Min(Matrixs.DimI(answer), Matrixs.DimI(a));
			int dimJ = Math.Min(dimAnsJ, dimFromJ);

			return () => { CopyValues(dimI, dimJ, dimFromJ, dimAnsJ, a, answer); };
		}
		/// <summary>
		/// 指定された値を、他の値に設定します。
		/// <para>配列長さの違いを考慮する。</para>
		/// </summary>
		/// <param name="answer">設定先となる配列。</param>
		/// <param name="a">値の配列。</param>
		/// <returns>値を設定するメソッド。</returns>
		internal static Action SetterValuesDifferentV(double[] answer, double[] a)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(a);

			// The shorter length wins; copying from 5 elements into 3 copies 3.
			int length = Math.Min(a.Length, answer.Length);
			return () => { CopyValues(length, a, answer); };
		}

		/// <summary>
		/// ベクトルの要素を、<see cref="Func{int, double}"/>で得られる値に設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">値を設定するベクトル。</param>
		/// <param name="value">値の生成に使用する<see cref="Func{int, double}"/>。</param>
		/// <returns>設定を行なうメソッド。</returns>
		internal static Action SetterValueVector(double[] answer, Func<int, double> value)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(value);
			// The generator is invoked anew on each call, so the values can change from call to
			// call.
			return () => { SetValue(answer, value); };
		}
		/// <summary>
		/// 行列の要素を、<see cref="Func{int, int, double}"/>で得られる値に設定するメソッドを返します。
		/// </summary>
		/// <param name="answer">値を設定する行列。</param>
		/// <param name="value">値の生成に使用する<see cref="Func{int, int, double}"/>。</param>
		/// <returns>設定を行なうメソッド。</returns>
		internal static Action SetterValueMatrix(double[,] answer, Func<int, int, double> value)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(value);
			// The generator is invoked anew on each call, so the values can change from call to
			// call.
			return () => { SetValue(answer, value); };
		}
		/// <summary>
		/// 対角行列の設定を行うメソッドを返します。
		/// </summary>
		/// <param name="answer">設定先の行列。</param>
		/// <param name="value">設定値。</param>
		/// <returns>対角行列を設定するメソッド。</returns>
		internal static Action SetterDiagMatrix(double[,] answer, double value = 1.0)
		{
			Checker.ArgumentNotNull(answer);
			// Only the shorter side is covered; a 2×3 matrix gets two diagonal entries.
			int dim = Math.Min(Matrixs.DimI(answer), Matrixs.DimJ(answer));
			return () => { SetDiag(dim, answer, value); };
		}
	}
}
