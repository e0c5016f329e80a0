/*
 * Lets an object take a value of type T through one Assign call.
 */
namespace PelsaVan.ComponentModel
{
	public interface IAssignable<in T>
	{
		void Assign(T value);
	}
}
