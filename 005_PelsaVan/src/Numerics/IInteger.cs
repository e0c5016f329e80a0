namespace PelsaVan.Numerics
{
	/// <summary>
	/// 整数の演算が行える数値を示します。
	/// </summary>
	/// <typeparam name="T">自身の型。</typeparam>
	public interface IInteger<T>
	{
		T Increment();
		T Decrement();
		/// <summary>
		/// 左へのビットシフト、負の値は右へのシフトです。
		/// </summary>
		T Shift(int shift);
		T Mod(T value);
	}
}
