/*
 * Matrices of fixed size, whose row and column counts come from Dimension type arguments. Each
 * operation (element-wise calculation, transpose, product) follows the same steps. It creates an
 * empty answer matrix. It builds a Func<int> action that fills the answer. It hands that action
 * and the operands to the answer's Update. Update stores a closure that first refreshes the
 * operands and then reruns the action, and it runs this closure once at once. The result therefore
 * holds values immediately. It can be recomputed later from its operands through Update(bool),
 * until Fix, Assign or AssignValues drops the closure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Numerics.TensorModel
{
	// Matrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>
	// Matrix<T, TI, TJ> : Matrix<Matrix<T, TI, TJ>, Matrix<T, TJ,TI>, MatrixSquare<T, TI>, MatrixSquare<T, TJ>, T, TI, TJ>
	
	/// <summary>
	/// このインスタンスは算術演算のactionを非同期する
	/// </summary>
	[Serializable]
	public abstract class Matrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>
		: MatrixOperator<TMatrix,TTranspose,TISquare,TJSquare, T, TI, TJ>
		, IIOMatrix<T>
		, IMatrixSetter<T>
		, IAssignable<IMatrix<T>>
		, IIOKeyValueCollection<Indexes2, T>
		, IKeyValueSetter<Indexes2, T>
		, ISyncCollection
		, IComposite<IDictionary<Indexes2, T>>
		, IUpdatable
		, IComposite<T[,]>
		, INumbers<TMatrix, T>
		where TMatrix : Matrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>
		where TTranspose : Matrix<TTranspose, TMatrix, TJSquare, TISquare, T, TJ, TI>
		where TISquare : Matrix<TISquare, TISquare, TISquare, TISquare, T, TI, TI>, IMatrixSquare<TISquare, T, TI>
		where TJSquare : Matrix<TJSquare, TJSquare, TJSquare, TJSquare, T, TJ, TJ>, IMatrixSquare<TJSquare, T, TJ>
		where TI : Dimension<TI>
		where TJ : Dimension<TJ>
	{
		/// <summary>
		/// この行列の評価を実行する
		/// </summary>
		protected TMatrix Update(Func<int> shallowUpdate, params IUpdatable[] args)
		{
			// Stores the recompute closure in _update and runs it once, then returns this matrix
			// as TMatrix.
			Checker.ArgumentNotNull(shallowUpdate);

			// 参照なら更新しない
			if (args == null || args.Length == 0)
				_update = (deep) =>
				{
					return shallowUpdate();
				};
			else
				// どちらかの Imageをこの行列に設定したい場合は、外部委託のimageを先に実行する
				// もう一つの方はクラスター指定で次に実行する
				_update = (deep) =>
				{
					// Starting at Int32.MaxValue makes the first operand's count the minimum. Each
					// operand is refreshed before this matrix's own action runs, so the action
					// reads current operand values.
					int shallowupdate = Int32.MaxValue;
					foreach (var item in args)
						shallowupdate = Math.Min(shallowupdate, item.Update(deep));
					// Example: transposing a 2×3 matrix gives a 3×2 answer, whose action returns
					// 3. The fixed 2×3 operand returns its DimI of 2, so the minimum is 2.
					var shallow = Math.Min(shallowupdate, shallowUpdate());

					return shallow;
				};

			// This first run always passes deep = false. It fills the answer before the caller
			// receives it.
			_update(false);

			return Cast;
		}

		/// <summary>
		/// この行列の評価を実行する
		/// </summary>
		/// <param name="deep">再帰的に数式の評価を行う場合は、:true
		/// 行列<see cref="Matrix{T, TI, TJ}"/>を参照する<see cref="Matrix{T, TI, TJ}"/>も更新する</param>
		/// <returns>評価されなかった残りの<see cref="Matrix{T, TI, TJ}"/>を参照する<see cref="Matrix{T, TI, TJ}"/>の個数
		/// 参照が無い場合は、:<b>0</b></returns>
		public int Update(bool deep)
		{
			// A matrix with no stored closure (never derived, or fixed) reports its row count and
			// recomputes nothing.
			if (_update == null)
				return DimI;

			int shallow = _update(deep);

			return shallow;
		}

		/// <summary>
		/// ShallowUpdate()関数を削除する
		/// 次の更新で、この行列を参照している、計算式がDimXとなった場合は、更新できない
		/// </summary>
		public void Fix()
		{
			// 1つだけの参照に戻す
			_update = null;
		}

		/// <summary>
		/// This is null for plain or fixed matrices. Otherwise it holds the closure that
		/// Update(Func, params) installs.
		/// </summary>
		private Func<bool, int> _update;


		private readonly T[,] _array;
		public T[,] Base
		{
			get { return _array; }
		}
		/// <summary>
		/// A supplied array whose size matches the TI × TJ dimensions is kept by reference, so
		/// later writes through the indexer change the caller's array. A null or mismatched array
		/// is replaced with a new default-filled array.
		/// </summary>
		protected Matrix(T[,] array = null)
		{
			_array = array;

			if(_array == null || array.DimI() != Dimension<TI>.Dim || array.DimJ() != Dimension<TJ>.Dim)
				_array = new T[Dimension<TI>.Dim, Dimension<TJ>.Dim];
		}

		#region NewItem<Matrix<T, TI, TJ>, MatrixSquare<T, TI>, MatrixSquare<T, TJ>>

		protected static TMatrix NewIJ()
		{
			return OperationInfoMatrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>.Info.NewMatrix();
		}
		private static TTranspose NewJI()
		{
			return OperationInfoMatrix<TTranspose, TMatrix, TJSquare, TISquare, T, TJ, TI>.Info.NewMatrix();
		}
		private static TISquare NewII()
		{
			return OperationInfoMatrix<TISquare, TISquare, TISquare, TISquare, T, TI, TI>.Info.NewMatrix();
		}

		#endregion
		#region IVector
		/// <summary>
		/// Indexes go straight to the backing array, so an index outside the dimensions throws the
		/// array's own exception.
		/// </summary>
		public T this[int i, int j]
		{
			get { return _array[i, j]; }
			set { _array[i, j] = value; }
		}
		public T this[Indexes2 index]
		{
			get { return _array[index.I, index.J]; }
			set { _array[index.I, index.J] = value; }
		}

		T IMatrixSetter<T>.this[int i, int j]
		{
			set { _array[i, j] = value; }
		}
		T IKeyValueSetter<Indexes2, T>.this[Indexes2 index]
		{
			set { _array[index.I, index.J] = value; }
		}

		protected sealed override T GetItemCore(int i, int j)
		{
			return this[i, j];
		}

		public sealed override int DimI
		{
			get { return Dimension<TI>.Dim; }
		}
		public sealed override int DimJ
		{
			get { return Dimension<TJ>.Dim; }
		}
		/// <summary>
		/// After copying, Fix drops any recompute closure, so a later Update cannot overwrite the
		/// assigned values from old operands.
		/// </summary>
		public virtual void Assign(IMatrix<T> value)
		{
			Checker.ArgumentNotNull(value);
			MatrixCalculator.AssignValues(this, value);
			Fix();
		}
		public void AssignValues(Func<int, int, T> values)
		{
			Checker.ArgumentNotNull(values);
			MatrixCalculator.AssignValues(this, values);
			Fix();
		}
		#endregion
		#region MatrixOperator
		/// <summary>
		/// Builds a new I×J matrix whose cells are calc applied to this matrix's cells. The result
		/// stays linked to this matrix through Update.
		/// </summary>
		public sealed override TMatrix Calculate(Func<T, T> calc)
		{
			var answer = NewIJ();
			var action = CalculateCore(answer, calc);

			return answer.Update(action, this);
		}
		public sealed override TMatrix Calculate(TMatrix b, Func<T, T, T> calc)
		{
			var answer = NewIJ();
			var action = CalculateCore(answer, b, calc);

			return answer.Update(action, this, b);
		}
		public sealed override TMatrix Calculate(TMatrix b, TMatrix c, Func<T, T, T, T> calc)
		{
			var answer = NewIJ();
			var action = CalculateCore(answer, b, c, calc);

			return answer.Update(action, this, b, c);
		}

		protected sealed override TMatrix ConstValues(Func<int, int, T> values)
		{
			var answer = NewIJ();
			answer.AssignValues(values);
			return answer;
		}

		protected virtual Func<int> CalculateCore(TMatrix answer, Func<T, T> calc)
		{
			return () =>
			{
				MatrixCalculator.AssignCalc(answer, this, calc);

				return answer.DimI;
			};
		}
		protected virtual Func<int> CalculateCore(TMatrix answer, TMatrix b, Func<T, T, T> calc)
		{
			return () =>
			{
				MatrixCalculator.AssignCalc(answer, this, b, calc);

				return answer.DimI;
			};
		}
		protected virtual Func<int> CalculateCore(TMatrix answer, TMatrix b, TMatrix c, Func<T, T, T, T> calc)
		{
			return () =>
			{
				MatrixCalculator.AssignCalc(answer, this, b, c, calc);

				return answer.DimI;
			};
		}
		#endregion

		#region Matrix Operator
		public sealed override TTranspose Transpose()
		{
			var answer = NewJI();
			var action = TransposeCore(answer);

			return answer.Update(action, this);
		}
		public sealed override TISquare MultiplyMatrix(TTranspose value)
		{
			var answer = NewII();
			var action = MultiplyMatrixCore(answer, value);

			return answer.Update(action, this, value);
		}
		public sealed override TMatrix MultiplyMatrixSquare(TJSquare value)
		{
			var answer = NewIJ();
			var action = MultiplyMatrixCore(answer, value);

			return answer.Update(action, this, value);
		}
		/// <summary>
		/// Here the square value is the left factor, so value's MultiplyMatrixCore computes value ×
		/// this. The operands are listed in that same order.
		/// </summary>
		protected sealed override TMatrix MultiplyMatrixSquareLeftCore(TISquare value)
		{
			var answer = NewIJ();
			var action = value.MultiplyMatrixCore(answer, this);

			return answer.Update(action, value, this);
		}

		protected virtual Func<int> TransposeCore(TTranspose answer)
		{
			return () =>
			{
				MatrixCalculator.AssignTranspose(answer, this);

				return answer.DimI;
			};
		}
		/// <summary>
		/// The OperationInfo for T is looked up once, when the action is built, and reused on every
		/// recompute.
		/// </summary>
		protected virtual Func<int> MultiplyMatrixCore(IMatrixSetter<T> answer, IMatrix<T> value)
		{
			var op = OperationInfo.Info<T>();

			return () =>
			{
				MatrixCalculator.AssignMultiply(answer, this, value, op);

				return answer.DimI;
			};
		}
		#endregion
		#region Object
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Dim = ");
			sb.Append(DimI);
			sb.Append(" x ");
			sb.Append(DimJ);

			return sb.ToString();
		}
		#endregion

		#region IComposite<IDictionary<Indexes2, T>>
		IDictionary<Indexes2, T> IComposite<IDictionary<Indexes2, T>>.Base
		{
			get
			{
				// A new dictionary keyed by Indexes2 is built on each read, so later changes to
				// the matrix do not show in an earlier result.
				var d = Indexes.ZipValue(index => this[index]).ToDictionary();

				return d;
			}
		}
		#endregion
		#region ISyncCollection
		[NonSerialized]
		private object _sync_root;

		public virtual bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// The sync object is created lazily under lock(this). It is not serialized, so a
		/// deserialized matrix gets a new one on first use.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				lock (this)
					return _sync_root == null ?
						_sync_root = new Object() :
						 _sync_root;
			}
		}
		#endregion
	}


	/// <summary>
	/// このインスタンスは算術演算のactionを非同期する
	/// </summary>
	[Serializable]
	public class Matrix<T, TI, TJ>
		: Matrix<Matrix<T, TI, TJ>, Matrix<T, TJ, TI>, MatrixSquare<T, TI>, MatrixSquare<T, TJ>, T, TI, TJ>
		where TI : Dimension<TI>
		where TJ : Dimension<TJ>
	{
		/// <summary>
		/// Requires that TI and TJ differ. Square shapes use MatrixSquare&lt;T, TI&gt;, whose base
		/// chain does not pass through this class.
		/// </summary>
		static Matrix()
		{
			Checker.ArgumentTrue(typeof(TI) != typeof(TJ));
		}
		public Matrix(T[,] array = null)
			: base(array)
		{
		}

		public sealed override Matrix<T, TI, TJ> Cast
		{
			get { return this; }
		}

		public static implicit operator Matrix<T, TI, TJ>(double value)
		{
			return OperationInfo<Matrix<T, TI, TJ>>.Info.ConstReal(value);
		}
		public static implicit operator Matrix<T, TI, TJ>(int value)
		{
			return OperationInfo<Matrix<T, TI, TJ>>.Info.ConstInt(value);
		}

		#region Matrix Operator


		/// <summary>
		/// An I×J matrix times a J×K matrix gives I×K. TK varies per call, so the answer is
		/// constructed directly rather than through NewIJ.
		/// </summary>
		public Matrix<T,TI,TK> MultiplyMatrix<TK>(Matrix<T, TJ, TK> value)
			where TK : Dimension<TK>
		{
			Matrix<T, TI, TK> answer = new Matrix<T, TI, TK>();
			var action = MultiplyMatrixCore(answer, value);

			return answer.Update(action, this, value);
		}
		#endregion
	}
}
