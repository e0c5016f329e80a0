/*
 * Holds per-item statistics for a fixed number of items and lets them be frozen into snapshots:
 * averages, fluctuation values, a square matrix, total weight, data count and data types.
 * StatisticalValuesCore fixes the item count and leaves the arrays, counts and types to derived
 * classes. StatisticalValues owns the arrays, and its sealed Update zeroes them before passing
 * them to a derived Update to fill. Cash produces a snapshot, either whole or with one item
 * dropped from every array and from both axes of the matrix. StatisticalValuesCash keeps its own
 * copy of the values, so each later Update writes that copy back instead of recomputing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PelsaVan.Numerics;
using PelsaVan.Data;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Analysis
{
	#region 統計値(注:これ以降に定義するクラスはSPSSの用語である"変数"と実装言語(C#等)の"変数(≓変量)"の混同を防ぐため"項"と呼ぶ。)

	/// <summary>
	/// 統計値の基本実装と未実装部分の定義を提供します。
	/// </summary>
	public abstract class StatisticalValuesCore
		:
		NonElement,
		IVector<IDataHead>
	{
		/// <summary>
		/// 項数（次元数）
		/// </summary>
		private readonly int _dim;

		#region 派生クラス用の定義

		/// <summary>
		/// 変動領域の参照
		/// </summary>
		public abstract double[] FluctuationArray { get; }
		/// <summary>
		/// 標準偏差法変換変動領域の参照
		/// </summary>
		public abstract double[,] StandardFluctuationArray { get; }
		/// <summary>
		/// 統計値を算出します。
		/// </summary>
		public abstract bool Update();
		/// <summary>
		/// 複製を作成します。
		/// </summary>
		public abstract StatisticalValuesCore Copy();
		/// <summary>
		/// 総重みデータ数の取得
		/// </summary>
		public abstract double TotalWaight { get; }
		/// <summary>
		/// 平均の取得
		/// </summary>
		public abstract double Average(int index);
		/// <summary>
		/// データ数を取得します
		/// </summary>
		public abstract int DataCount { get; }
		/// <summary>
		/// 指定された項目のデータ型を取得します
		/// </summary>
		/// <param name="i">指定項目</param>
		public abstract IDataHead GetDataType(int i);

		#endregion

		/// <summary>
		/// 統計値の構成部分の基本実装並びに未実装部分の定義
		/// </summary>
		/// <param name="dim">次元（項数）</param>
		protected StatisticalValuesCore(int dim)
		{
			// The item count must be positive, because every per-item array and the square matrix
			// are sized from it.
			Checker.ArgumentTrue(dim > 0, 1, null);

			_dim = dim;
		}

		/// <summary>
		/// 統計値の構成部分の基本実装並びに未実装部分の定義
		/// </summary>
		/// <param name="copy">複製元</param>
		protected StatisticalValuesCore(StatisticalValuesCore copy)
		{
			// Only the item count is taken here; each derived class copies its own arrays and
			// counts.
			Checker.ArgumentNotNull(copy, 1, null);

			_dim = copy._dim;
		}

		#region 派生クラスでオーバーライドした場合、キャッシュを行います。

		/// <summary>
		/// 派生クラスでオーバーライドした場合、キャッシュを行います。
		/// </summary>
		public virtual StatisticalValuesCore Cash(int removeIndex = -1)
		{
			// A negative removeIndex gives a full snapshot; zero or more drops that item, so the
			// snapshot has Dim - 1 items. StatisticalValues seals its own override that returns a
			// StatisticalValuesCash, so this path serves other derived classes.
			var cash =
				removeIndex < 0 ? new StatisticalValuesCoreCash(this) : new StatisticalValuesCoreCash(this, removeIndex);

			return cash;
		}

		#endregion
		#region IStatisticalValues(Part)<IDataType>メンバの実装

		public int Dim { get { return _dim; } }

		/// <summary>
		/// Reads straight from the array the derived class supplies, so an index outside 0..Dim-1
		/// throws IndexOutOfRangeException.
		/// </summary>
		public double Fluctuation(int index)
		{
			return FluctuationArray[index];
		}

		/// <summary>
		/// For StatisticalValues this array is the correlation matrix, so the value returned is the
		/// correlation coefficient of the two items.
		/// </summary>
		public double StandardFluctuation(int indexI, int indexJ)
		{
			return StandardFluctuationArray[indexI, indexJ];
		}

		/// <summary>
		/// Defaults to DataCount; being virtual, a derived class can report a different count of
		/// valid entries.
		/// </summary>
		public virtual int ValidDataCount { get { return DataCount; } }

		#endregion
		#region IDimension<IDataHead>メンバの実装

		/// <summary>
		/// 拡張メソッドによる高次元実装を促すために実装された抽象プロパティ。実装する場合、必ずThisオブジェクトとする。
		/// </summary>
		public TensorTypes Type { get { return TensorTypes.Vector; } }

		#endregion
		#region IKeyValueList<IDataHead>メンバの実装

		/// <summary>
		/// Indexing the object as a collection of data heads returns the data type of item index.
		/// </summary>
		IDataHead IKeyValueCollection<int, IDataHead>.this[int index] { get { return GetDataType(index); } }

		IEnumerable<int> IKeyCollection<int>.Indexes { get { return ((IKeyCollection<int>)this).IndexesCore(); } }

		IEnumerator<IDataHead> IEnumerable<IDataHead>.GetEnumerator()
		{
			return ((IKeyValueCollection<int, IDataHead>)this).GetEnumeratorCore();
		}

		#endregion
		#region IEnumerable実装

		/// <summary>
		/// Non-generic enumeration goes through the same helper as the generic one, so both yield
		/// the same sequence.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IKeyValueCollection<int, IDataHead>)this).GetEnumeratorCore();
		}

		#endregion
		#region オーバーライド

		public override string ToString()
		{
			// Appends the item count in brackets after the type text; a three-item instance ends
			// with "[3]".
			var text = ToTypeString() + "[" + _dim + "]";
			return text;
		}

		#endregion
	}

	/// <summary>
	/// キャッシュ版統計値クラス
	/// </summary>
	internal sealed partial class StatisticalValuesCoreCash : StatisticalValuesCore
	{
		#region 変数および派生クラスからの参照

		/// <summary>
		/// 分散
		/// </summary>
		private readonly double[] _fluctuation;
		/// <summary>
		/// 標準偏差
		/// </summary>
		private readonly double[,] _fluctuation_std;
		/// <summary>
		/// 総重みデータ数
		/// </summary>
		private readonly double _total_waight;
		/// <summary>
		/// データ数
		/// </summary>
		private readonly int _data_count;
		/// <summary>
		/// データ型のリスト
		/// </summary>
		private readonly IDataHead[] _data_types;

		/// <summary>
		/// 分散領域の取得を実装します
		/// </summary>
		public sealed override double[] FluctuationArray { get { return _fluctuation; } }
		/// <summary>
		/// 標準偏差法変換分散領域の取得を実装します
		/// </summary>
		public sealed override double[,] StandardFluctuationArray { get { return _fluctuation_std; } }

		#endregion
		#region コンストラクタ

		/// <summary>
		/// キャッシュ版統計値の構成要素の作成
		/// </summary>
		/// <param name="copy">情報の複製元</param>
		public StatisticalValuesCoreCash(StatisticalValuesCore copy)
			:
			base(copy)
		{
			// ToArray makes a new array, so later refills of the source's fluctuation values do
			// not change this snapshot.
			_fluctuation = copy.FluctuationArray.ToArray();
			_fluctuation_std = copy.StandardFluctuationArray.ToArrayCopy();
			_total_waight = copy.TotalWaight;
			_data_count = copy.DataCount;
			// Each item's data type is read once here, so the snapshot keeps the types as they
			// were at copy time.
			_data_types = Enumerable.Range(0, copy.Dim).Select(i => copy.GetDataType(i)).ToArray();
		}

		/// <summary>
		/// 指定した添え字の項目を除いたキャッシュ版統計値の構成要素の作成
		/// </summary>
		/// <param name="copy">情報の複製元</param>
		/// <param name="removeIndex">除く項目の添え字</param>
		public StatisticalValuesCoreCash(StatisticalValuesCore copy, int removeIndex)
			:
			base(copy.Dim - 1)
		{
			Checker.ArgumentTrue(0 <= removeIndex && removeIndex < copy.Dim, 1, null);

			// Keeps every element whose position is not removeIndex; with removeIndex 1, [a, b, c]
			// becomes [a, c].
			Func<double, int, bool> predication = (value, index) => index != removeIndex;

			_fluctuation = copy.FluctuationArray.Where(predication).ToArray();
			// The matrix is read row by row, the removed row is skipped, and the same position is
			// dropped within each remaining row; with Dim 3 and removeIndex 1, rows and columns 0
			// and 2 remain, giving a 2 by 2 matrix.
			_fluctuation_std = copy.StandardFluctuationArray
					.AsEnumerable(true)
					.Where((line, index) => index != removeIndex)
					.Select(line => line.Where(predication))
					.ToArrayMatrix();
			// Dropping an item leaves the total weight and data count exactly as in the source.
			_total_waight = copy.TotalWaight;
			_data_count = copy.DataCount;
			_data_types = Enumerable.Range(0, copy.Dim).Where(i => i != removeIndex).Select(i => copy.GetDataType(i)).ToArray();
		}

		#endregion
		#region StatisticalValuesメンバの実装

		/// <summary>
		/// Snapshot values are fixed, so there is nothing to recompute and success is reported.
		/// </summary>
		public override bool Update()
		{
			return true;
		}
		public override StatisticalValuesCore Copy()
		{
			// Builds a further snapshot of this snapshot through the full-copy constructor.
			return new StatisticalValuesCoreCash(this);
		}
		/// <summary>
		/// 総重みデータ数の取得
		/// </summary>
		public override double TotalWaight { get { return _total_waight; } }
		/// <summary>
		/// 平均の取得
		/// </summary>
		public override double Average(int index)
		{
			return 0d;
		}
		/// <summary>
		/// データ数を取得します
		/// </summary>
		public override int DataCount { get { return _data_count; } }
		/// <summary>
		/// 指定された項目のデータ型を取得します
		/// </summary>
		/// <param name="i">指定項目</param>
		public override IDataHead GetDataType(int i)
		{
			return _data_types[i];
		}

		#endregion
	}
	#endregion

	/// <summary>
	/// 統計値の構成を未実装な部分を含めて定義します。
	/// </summary>
	public abstract class StatisticalValues
		:
		StatisticalValuesCore
	{
		#region 定義

		/// <summary>
		/// 平均
		/// </summary>
		private readonly double[] _average;
		/// <summary>
		/// 変動
		/// </summary>
		private readonly double[] _fluctuation;
		/// <summary>
		/// 相関
		/// </summary>
		private readonly double[,] _correlation;
		/// <summary>
		/// 総重み
		/// </summary>
		private double _total_waight = double.NaN;

		#endregion
		#region 派生クラス用の定義

		/// <summary>
		/// 未実装部分を派生クラスで実装し平均、変動、相関、総重みを算定することを示します。
		/// </summary>
		/// <param name="average">平均領域</param>
		/// <param name="fluctuation">変動領域</param>
		/// <param name="correlation">相関領域</param>
		/// <param name="totalWaight">総重み</param>
		protected abstract bool Update(double[] average, double[] fluctuation, double[,] correlation, ref double totalWaight);

		/// <summary>
		/// 変動領域の参照を実装します
		/// </summary>
		public sealed override double[] FluctuationArray { get { return _fluctuation; } }
		/// <summary>
		/// 標準偏差法変換変動領域の参照を実装します
		/// </summary>
		public sealed override double[,] StandardFluctuationArray { get { return _correlation; } }

		#endregion
		#region 公開定義

		/// <summary>
		/// 平均領域の取得
		/// </summary>
		public double[] AverageArray { get { return _average; } }
		/// <summary>
		/// 相関領域の取得
		/// </summary>
		public double[,] CorrelationCoefficientArray { get { return _correlation; } }
		/// <summary>
		/// 平均、変動、相関、総重みを算出します。
		/// </summary>
		/// <returns>算定の正否を返す。</returns>
		public sealed override bool Update()
		{
			// The weight starts at the data count, so a derived Update that leaves totalWaight
			// untouched yields an unweighted total.
			var totalwaight = (double)DataCount;

			// All three areas are reset to zero before the derived Update runs, so derived code
			// can add into them. The same array objects are reused, so references obtained from
			// AverageArray or CorrelationCoefficientArray see the new values.
			_average.SetValues(TypeInference.Cash(0d).Repeat(_average.Length), -1, -1);
			_fluctuation.SetValues(TypeInference.Cash(0d).Repeat(_fluctuation.Length), -1, -1);
			_correlation.SetValues(TypeInference.Cash(0d).Repeat(_correlation.Length), -1, -1, -1, -1);

			// The total weight is stored only on success. On failure TotalWaight keeps its earlier
			// value while the arrays hold whatever the derived Update left in them.
			if (Update(_average, _fluctuation, _correlation, ref totalwaight))
			{
				_total_waight = totalwaight;
				return true;
			}

			return false;
		}

		#endregion
		#region コンストラクタ

		/// <summary>
		/// 統計値の構成部分の基本実装並びに未実装部分の定義
		/// </summary>
		/// <param name="dim">次元（項数）</param>
		protected StatisticalValues(int dim)
			:
			base(dim)
		{
			// Until the first successful Update, TotalWaight reports the item count.
			_total_waight = dim;
			_average = new double[dim];
			_fluctuation = new double[dim];
			_correlation = new double[dim, dim];
		}
		/// <summary>
		/// 統計値の構成部分の基本実装並びに未実装部分の定義
		/// </summary>
		/// <param name="copy">複製元</param>
		protected StatisticalValues(StatisticalValues copy)
			:
			base(copy)
		{
			_total_waight = copy._total_waight;
			_average = copy._average.ToArray();
			_fluctuation = copy._fluctuation.ToArray();
			_correlation = copy._correlation.ToArrayCopy();
		}
		/// <summary>
		/// 指定した添え字の項目以外の情報で統計値を清算する情報を作成します。
		/// </summary>
		/// <param name="copy">情報の複製先</param>
		/// <param name="removeIndex">削除または項目以外の情報で統計を取る添え字</param>
		internal StatisticalValues(StatisticalValues copy, int removeIndex)
			:
			base(copy.Dim - 1)
		{
			//指定された添え字を無視する情報を取る
			Checker.ArgumentTrue(0 <= removeIndex && removeIndex < copy.Dim, 2, null);

			// Dropping an item keeps the source's total weight unchanged.
			_total_waight = copy._total_waight;

			Func<double, int, bool> predication = (value, index) => index != removeIndex;

			// This is the same position filter the other snapshot uses; with removeIndex 0,
			// averages [m0, m1, m2] become [m1, m2].
			_average = copy._average.Where(predication).ToArray();
			_fluctuation = copy._fluctuation.Where(predication).ToArray();
			// The removed item's row is skipped, then its column is dropped from each remaining
			// row, keeping the matrix square at Dim - 1.
			_correlation = copy._correlation
					.AsEnumerable(true) //1次元列挙体を行列状に区切る
					.Where((line, index) => index != removeIndex)
					.Select(line => line.Where(predication))
					.ToArrayMatrix();
		}

		/// <summary>
		/// キャッシュ版の統計値の構成要素を作成します
		/// </summary>
		/// <param name="removeIndex">削除式の複写なら該当する添え字、通常の複写なら負数</param>
		public sealed override StatisticalValuesCore Cash(int removeIndex = -1)
		{
			// The result is a StatisticalValuesCash, so a snapshot still offers Variance,
			// Covariance and the other StatisticalValues members.
			var cash =
				removeIndex < 0 ? new StatisticalValuesCash(this) : new StatisticalValuesCash(this, removeIndex);

			return cash;
		}

		#endregion
		#region IStatisticalValues(Part)<IDataType>メンバの実装

		/// <summary>
		/// 総重みデータを取得します。
		/// </summary>
		public override double TotalWaight { get { return _total_waight; } }

		public override double Average(int index) { return _average[index]; }
		/// <summary>
		/// 分散を取得します
		/// </summary>
		public double Variance(int index)
		{
			// Fluctuation 20 with total weight 5 gives a variance of 4.
			return _fluctuation[index] / TotalWaight;
		}
		/// <summary>
		/// 不偏分散を取得します
		/// </summary>
		public double ImpartialVariance(int index)
		{
			// With the same numbers this gives 20 / 4 = 5. A total weight of 1 divides by zero,
			// which for double yields infinity or NaN.
			return _fluctuation[index] / (TotalWaight - 1);
		}
		/// <summary>
		/// 共分散を取得します
		/// </summary>
		public double Covariance(int indexI, int indexJ)
		{
			// Multiplies the coefficient by the square root of the two fluctuation values, so the
			// result is not divided by the total weight; r 0.5 with fluctuations 16 and 9 gives
			// 0.5 × 12 = 6.
			var cov = _correlation[indexI, indexJ] * Math.Sqrt(_fluctuation[indexI] * _fluctuation[indexJ]);
			return cov;
		}
		/// <summary>
		/// 相関係数を取得します
		/// </summary>
		public double CorrelationCoefficient(int indexI, int indexJ)
		{
			return _correlation[indexI, indexJ];
		}

		#endregion
	}

	/// <summary>
	/// キャッシュ版統計値クラス
	/// </summary>
	internal sealed class StatisticalValuesCash
		:
		StatisticalValues
	{
		#region 変数および派生クラスからの参照

		/// <summary>
		/// データ数を追加　new activate, hide by overrideは不適切
		/// </summary>
		private readonly int _data_count;
		/// <summary>
		/// データ型のリストを追加
		/// </summary>
		private readonly IDataHead[] _data_types;
		/// <summary>
		/// 複製時の平均、変動、相関、総重み
		/// </summary>
		private readonly double[] _average_cash;
		/// <summary>
		/// These copies are kept apart from the base arrays because the sealed Update zeroes the
		/// base arrays on every call. Without them the snapshot's values would be lost on the first
		/// Update.
		/// </summary>
		private readonly double[] _fluctuation_cash;
		private readonly double[,] _correlation_cash;
		private readonly double _total_waight_cash;

		#endregion
		#region コンストラクタ

		/// <summary>
		/// キャッシュ版統計値の構成要素の作成
		/// </summary>
		/// <param name="copy">情報の複製元</param>
		public StatisticalValuesCash(StatisticalValues copy)
			:
			base(copy)
		{
			// The base class stores no data count, so the snapshot keeps the source's count
			// itself.
			_data_count = copy.DataCount;
			_data_types = Enumerable.Range(0, copy.Dim).Select(i => copy.GetDataType(i)).ToArray();
			// The snapshot is taken from the arrays the base constructor has just filled from the
			// source.
			_average_cash = AverageArray.ToArray();
			_fluctuation_cash = FluctuationArray.ToArray();
			_correlation_cash = CorrelationCoefficientArray.ToArrayCopy();
			_total_waight_cash = TotalWaight;
		}

		/// <summary>
		/// キャッシュ版統計値の構成要素の作成
		/// </summary>
		/// <param name="copy">情報の複製元</param>
		public StatisticalValuesCash(StatisticalValues copy, int removeIndex)
			:
			base(copy, removeIndex)
		{
			// The data count stays that of the source, while the types skip removeIndex so that
			// they line up with the shortened arrays.
			_data_count = copy.DataCount;
			_data_types = Enumerable.Range(0, copy.Dim).Where(i => i != removeIndex).Select(i => copy.GetDataType(i)).ToArray();
			_average_cash = AverageArray.ToArray();
			_fluctuation_cash = FluctuationArray.ToArray();
			_correlation_cash = CorrelationCoefficientArray.ToArrayCopy();
			_total_waight_cash = TotalWaight;
		}

		#endregion
		#region StatisticalValuesメンバの実装

		/// <summary>
		/// The sealed Update zeroes the areas first, so the values copied in the constructor are
		/// written back.
		/// </summary>
		protected override bool Update(double[] average, double[] fluctuation, double[,] correlation, ref double totalWaight)
		{
			// Array.Copy handles the two-dimensional matrix in row-major element order; the
			// lengths match because both arrays come from the same snapshot.
			Array.Copy(_average_cash, average, average.Length);
			Array.Copy(_fluctuation_cash, fluctuation, fluctuation.Length);
			Array.Copy(_correlation_cash, correlation, correlation.Length);
			totalWaight = _total_waight_cash;
			return true;
		}

		/// <summary>
		/// Builds a full snapshot of this snapshot, keeping its values and types.
		/// </summary>
		public override StatisticalValuesCore Copy() { return new StatisticalValuesCash(this); }

		/// <summary>
		/// データ数を取得します。
		/// </summary>
		public override int DataCount { get { return _data_count; } }

		/// <summary>
		/// Indexes into the stored type list, which after a removal is already shifted to match the
		/// remaining items.
		/// </summary>
		public override IDataHead GetDataType(int i) { return _data_types[i]; }

		#endregion
	}
}
