namespace PelsaVan.Numerics
{
	/// <summary>
	/// 式を等価な形へ整理するときの方式を示します。
	/// </summary>
	public enum EquateOptions
	{
		/// 最高次の係数を1にそろえます。
		EquatedMonic,
	}
}
