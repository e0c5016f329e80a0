/*
 * Declares an integer Dim and a TensorTypes kind for implementers to report.
 */
namespace PelsaVan.Numerics
{
	public interface IDimension
	{
		int Dim { get; }
		TensorTypes Type { get; }
	}
}
