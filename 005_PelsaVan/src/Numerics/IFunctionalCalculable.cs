namespace PelsaVan.Numerics
{
	/// <summary>
	/// 初等関数の計算が行える数値を示します。
	/// </summary>
	/// <typeparam name="T">自身の型。</typeparam>
	public interface IFunctionalCalculable<T> : INumeric<T>
	{
		T Ln();
		T Exp();
		T Sin();
		T Acos();
	}
}
