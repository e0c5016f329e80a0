/*
 * Holds each data column as a double array and computes averages, deviation sums and correlations
 * over all rows in one pass through Update. The constructor copies every column into an array,
 * builds data vectors over those arrays, and requires every column to have the same number of
 * rows. The copy constructor builds new vectors and arrays from the source columns for Copy.
 * GetColumnArray hands out the stored array itself, so changes made through it are seen by later
 * updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;

namespace PelsaVan.Analysis
{
	/// <summary>クラスは統計量をステップを踏まず一度に計算できるクラスとなります。</summary>
	public class StatisticalArrays : StatisticalValues, IVector<IDataVector<double>>
	{
		#region Fileds

		private readonly int _data_count;
		private readonly IDataVector<double>[] _columns;
		internal readonly double[][] _arrays;

		#endregion

		#region Constructor

		private StatisticalArrays(IDataVector<double>[] columns)
			: base(columns.Length)
		{
			// Each column is copied into its own array, and the data vectors are then built over
			// those arrays, so _columns[i] and _arrays[i] describe the same values.
			this._arrays = columns.Select(p => p.Cast<double>().ToArray()).ToArray();
			this._columns = columns.Select((col, i) => col.ToDataVector(_arrays[i])).ToArray();
			// The row count comes from the first column, so a set with no columns fails on this
			// index.
			this._data_count = this._columns[0].Dim;
			Checker.ArgumentTrue(this._columns.All(p => p.Dim == this._data_count));
			Checker.ArgumentTrue(this._arrays.All(p => p != null && p.Length == this._data_count));
		}

		/// <summary>インスタンスを初期化します。</summary>
		public StatisticalArrays(IEnumerable<IDataVector<double>> columns)
			: this(Enumerable2.Where(columns).ToArray())
		{
		}

		/// <summary>View生成のためインスタンスを初期化します。</summary>
		protected StatisticalArrays(StatisticalArrays copy)
			: base(copy)
		{
			// The copy takes its own vectors and arrays from the source columns and skips the
			// length checks, since the source already passed them.
			this._columns = copy._columns.Select(col => col.ToDataVector()).ToArray();
			this._arrays = this._columns.Select(col => col.Cast<double>().ToArray()).ToArray();
			this._data_count = this._columns[0].Dim;
		}

		#endregion

		#region Methods

		#region Interfaces

		public override StatisticalValuesCore Copy()
		{
			return new StatisticalArrays(this);
		}

		#endregion

		#region GetColumn

		/// <summary>指定された列を返します。</summary>
		public double[] GetColumnArray(int i)
		{
			// Returns the stored array without copying it, so writes to it change the values that
			// Update reads.
			return _arrays[i];
		}

		/// <summary>指定された列を返します。</summary>
		public IDataVector<double> GetColumn(int i)
		{
			return _columns[i];
		}

		public sealed override IDataHead GetDataType(int i)
		{
			return this._columns[i];
		}

		#endregion

		#region Count

		/// <summary>列ごとの行数を返します。</summary>
		public sealed override int DataCount
		{
			get { return this._data_count; }
		}

		#endregion

		#region Analysis

		/// <summary>値を更新させます。</summary>
		protected override bool Update(double[] average, double[] fluctuation, double[,] correlation, ref double totalWaight)
		{
			for (int col = 0; col < this._arrays.Length; col++)
			{
				for (int row = 0; row < this._arrays[col].Length; row++)
				{
					average[col] += this._arrays[col][row];
				}
				// Divides by totalWaight rather than by the row count; a column {1, 2, 3} with a
				// weight of 3 averages to 2.
				average[col] /= totalWaight;
			}

			for (int col = 0; col < this._arrays.Length; col++)
			{
				for (int row = 0; row < this._arrays[col].Length; row++)
				{
					double dev = this._arrays[col][row] - average[col];
					// Adds into the arrays passed in, so the results are right only when the
					// caller passes zeroed arrays; fluctuation becomes the sum of squared
					// deviations, not a variance.
					fluctuation[col] += dev * dev;

					for (int colc = col + 1; colc < this._arrays.Length; colc++)
					{
						// Only the upper triangle is filled here, and the lower one is mirrored in
						// UpdateCovarianceToCorrelation.
						correlation[col, colc] += dev * (this._arrays[colc][row] - average[colc]);
					}
				}
			}

			UpdateCovarianceToCorrelation(fluctuation, correlation);

			return true;
		}

		protected static void UpdateCovarianceToCorrelation(double[] fluctuation, double[,] correlation)
		{
			for (int i = 0; i < fluctuation.Length; i++)
			{
				// The diagonal holds the square roots of the deviation sums for now, so the later
				// divisions can use them.
				correlation[i, i] = Math.Sqrt(fluctuation[i]);
			}

			for (int col = 0; col < fluctuation.Length; col++)
			{
				for (int colc = col + 1; colc < fluctuation.Length; colc++)
				{
					// A cross sum of 6 with deviation sums 4 and 9 gives 6 / (2 × 3) = 1; a
					// constant column gives 0 / 0, which is NaN for doubles.
					correlation[col, colc] = correlation[col, colc] / (correlation[colc, colc] * correlation[col, col]);
					correlation[colc, col] = correlation[col, colc];
				}
				// Set to 1 only after its own row is done, since later rows read only diagonals of
				// higher index, which still hold their square roots.
				correlation[col, col] = 1;
			}
		}

		#endregion

		#region Interfaces

		IDataVector<double> IKeyValueCollection<int, IDataVector<double>>.this[int index]
		{
			get { return this.GetColumn(index); }
		}

		IEnumerator<IDataVector<double>> IEnumerable<IDataVector<double>>.GetEnumerator()
		{
			return ((IVector<IDataVector<double>>)this).GetEnumeratorCore();
		}

		#endregion

		#endregion
	}
}
