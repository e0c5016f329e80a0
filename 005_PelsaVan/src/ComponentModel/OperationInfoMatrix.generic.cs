/*
 * Provides statically typed matrix info in which the row and column counts are carried by the
 * dimension types TI and TJ. The abstract base links a matrix type to its transpose and its two
 * square types through generic constraints. Derived classes only supply `NewMatrix`. `Const` takes
 * its size from whatever `NewMatrix()` creates with no array, not from `StandardDimension`. The
 * double classes at the end return the non-generic matrix types for the same dimensions.
 */
namespace PelsaVan.ComponentModel
{
    using PelsaVan.Numerics;
    using PelsaVan.Numerics.TensorModel;

    /// <summary>
    /// The constraints require the transpose of TTranspose to be TMatrix again, with TI and TJ
    /// swapped, and each square type to have equal row and column dimension types.
    /// </summary>
    public abstract class OperationInfoMatrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> : OperationInfoItems<TMatrix, T>
        where TMatrix : Matrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>
        where TTranspose : Matrix<TTranspose, TMatrix, TJSquare, TISquare, T, TJ, TI>
        where TISquare : Matrix<TISquare, TISquare, TISquare, TISquare, T, TI, TI>, IMatrixSquare<TISquare, T, TI>
        where TJSquare : Matrix<TJSquare, TJSquare, TJSquare, TJSquare, T, TJ, TJ>, IMatrixSquare<TJSquare, T, TJ>
        where TI : Dimension<TI>
        where TJ : Dimension<TJ>
    {
        public abstract TMatrix NewMatrix(T[,] array = null);

        public static OperationInfoMatrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> Info
        {
            // Unlike the `Matrix<T>` info, no registration happens here; the result is null unless
            // an instance of this exact generic form is registered.
            get { return OperationInfo<TMatrix>.Info as OperationInfoMatrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>; }
        }

        /// <summary>
        /// Sealed, so derived classes change constants only through `NewMatrix`.
        /// </summary>
        public sealed override TMatrix Const(T value)
        {
            var matrix = NewMatrix();
            // The fill function ignores both indices, so every element becomes `value`.
            matrix.AssignValues((i, j) => value);
            return matrix;
        }

        protected OperationInfoMatrix()
        {
        }
    }
    public class OperationInfoMatrix<T, TI, TJ> : OperationInfoMatrix<Matrix<T, TI, TJ>, Matrix<T, TJ, TI>, MatrixSquare<T, TI>, MatrixSquare<T, TJ>, T, TI, TJ>
        where TI : PelsaVan.Numerics.TensorModel.Dimension<TI>
        where TJ : PelsaVan.Numerics.TensorModel.Dimension<TJ>
    {
        public override Matrix<T, TI, TJ> NewMatrix(T[,] array = null) { return new Matrix<T, TI, TJ>(array); }
    }
    public class OperationInfoMatrixSquare<T, TI> : OperationInfoMatrix<MatrixSquare<T, TI>, MatrixSquare<T, TI>, MatrixSquare<T, TI>, MatrixSquare<T, TI>, T, TI, TI>
        where TI : PelsaVan.Numerics.TensorModel.Dimension<TI>
    {
        public override MatrixSquare<T, TI> NewMatrix(T[,] array = null) { return new MatrixSquare<T, TI>(array); }
    }
    /// <summary>
    /// The return value `new Matrix&lt;TI, TJ&gt;` must convert to `Matrix&lt;double, TI, TJ&gt;`
    /// to match the inherited signature.
    /// </summary>
    public class OperationInfoMatrix<TI, TJ> : OperationInfoMatrix<double, TI, TJ>
        where TI : PelsaVan.Numerics.TensorModel.Dimension<TI>
        where TJ : PelsaVan.Numerics.TensorModel.Dimension<TJ>
    {
        public override Matrix<double, TI, TJ> NewMatrix(double[,] array = null) { return new Matrix<TI, TJ>(array); }
    }
    public class OperationInfoMatrixSquare<TI> : OperationInfoMatrixSquare<double, TI>
        where TI : PelsaVan.Numerics.TensorModel.Dimension<TI>
    {
        public override MatrixSquare<double, TI> NewMatrix(double[,] array = null) { return new MatrixSquare<TI>(array); }
    }
}
