using PelsaVan.ComponentModel;

namespace PelsaVan
{
	public interface IVectorSetter<in T> : IKeyValueSetter<int, T>
	{
	}
}
