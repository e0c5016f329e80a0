/*
 * Double specialization that creates the non-generic `VectorArray` type; its `NewVector(int)` does
 * not set the matrix `StandardDimension` that the generic base sets.
 */
namespace PelsaVan.ComponentModel
{
    using PelsaVan.Numerics;

    public class OperationInfoVector : OperationInfoVector<double>
    {
        protected internal override VectorAssignable<double> NewVector(double[] array)
        {
            return new VectorArray(array);
        }
        protected internal override VectorAssignable<double> NewVector(int dim)
        {
            return new VectorArray(dim);
        }
    }
}
