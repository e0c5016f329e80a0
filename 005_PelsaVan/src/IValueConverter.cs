namespace PelsaVan
{
	/// <summary>
	/// Converts values both ways between T1 and T2.
	/// </summary>
	public interface IValueConverter<T1, T2>
	{
		T2 Convert(T1 value);
		T1 Convert(T2 value);
	}
}
