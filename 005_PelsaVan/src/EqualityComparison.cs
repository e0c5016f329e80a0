/*
 * Declares a delegate that decides whether two values of one type are equal.
 */
namespace PelsaVan
{
	public delegate bool EqualityComparison<in T>(T x, T y);
}
