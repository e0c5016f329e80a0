/*
 * A single Update call that takes a deep flag and returns an int.
 */
namespace PelsaVan.ComponentModel
{
	public interface IUpdatable
	{
		int Update(bool deep);
	}
}
