/*
 * Abstract self-typed base that adds natural log, exponential, sine and arc cosine to the
 * NumericOperator arithmetic. ToString formats the value itself, through Cast, with the
 * OperationInfo registered for TNumeric, then wraps the text in prefix and suffix.
 */
using System;
using PelsaVan.Text;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 初等関数の計算が行える数値の基本クラスです。
	/// </summary>
	/// <typeparam name="TNumeric">自身の型。</typeparam>
	[Serializable]
	public abstract class FunctionalCalculableOperator<TNumeric> : NumericOperator<TNumeric>, IFunctionalCalculable<TNumeric>
		where TNumeric : FunctionalCalculableOperator<TNumeric>
	{
		public abstract TNumeric Ln();
		public abstract TNumeric Exp();
		public abstract TNumeric Sin();
		public abstract TNumeric Acos();

		/// <summary>
		/// 登録された演算情報の書式で文字列にし、前後に指定の文字列を付けます。
		/// </summary>
		public string ToString(NumberFormat format, string prefix, string suffix)
		{
			return prefix + OperationInfo<TNumeric>.Info.ToString(Cast, format) + suffix;
		}
	}
}
