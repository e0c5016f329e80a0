/*
 * Runs an iterative descent in which a subclass supplies each step and the base class moves the
 * point, refreshes the gradient and decides when to stop. UpdateResult starts from Parameters,
 * takes one first step through UpdateDecentVectorFirst, then repeats UpdateDecentVector until
 * UpdatingCheck reports a small enough step or the count limit is reached. After each step it
 * shifts Current into Previous, takes the new point from _decented, recomputes Gradient into _grad
 * with the two epsilon settings, and keeps the step in PreviousDecent. It finishes by asking the
 * result for its minimum cost and letting the subclass fill in the standard error.
 */
using System;
using System.Linq;
using PelsaVan;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>勾配ベクトルの算出方法を登録することで c_d * d_n + c_g * g_n の形で値の更新を行う手法を表します。</summary>
	/// <typeparam name="T">計算に使う型。</typeparam>
	internal abstract class DecentMethodCore<T> : IMinimizationMethod<T>
	{
		#region Fields

		internal readonly T _zero;
		internal readonly Func<T, T, T> _add;
		internal readonly Func<T, T, T> _mul;
		internal readonly Func<T, T, T> _sub;
		internal readonly Func<T, T, T> _div;
		internal readonly Func<T, T, bool> _less_than;

		#region Settings

		/// <summary>
		/// _threshold is compared with the squared length of the step, and the two epsilons are
		/// passed on unchanged to MakeGradientVector.
		/// </summary>
		private T _threshold, _epsilon_mul, _epsilon_add;
		private int _calculation_count_max;

		#endregion

		#region CalculatingInfo
		private int _calculation_count;

		private readonly MinimizationResult<T> _result;

		private readonly VectorAssignable<T>
			_prev, _decent_prev, _current, _decent,
			_grad, _params;

		private readonly Vector<T> _decented;

		#endregion

		#endregion

		#region Properties

		#region Override Required Method

		public abstract IMinimizationMethod<T> Copy();

		/// <summary>
		/// Called once, after the cost minimum has been updated at the end of UpdateResult.
		/// </summary>
		protected abstract void UpdateStandardError();

		/// <summary>
		/// UpdateResult reads _decented right after this call, so an override must leave the next
		/// point there.
		/// </summary>
		protected abstract void UpdateDecentVector();

		#endregion

		#region Settings

		public T CalculationThreshold
		{
			get { return _threshold; }
			set { this._threshold = value; }
		}

		public T EpsilonForGradientMul
		{
			get { return _epsilon_mul; }
			set { this._epsilon_mul = value; }
		}

		public T EpsilonForGradientAdd
		{
			get { return _epsilon_add; }
			set { this._epsilon_add = value; }
		}

		public int CalculationCount
		{
			get { return this._calculation_count; }
		}

		public int CalculationCountThreshold
		{
			get { return _calculation_count_max; }
			// Values below 1 become 1 (0 gives 1), so the loop in UpdateResult always runs at
			// least once.
			set { _calculation_count_max = Math.Max(value, 1); }
		}

		#endregion

		#region CalculatingInfo

		public IMinimizationResult<T> Result
		{
			get { return _result; }
		}

		public Vector<T> Previous
		{
			get { return _prev; }
		}

		public Vector<T> PreviousDecent
		{
			get { return _decent_prev; }
		}

		public Vector<T> Current
		{
			get { return _current; }
		}

		public Vector<T> Decent
		{
			get { return _decent; }
		}

		public Vector<T> Gradient
		{
			get { return _grad; }
		}

		public Vector<T> Parameters
		{
			get { return _params; }
		}

		public Vector<T> StandardError
		{
			get { return _result.StandardError(); }
		}

		#endregion

		#endregion

		#region Methods

		#region InternalMethod

		protected void ParametersAssignCurrent()
		{
			_params.Assign(_current);
		}

		protected void CurrentAssignParameters()
		{
			_current.Assign(_params);
		}

		#endregion

		#region Interface

		public bool UpdateResult()
		{
			// Each run starts again from Parameters, so values left in Current by an earlier run
			// are discarded.
			_current.Assign(_params);

			EstimationExtensions.MakeGradientVector(_result.Base, _grad, _epsilon_mul, _epsilon_add);

			_prev.Assign(_current);
			// The first step goes through its own hook so that a subclass can start differently
			// when no earlier step exists.
			UpdateDecentVectorFirst();
			_current.Assign(_decented);
			EstimationExtensions.MakeGradientVector(_result.Base, _grad, _epsilon_mul, _epsilon_add);

			// The step is kept only after the gradient at the new point is ready, so the next
			// UpdateDecentVector sees the previous step together with the new gradient.
			_decent_prev.Assign(_decent);

			// The counter is a field, so CalculationCount reports how many loop passes the last
			// run made.
			for (_calculation_count = 0; _calculation_count < _calculation_count_max; _calculation_count++)
			{
				UpdateDecentVector();
				_prev.Assign(_current);
				_current.Assign(_decented);
				EstimationExtensions.MakeGradientVector(_result.Base, _grad, _epsilon_mul, _epsilon_add);
				_decent_prev.Assign(_decent);
				if (!UpdatingCheck()) break;
			}

			_result.UpdateCostMin();
			UpdateStandardError();

			// True only when UpdatingCheck ended the loop; a break on the last pass leaves the
			// count at max - 1 and still returns true, while running out of passes leaves it equal
			// to the max and returns false.
			return _calculation_count < _calculation_count_max;
		}

		protected virtual void UpdateDecentVectorFirst()
		{
			this.UpdateDecentVector();
		}

		/// <summary>
		/// Continues while the squared length of the descent vector is above the threshold; for
		/// example, a descent of (3, 4) gives 25.
		/// </summary>
		protected virtual bool UpdatingCheck()
		{
			T sum_sq = _zero;
			for (int i = 0; i < this.Decent.Dim; i++)
			{
				sum_sq = _add(sum_sq, _mul(_decent[i], _decent[i]));
			}
			// The comparison is strict, so a squared length exactly equal to the threshold stops
			// the loop.
			var result = _less_than(_threshold, sum_sq);
			return result;
		}

		#endregion

		#endregion
	}
}
