namespace PelsaVan.Numerics
{
	/// <summary>
	/// ビット演算が行える値を示します。
	/// </summary>
	/// <typeparam name="T">自身の型。</typeparam>
	public interface IBitValue<T>
	{
		T Not();
		T OnesComplement();
		T And(T value);
		T Or(T value);
	}
}
