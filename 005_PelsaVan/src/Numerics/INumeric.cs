namespace PelsaVan.Numerics
{
	/// <summary>
	/// 四則演算が行える数値を示します。
	/// </summary>
	/// <typeparam name="T">自身の型。</typeparam>
	public interface INumeric<T>
	{
		/// <summary>
		/// 自身を<typeparamref name="T"/>として取得します。
		/// </summary>
		T Cast { get; }
		/// <summary>
		/// 加算します。
		/// </summary>
		T Add(T value);
		/// <summary>
		/// 乗算します。
		/// </summary>
		T Multiply(T value);
		/// <summary>
		/// 符号を反転した値を返します。
		/// </summary>
		T ToMinus();
		/// <summary>
		/// 逆数を返します。
		/// </summary>
		T ToInverse();
	}
}
