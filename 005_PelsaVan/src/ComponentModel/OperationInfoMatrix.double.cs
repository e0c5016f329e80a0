/*
 * Double specialization that builds the non-generic `MatrixArray` and `MatrixArrayVector` types.
 * It keeps the same shape rules and `StandardDimension` update as the generic base. Because the
 * base vector-conversion overloads call these virtual methods, converted vectors also come out as
 * the double types.
 */
namespace PelsaVan.ComponentModel
{
    using PelsaVan.Numerics;

    public class OperationInfoMatrix : OperationInfoMatrix<double>
    {
        protected internal override PelsaVan.Numerics.MatrixAssignable<double> NewMatrix(double[,] array)
        {
            return new MatrixArray(array);
        }
        protected internal override PelsaVan.Numerics.MatrixAssignable<double> NewMatrix(double[] array, bool dimToDimI)
        {
            return new MatrixArrayVector(array, !dimToDimI);
        }
        protected internal override PelsaVan.Numerics.MatrixAssignable<double> NewMatrix(int dimI, int dimJ)
        {
            if (dimJ == 1)
                return new MatrixArrayVector(dimI, false);
            else if (dimI == 1)
                return new MatrixArrayVector(dimJ, true);

            // Kept from the base rule: without this assignment, double matrices would no longer
            // set the size used by `Const`.
            StandardDimension = System.Math.Min(dimI, dimJ);

            return new MatrixArray(dimI, dimJ);
        }
    }
}
