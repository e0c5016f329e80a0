using PelsaVan.ComponentModel;

namespace PelsaVan
{
	public interface IVector<out T> : IKeyValueCollection<int, T>
	{
	}
}
