/*
 * Finds a minimum of a one-parameter function by golden-section search, plus a variant that first
 * samples a grid and then searches around some of the samples. Both expose the same step protocol:
 * InitializeParameter, then Initialize, then repeated pairs of UpdateStepSetParameter, which
 * writes the next point into Function.Parameter, and UpdateStep, which evaluates it and moves the
 * bracket. The main search keeps four points a < b < c < d with their costs and records the best
 * point through SetMinimumValue. MultiMethod drives one inner GoldenSectionMethod over the same
 * function and splits its step count between the grid and the inner searches.
 */
using System;
using PelsaVan;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>極小点を探る方法として黄金分割法を表します。</summary>
	/// <remarks>初期値と区間算出式は、関数の定義域でありまた関数が単峰型性を持つことが前提となっています。</remarks>
	/// <typeparam name="T">数値の型。</typeparam>
	public class GoldenSectionMethod<T> : ScalaLoopMinimizationCore<T>
	{
		#region Fields

		private static readonly Func<T, T, T> __mul = OperationInfo.Func<T>.Multiply;
		private static readonly Func<T, T, T> __add = OperationInfo.Func<T>.Add;
		private static readonly Func<T, T, bool> __grater_than = OperationInfo.Func<T>.GreaterThan;

		/// <summary>
		/// (√5 − 1) / 2 ≈ 0.618, and its complement is ≈ 0.382; since 0.618² ≈ 0.382, one inner
		/// point of each narrowed bracket is an old point and needs no new evaluation.
		/// </summary>
		private static readonly T __gold_ratio = OperationInfo.Func<T>.Divide(OperationInfo.Func<T>.Add(OperationInfo.Func<T>.Sqrt(OperationInfo.ConstInt<T>(5)), OperationInfo.ConstInt<T>(-1)), OperationInfo.ConstInt<T>(2));
		private static readonly T __gold_ratio_s = OperationInfo.Func<T>.Subtract(OperationInfo.One<T>(), __gold_ratio);

		/// <summary>次に計算されるパラメータと実行するメソッドを表します。</summary>
		private CalcuratingIndex _current;
		/// <summary>演算済みの共通計算の回数を表します。</summary>
		private int _calcurating_phase;

		#region PointsAndValues

		private T _a_value, _b_value, _c_value, _d_value;

		#endregion

		#region FunctionParameterValues

		private T _a, _b, _c, _d;

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Defaults to one, so without a setting the bracket spans [InitialValue, InitialValue +
		/// 1].
		/// </summary>
		private T _interval = OperationInfo.One<T>();
		/// <summary>関数の定義域でありまた関数が単峰である期待される区間を取得または設定します。</summary>
		public T Interval
		{
			get { return _interval; }
			set { _interval = value; }
		}

		#endregion

		#region Constructor

		/// <summary>初期化します。</summary>
		/// <param name="function">最小化させるスカラー値関数を指定します。</param>
		public GoldenSectionMethod(IScalaFunction<T> function)
			: base(function)
		{
		}

		#endregion

		#region Methods

		private T FunctionCalcurate(T parameter)
		{
			Function.Parameter.Value = parameter;
			return Function.Calculate();
		}

		public override void InitializeParameter()
		{
			// With InitialValue 0 and Interval 1 the bracket becomes a = 0, b ≈ 0.382, c ≈ 0.618,
			// d = 1.
			_a = InitialValue;
			_b = __add(InitialValue, __mul(__gold_ratio_s, Interval));
			_c = __add(InitialValue, __mul(__gold_ratio, Interval));
			_d = __add(InitialValue, Interval);

			// Phases 0 to 3 evaluate a, b, c and d in that order before any narrowing happens.
			_calcurating_phase = 0;
			UpdateStepSetParameter();
		}

		public override void Initialize()
		{
			UpdateStep();
		}

		public override bool UpdateStepSetParameter()
		{
			// While the phase is 3 or below it selects the point directly; after that _current
			// keeps the point chosen by the last narrowing in UpdateStep.
			if (_calcurating_phase <= 3)
			{
				_current = (CalcuratingIndex)_calcurating_phase;
			}

			switch (_current)
			{
				case CalcuratingIndex.A:
					Function.Parameter.Value = _a;
					return true;
				case CalcuratingIndex.B:
					Function.Parameter.Value = _b;
					return true;
				case CalcuratingIndex.C:
					Function.Parameter.Value = _c;
					return true;
				case CalcuratingIndex.D:
					Function.Parameter.Value = _d;
					return true;
				case CalcuratingIndex.Stoped:
				default:
					return false;
			}
		}

		public override bool UpdateStep()
		{
			switch (_current)
			{
				case CalcuratingIndex.Stoped:
					return false;
				case CalcuratingIndex.A:
					_a_value = Function.Calculate();
					break;
				case CalcuratingIndex.B:
					_b_value = Function.Calculate();
					break;
				case CalcuratingIndex.C:
					_c_value = Function.Calculate();
					break;
				case CalcuratingIndex.D:
					_d_value = Function.Calculate();
					break;
			}

			// During the first four evaluations the bracket is only filled in, and no minimum is
			// recorded yet.
			if (_calcurating_phase <= 3)
			{
				_calcurating_phase++;
				return true;
			}

			// If the cost rises from a to b or from b to c, the minimum is taken to lie in [a, c],
			// so d moves in; otherwise it lies in [b, d] and a moves in.
			if (__grater_than(_b_value, _a_value) || __grater_than(_c_value, _b_value))
			{
				if (__grater_than(_b_value, _a_value))
				{
					// The parameter is left on the recorded point, so a caller that reads
					// Function.Parameter.Value after this step gets the point that belongs to the
					// recorded cost.
					Function.Parameter.Value = _a;
					this.SetMinimumValue(_a_value, _a);
				}
				else
				{
					Function.Parameter.Value = _b;
					this.SetMinimumValue(_b_value, _b);
				}
				_d = _c;
				_c = _b;
				// With a = 0 and d = 1 the left case gives d = 0.618, c = 0.382 and a new b =
				// 0.382 × 0.618 ≈ 0.236, and only b needs a new evaluation.
				_b = __add(__mul(__gold_ratio, _a), __mul(__gold_ratio_s, _d));
				_d_value = _c_value;
				_c_value = _b_value;
				_current = CalcuratingIndex.B;
			}
			else
			{
				Function.Parameter.Value = _c;
				this.SetMinimumValue(_c_value, _c);
				_a = _b;
				_b = _c;
				// Mirror of the left case: with a = 0 and d = 1 it gives a = 0.382, b = 0.618 and
				// a new c ≈ 0.764, and only c is evaluated next.
				_c = __add(__mul(__gold_ratio_s, _a), __mul(__gold_ratio, _d));
				_a_value = _b_value;
				_b_value = _c_value;
				_current = CalcuratingIndex.C;
			}

			_calcurating_phase++;
			return true;
		}

		#endregion

		/// <summary>
		/// First evaluates the function at CountIntervals + 2 evenly spaced points, then runs the
		/// inner search in turn around each sample that lies at or below the average of its
		/// neighbours.
		/// </summary>
		public class MultiMethod : ScalaLoopMinimizationCore<T>
		{
			#region Fields

			/// <summary>
			/// Used to average two neighbouring samples.
			/// </summary>
			private static readonly T __div2 = OperationInfo.ConstReal<T>(0.5);

			private readonly GoldenSectionMethod<T> _method;
			private readonly T[] _values;

			private T _value_min = OperationInfo.Zero<T>(), _value_max = OperationInfo.Zero<T>();
			/// <summary>
			/// -2 means not initialised, and both step methods return false until
			/// InitializeParameter sets it to -1.
			/// </summary>
			private int _calcurating_phase = -2;
			private bool _is_convex;
			#endregion

			#region Properties

			public int CountIntervals
			{
				get { return this._values.Length; }
			}

			public T Interval
			{
				get { return this._method.Interval; }
				set { this._method.Interval = value; }
			}

			#endregion

			#region Constructor

			public MultiMethod(IScalaFunction<T> function, int intervals)
				: base(function)
			{
				Checker.ArgumentTrue(intervals > 1);

				this._method = new GoldenSectionMethod<T>(function);
				this._values = new T[intervals];
			}

			#endregion

			#region Methods

			#region InternalMethods

			/// <summary>
			/// Index -1 and index CountIntervals reach the two end samples, so every grid sample 0
			/// to CountIntervals - 1 has a neighbour on each side.
			/// </summary>
			private T this[int index]
			{
				get
				{
					if (index < 0)
						return _value_min;
					if (index < _values.Length)
						return _values[index];
					return _value_max;
				}
				set
				{
					if (index < 0)
						_value_min = value;
					else if (index < _values.Length)
						_values[index] = value;
					else
						_value_max = value;
				}
			}

			private T MakeParameter(int index)
			{
				// Index -1 gives InitialValue and index k gives InitialValue + (k + 1) × Interval,
				// so with 4 intervals the grid covers 0 to 5 intervals past InitialValue.
				return __add(InitialValue, __mul(OperationInfo.ConstInt<T>(index + 1), Interval));
			}

			#endregion

			public sealed override void InitializeParameter()
			{
				// The steps left after the grid are shared among the intervals; MaxCount 100 with
				// 4 intervals gives each inner search (100 − 4) / 4 = 24 steps.
				if (MaxCount > CountIntervals)
					this._method.MaxCount = Math.Max(1, (this.MaxCount - CountIntervals) / CountIntervals);
				_calcurating_phase = -1;
				UpdateStepSetParameter();
			}

			public sealed override void Initialize()
			{
				UpdateStep();
			}

			public sealed override bool UpdateStepSetParameter()
			{
				if (_calcurating_phase < -1)
					return false;

				// Phases -1 to CountIntervals are the grid evaluations.
				if (_calcurating_phase <= CountIntervals)
				{
					_method.Function.Parameter.Value = MakeParameter(_calcurating_phase);
					return true;
				}

				// A new inner search starts every _method.MaxCount phases, counted from the first
				// phase after the grid.
				if ((_calcurating_phase - CountIntervals - 1) % _method.MaxCount == 0)
				{
					// With 4 intervals and 24 steps each, phase 5 picks sample 0 and phase 29
					// picks sample 1, and the choice wraps back to 0 after the last sample.
					int gm_i = ((_calcurating_phase - CountIntervals) / _method.MaxCount) % CountIntervals;
					T middle = __mul(__add(this[gm_i - 1], this[gm_i + 1]), __div2);
					// A sample counts as convex when it is not above the mean of its neighbours;
					// neighbours 2 and 6 with a sample of 3 give a mean of 4, so the sample
					// qualifies.
					_is_convex = !__grater_than(this[gm_i], middle);
					// The golden search covers one interval centred on the convex sample.
					this._method.InitialValue = __add(MakeParameter(gm_i), __mul(Interval, OperationInfo.ConstReal<T>(-0.5)));
					this._method.InitializeParameter();
				}
				else
					_method.UpdateStepSetParameter();
				// A skipped step still moves the phase on, so the next interval is reached.
				if (!_is_convex)
					_calcurating_phase++;
				return _is_convex;
			}

			public sealed override bool UpdateStep()
			{
				if (_calcurating_phase < -1)
					return false;

				if (_calcurating_phase <= CountIntervals)
				{
					this[_calcurating_phase] = _method.Function.Calculate();

					// The first grid sample is always recorded, and each later one replaces the
					// minimum only if it is strictly lower.
					if (_calcurating_phase == -1 || __grater_than(this.MinimizeCost, this[_calcurating_phase]))
					{
						SetMinimumValue(this[_calcurating_phase], MakeParameter(_calcurating_phase));
					}
				}
				else
				{
					if ((_calcurating_phase - CountIntervals - 1) % _method.MaxCount == 0)
					{
						// Initialize evaluates the first point that InitializeParameter set up on
						// the inner search in the matching UpdateStepSetParameter call.
						_method.Initialize();
					}
					else
					{
						_method.UpdateStep();
					}
					// Keeps the better of the grid minimum and the inner search minimum. The inner
					// cost stays invalid until its first narrowing, and Compare puts NaN lowest.
					if (OperationInfo<T>.Info.IsValid(_method.MinimizeCost) && __grater_than(MinimizeCost, _method.MinimizeCost))
					{
						SetMinimumValue(_method.MinimizeCost, _method.Function.Parameter.Value);
					}
				}

				this._calcurating_phase++;
				return true;
			}

			#endregion
		}

		/// <summary>次に計算されるパラメータと実行するメソッドを表します。</summary>
		private enum CalcuratingIndex
		{
			/// <summary>計算が終了していることを表します。</summary>
			Stoped = -1,
			/// <summary>左の下限となるパラメータ計算とその計算結果を代入を表します。</summary>
			A,
			/// <summary>上限と下限計算を合成したもうひとつのパラメータの計算とその計算結果を代入を表します。</summary>
			B,
			/// <summary>もうひとつのパラメータの計算とその計算結果を代入を表します。</summary>
			C,
			/// <summary>右の上限となるパラメータの計算とその計算結果を代入を表します。</summary>
			D,
		}
	}
}
