using System;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// クラスまたはプロパティに対して、行うべき措置を定義します。
	/// </summary>
	/// <remarks>
	/// このオブジェクトに対して定義出来る操作は以下のとおりです。
	/// 1. 順番に偏差値変換を算出して、結果を指定したインデックスに配置する。
	/// 2. 指数(exp)による出力を行う。
	/// </remarks>
	[global::System.AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
	[Serializable]
	public sealed class EstimationResultAttribute
		:
		Attribute
	{
		/// <summary>
		/// This is the position at which the standardized result is placed.
		/// </summary>
		private int _index;
		/// <summary>
		/// 偏差値変換後の配置を表現する添え字を取得または設定します。
		/// </summary>
		public int Index { get { return _index; } set { _index = value; } }

		/// <summary>
		/// When true, the result is shown as exp of the value.
		/// </summary>
		private bool _exp;
		/// <summary>
		/// 指数(exp)による出力を行うオブジェクトであることを指し示します。
		/// </summary>
		public bool ExpOutput { get { return _exp; } set { _exp = value; } }
		/// <summary>
		/// 行うべき措置を定義する属性を構成します。
		/// </summary>
		public EstimationResultAttribute() { }
	}
}
