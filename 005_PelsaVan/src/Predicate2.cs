/*
 * Declares a bool-returning delegate over two contravariant arguments.
 */
namespace PelsaVan
{
	public delegate bool Predicate<in T1, in T2>(T1 arg1, T2 arg2);
}
