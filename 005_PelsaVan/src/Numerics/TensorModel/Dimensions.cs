/*
 * Marker types fix matrix dimensions at the type level. Each closed Dimension<T> computes its size
 * once, in its static constructor. The size comes from the first run of digits in the type's name.
 * When the name has no digits, the size comes from an instance's DimCore override. Matrices read
 * Dimension<TI>.Dim and Dimension<TJ>.Dim to size their arrays.
 */
using System;
using System.Linq;

using PelsaVan;
using PelsaVan.Text;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Reflection;

namespace PelsaVan.Numerics.TensorModel
{
	public abstract class Dimension<T>
		: NonElement
		, IDimension
		where T : Dimension<T>
	{
		#region static
		/// <summary>
		/// Each closed generic type (Dimension&lt;_1&gt;, Dimension&lt;_2&gt;, …) has its own copy,
		/// so every marker type carries its own size.
		/// </summary>
		private static readonly int __dim;

		public static int Dim
		{
			get { return __dim; }
		}

		static Dimension()
		{
			// 文字列Dimnsion<Int>内に1つでも数値が存在したら Dim=<Int>となる
			__dim = typeof(T).Name.AllMatchOf(@"[0-9]+")
				.Select(m => OperationInfoConverter.To<int>(m.Value))
				.FirstOrDefault(-1);
			
			// インスタンス化可能かつDim=-1ならDimCoreを呼ぶ
			if(__dim < 0)
			{
				// Runs only when the name holds no digits, such as DimensionFree. If the type
				// cannot be created, or DimCore is not overridden, the size stays -1.
				var inst = typeof(T).CreateInstance() as T;
				if (inst != null)
					__dim = inst.DimCore();
			}
		}
		#endregion

		TensorTypes IDimension.Type => TensorTypes.NonElement;

		int IDimension.Dim
		{
			get { return __dim; }
		}
		protected virtual int DimCore()
		{
			return -1;
		}

		/// <summary>
		/// 「Dim<>」タイ形式でない場合は、-1
		/// -1の場合は、DimCoreメソッドへの切り替えも試す
		/// </summary>
		protected Dimension(){}
		public sealed override string ToString()
		{
			return __dim.ToString();
		}
	}
	/// <summary>
	/// The digits in the name give the size: "_3" parses to 3.
	/// </summary>
	public class _1 : Dimension<_1>{}
	public class _2 : Dimension<_2>{}
	public class _3 : Dimension<_3>{}
	public class _4 : Dimension<_4>{}
	public class DimensionFree : Dimension<DimensionFree>{}
}
