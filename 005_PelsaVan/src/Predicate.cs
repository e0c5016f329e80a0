/*
 * Declares a parameterless delegate that returns a bool.
 */
namespace PelsaVan
{
	public delegate bool Predicate();
}
