namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// An object built over another one, which it exposes as Base.
	/// </summary>
	public interface IComposite<out T>
	{
		T Base { get; }
	}
}
