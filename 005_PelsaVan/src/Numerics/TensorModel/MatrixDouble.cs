/*
 * Specialises the generic matrices for double. Assignment, transpose, product, determinant and
 * inverse are swapped for ArrayCalculator routines that work directly on double[,]. The swap
 * happens only when the matrices involved expose their storage through IComposite<double[,]>;
 * otherwise each override falls back to the generic base path. The Func<int> actions returned here
 * take part in the same Update mechanism as the generic ones.
 */
using System;

using PelsaVan;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.TensorModel
{

	/// <summary>
	/// このインスタンスは算術演算のactionを非同期する
	/// </summary>
	[Serializable]
	public class Matrix<TI, TJ>
		: Matrix<double, TI, TJ>
		where TI : Dimension<TI>
		where TJ : Dimension<TJ>
	{
		public Matrix(double[,] array = null) : base(array){}

		#region Assinable<IMatrix<double>>
		/// <summary>
		/// When the source exposes a double[,], ArrayCalculator builds a copy setter, and the
		/// trailing () runs it at once. Other sources go through the generic element-wise Assign.
		/// </summary>
		public sealed override void Assign(IMatrix<double> value)
		{
			if (value is IComposite<double[,]> m)
				ArrayCalculator.SetterValuesDifferentM(Base, m.Base)();
			else
				base.Assign(value);
		}
		#endregion


		/// <summary>
		/// The type pattern also fails for null, so a null answer falls through to the base
		/// implementation.
		/// </summary>
		protected sealed override Func<int> TransposeCore(Matrix<double, TJ, TI> answer)
		{
			// 直積集合によるnullチェック
			if (answer is IComposite<double[,]> a)
				return ArrayCalculator.SetterTranspose(a.Base, Base);
			else
				return base.TransposeCore(answer);
		}

		/// <summary>
		/// The array routine is used only when both the answer and value expose double[,]; if
		/// either does not, the generic OperationInfo-based product is used.
		/// </summary>
		protected sealed override Func<int> MultiplyMatrixCore(IMatrixSetter<double> answer, IMatrix<double> value)
		{
			// 直積集合によるnullチェック
			if (answer is IComposite<double[,]> a && value is IComposite<double[,]> b)
				return ArrayCalculator.SetterMultiplyMatrix(a.Base, Base, b.Base);
			else
				return base.MultiplyMatrixCore(answer, value);

			
		}
		
	}

	/// <summary>
	/// このインスタンスは算術演算のactionを非同期する
	/// </summary>
	[Serializable]
	public class MatrixSquare<TI>
		: MatrixSquare<double, TI>
		where TI : Dimension<TI>
	{
		public MatrixSquare(double[,] array = null) : base(array) { }


		#region Assinable<IMatrix<double>>
		public sealed override void Assign(IMatrix<double> value)
		{
			if (value is IComposite<double[,]> m)
				ArrayCalculator.SetterValuesDifferentM(Base, m.Base)();
			else
				base.Assign(value);
		}
		#endregion

		/// <summary>
		/// Replaces the generic determinant delegate with one built from the backing double array.
		/// Determinant() in the base class runs whichever delegate this returns.
		/// </summary>
		public sealed override Func<double> DeterminantDelegate()
		{
			// T型をDouble型に変換できることで、高速にアクセスできる
			var answer = ArrayCalculator.UnsafeDeterminantDelegate(Base);

			return answer;
		}

		protected sealed override Func<int> InverseCore(MatrixSquare<double, TI> answer)
		{
			Checker.ArgumentNotNull(answer);

			// 直積集合によるnullチェック
			if (answer is IComposite<double[,]> a)
			{
				// The two out results are discarded. The inverse method comes from the default in
				// OperationInfoMatrix<double>. The returned setter becomes the recompute action
				// passed to Update.
				var action = ArrayCalculator.UnsafeInverseSetter(a.Base, Base, out var _, out var __, OperationInfoMatrix<double>.Info.DefaultInverseMethod, double.NaN);

				return action;
			}
			else
				// T型をその他の手段でアクセスできる
				return base.InverseCore(answer);
		}

		protected sealed override Func<int> TransposeCore(MatrixSquare<double, TI> answer)
		{
			// 直積集合によるnullチェック
			if (answer is IComposite<double[,]> a)
				return ArrayCalculator.SetterTranspose(a.Base, Base);
			else
				return base.TransposeCore(answer);
		}

		/// <summary>
		/// Follows the same pattern as the non-square product: the array routine runs when both
		/// storages are double[,], and the generic path handles everything else.
		/// </summary>
		protected sealed override Func<int> MultiplyMatrixCore(IMatrixSetter<double> answer, IMatrix<double> value)
		{
			// 直積集合によるnullチェック
			if (answer is IComposite<double[,]> a && value is IComposite<double[,]> b)
			{
				return ArrayCalculator.SetterMultiplyMatrix(a.Base, Base, b.Base);
			}
			else
				return base.MultiplyMatrixCore(answer, value);
		}
	}
}
