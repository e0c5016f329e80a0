/*
 * Square matrices, where both dimensions are TI, built on the generic Matrix base. They add a
 * power operator, a product operator, a determinant and an inverse. Inverse follows the base
 * pattern: a new answer, an action from InverseCore, then Update. Because of this the inverse can
 * be recomputed from its operand. Subclasses such as the double version override
 * DeterminantDelegate and InverseCore to supply faster routines.
 */
using System;
using System.Linq;

using PelsaVan.Text;

using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.TensorModel
{
	/// <summary>
	/// このインスタンスは算術演算のactionを非同期する
	/// </summary>
	[Serializable]
	public abstract class MatrixSquare<TSquare, T, TI>
		: Matrix<TSquare, TSquare, TSquare, TSquare, T, TI, TI>
		, IMatrixSquare<TSquare, T, TI>
		, IMatrix<T>
		where TSquare : MatrixSquare<TSquare, T, TI>
		where TI : Dimension<TI>
	{
		public static TSquare operator ^(MatrixSquare<TSquare, T, TI> value, int power)
		{
			Checker.ArgumentNotNull(value);

			// The power is handed to the shared PowerMatrix helper together with the operand typed
			// as TSquare.
			var answer = PowerMatrix(value.Cast, power);

			return answer;
		}

		public static TSquare operator &(MatrixSquare<TSquare, T, TI> left, TSquare right)
		{
			var answer = left.MultiplyMatrix(right.Cast);

			return answer;
		}
		protected MatrixSquare(T[,] array = null)
			: base(array)
		{
		}

		/// <summary>
		/// A new delegate is built on each call; Determinant runs it once and discards it.
		/// </summary>
		public virtual Func<T> DeterminantDelegate()
		{
			var answer = MatrixCalculator.DeterminantDelegate(this);

			return answer;
		}

		public T Determinant()
		{
			return DeterminantDelegate()();
		}

		public TSquare Inverse()
		{
			var answer = NewIJ();
			var action = InverseCore(answer);

			return answer.Update(action, this);
		}

		/// <summary>
		/// The two out results of InverseSetter are discarded; only the setter is used as the
		/// Update action.
		/// </summary>
		protected virtual Func<int> InverseCore(TSquare answer)
		{
			var action = MatrixCalculator.InverseSetter(answer, this, out var _, out var __, OperationInfoMatrix<T>.Info.DefaultInverseMethod);

			return action;
		}
	}

	/// <summary>
	/// このインスタンスは算術演算のactionを非同期する
	/// </summary>
	[Serializable]
	public class MatrixSquare<T, TI>
		: MatrixSquare<MatrixSquare<T, TI>, T, TI>
		, IMatrixSquare<MatrixSquare<T, TI>, T, TI>
		, IMatrix<T>
		where TI : Dimension<TI>
	{
		public MatrixSquare(T[,] array = null) : base(array) {}

		public sealed override MatrixSquare<T, TI> Cast
		{
			get { return this; }
		}

		/// <summary>
		/// The conversions build constant square matrices through the OperationInfo factory for
		/// this type.
		/// </summary>
		public static implicit operator MatrixSquare<T, TI>(double value)
		{
			return OperationInfo<MatrixSquare<T, TI>>.Info.ConstReal(value);
		}
		public static implicit operator MatrixSquare<T, TI>(int value)
		{
			return OperationInfo<MatrixSquare<T, TI>>.Info.ConstInt(value);
		}
	}
}
