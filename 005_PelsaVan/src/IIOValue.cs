/*
 * Declares a value that can both be read and written through one property.
 */
namespace PelsaVan
{
	public interface IIOValue<T>
	{
		T Value { get; set; }
	}
}
