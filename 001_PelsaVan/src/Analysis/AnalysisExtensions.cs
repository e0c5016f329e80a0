using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// 解析で使用する列挙と配列の補助メソッドを提供します。
	/// </summary>
	public static class AnalysisExtensions
	{
		/// <summary>
		/// 要素の分散（偏差の二乗の平均）を返します。
		/// </summary>
		public static T Variance<T>(this IEnumerable<T> items)
		{
			var info = OperationInfo<T>.Info;
			var array = items.ToArray();
			var count = info.ConstInt(array.Length);
			var average = info.Divide(Enumerable2.Sum(array), count);
			var squares = array.Select(item => info.Subtract(item, average)).Select(diff => info.Multiply(diff, diff));
			return info.Divide(Enumerable2.Sum(squares), count);
		}

		/// <summary>
		/// 配列を比較子の順に並べ替えて、同じ配列を返します。
		/// </summary>
		public static T[] Sort<T>(this T[] array, IComparer<T> comparer)
		{
			Array.Sort(array, comparer);
			return array;
		}

		/// <summary>
		/// 二次元配列の複製を返します。
		/// </summary>
		public static T[,] ToArrayCopy<T>(this T[,] array)
		{
			return (T[,])array.Clone();
		}

		/// <summary>
		/// 二次元配列を行ごと（<paramref name="byRows"/> が false なら列ごと）の列挙に区切ります。
		/// </summary>
		public static IEnumerable<IEnumerable<T>> AsEnumerable<T>(this T[,] array, bool byRows)
		{
			var outer = array.GetLength(byRows ? 0 : 1);
			var inner = array.GetLength(byRows ? 1 : 0);
			return Enumerable.Range(0, outer).Select(i => Enumerable.Range(0, inner).Select(j => byRows ? array[i, j] : array[j, i]));
		}

		/// <summary>
		/// 正方行列の全ての要素が有効な値で、対称性が許容誤差の範囲にあるかを返します。正方行列でない場合は null を返します。
		/// </summary>
		public static bool? IsNumerical<T>(this T[,] matrix, T epsilon)
		{
			var info = OperationInfo<T>.Info;
			var dim = matrix.GetLength(0);
			if (dim == 0 || dim != matrix.GetLength(1)) return null;

			for (int i = 0; i < dim; i++)
				for (int j = 0; j < dim; j++)
				{
					if (!info.IsValid(matrix[i, j])) return false;
					var diff = info.Subtract(matrix[i, j], matrix[j, i]);
					var scale = info.Add(Abs(matrix[i, j]), Abs(matrix[j, i]));
					if (info.Compare(Abs(diff), info.Multiply(epsilon, scale)) > 0) return false;
				}
			return true;
		}

		/// <summary>
		/// 次数 <paramref name="minOrder"/> 以上の首座小行列式のうち最小の値を返します。1 を指定すると、正定値なら正の値です。
		/// </summary>
		public static T GetDeterminantValue<T>(this T[,] matrix, int minOrder)
		{
			var info = OperationInfo<T>.Info;
			var dim = matrix.GetLength(0);
			var result = info.ConstInvalid();
			for (int order = Math.Max(minOrder, 1); order <= dim; order++)
			{
				var det = Determinant(matrix, order);
				if (order == Math.Max(minOrder, 1) || info.Compare(det, result) < 0) result = det;
			}
			return result;
		}

		/// <summary>
		/// 値が許容誤差より大きいかを返します。
		/// </summary>
		public static bool IsPositive<T>(this T value, T epsilon)
		{
			return OperationInfo<T>.Info.Compare(value, epsilon) > 0;
		}

		private static T Abs<T>(T value)
		{
			var info = OperationInfo<T>.Info;
			return info.Compare(value, info.ConstInt(0)) < 0 ? info.Negate(value) : value;
		}

		/// <summary>
		/// 左上の order 次の小行列の行列式を、部分ピボット選択付きの消去法で求めます。
		/// </summary>
		private static T Determinant<T>(T[,] matrix, int order)
		{
			var info = OperationInfo<T>.Info;
			var a = new T[order, order];
			for (int i = 0; i < order; i++)
				for (int j = 0; j < order; j++)
					a[i, j] = matrix[i, j];

			var det = info.ConstInt(1);
			for (int k = 0; k < order; k++)
			{
				int pivot = k;
				for (int i = k + 1; i < order; i++)
					if (info.Compare(Abs(a[i, k]), Abs(a[pivot, k])) > 0) pivot = i;
				if (info.IsSameValue(a[pivot, k], 0)) return info.ConstInt(0);
				if (pivot != k)
				{
					for (int j = 0; j < order; j++) TypeInference.Swap(ref a[k, j], ref a[pivot, j]);
					det = info.Negate(det);
				}
				det = info.Multiply(det, a[k, k]);
				for (int i = k + 1; i < order; i++)
				{
					var factor = info.Divide(a[i, k], a[k, k]);
					for (int j = k; j < order; j++)
						a[i, j] = info.Subtract(a[i, j], info.Multiply(factor, a[k, j]));
				}
			}
			return det;
		}
	}
}
