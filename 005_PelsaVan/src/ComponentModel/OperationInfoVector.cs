/*
 * Builds and registers the operation info for `Vector<T>`, using the same registration check as
 * the matrix info. `NewVector` creates array-backed vectors, or views of one row or column of a
 * matrix that read and write through to it. The class shares `StandardDimension` with
 * `OperationInfoMatrix<T>`. Creating a vector longer than 1 sets that value, and `Const` reads it,
 * so vector constants take the size last recorded there.
 */
namespace PelsaVan.ComponentModel
{
    using PelsaVan.Numerics;
    using PelsaVan.Numerics.TensorModel;

    public class OperationInfoVector<T> : OperationInfoItems<Vector<T>, T>
    {
        public static OperationInfoVector<T> Info
        {
            get
            {
                InformationItemSet();

                return OperationInfo<Vector<T>>.Info as OperationInfoVector<T>;
            }
        }

        public static void InformationItemSet()
        {
            if (StaticInstance<OperationInfo<Vector<T>>>.TryMakeNewInstance && !(OperationInfo<Vector<T>>.Info is OperationInfoVector<T>))
                OperationInfo<Vector<T>>.InformationItemSet<OperationInfoVector<T>>();
        }

        protected internal virtual VectorAssignable<T> NewVector(int dim)
        {
            // For example, `NewVector(5)` makes later vector constants length 5 and matrix
            // constants 5×5; lengths 0 and 1 leave the value unchanged.
            if (dim > 1)
                OperationInfoMatrix<T>.Info.StandardDimension = dim;

            return new VectorArray<T>(dim);
        }
        protected internal virtual VectorAssignable<T> NewVector(T[] array)
        {
            return new VectorArray<T>(array);
        }
        protected internal VectorAssignable<T> NewVector(MatrixAssignable<T> matrix, int index, bool isVactorI)
        {
            // Only index 0 can reuse storage, because a `MatrixArrayVector` has a single row or
            // column. A row vector (transpose true) read by row (isVactorI true) returns its
            // backing array, as does a column read by column.
            if (index == 0)
            {
                var mv = matrix as MatrixArrayVector<T>;
                if (mv != null && mv._transpose == isVactorI)
                    return NewVector(mv.Base);
            }

            // isVactorI fixes the row: the length is DimJ and element i is `matrix[index, i]`.
            // Otherwise the column is fixed: the length is DimI and element i is `matrix[i,
            // index]`.
            if (isVactorI)
            {
                return Matrixs.Function
                    (
                        () => matrix.DimJ,
                        i => matrix[index, i],
                        (i, value) => matrix[index, i] = value
                    );
            }
            else
            {
                return Matrixs.Function
                    (
                        () => matrix.DimI,
                        i => matrix[i, index],
                        (i, value) => matrix[i, index] = value
                    );
            }
        }
        protected internal Vector<T> NewVector(Matrix<T> matrix, int index, bool isVactorI)
        {
            // Writable matrices get the writable view; any other matrix gets a view with no
            // setter.
            var ma = matrix as MatrixAssignable<T>;
            if (ma != null)
                return NewVector(ma, index, isVactorI);

            if (isVactorI)
            {
                return Matrixs.Function
                    (
                        () => matrix.DimJ,
                        i => matrix[index, i]
                    );
            }
            else
            {
                return Matrixs.Function
                    (
                        () => matrix.DimI,
                        i => matrix[i, index]
                    );
            }
        }

        public override Vector<T> Const(T value)
        {
            // The length is captured now, so the constant keeps it even if `StandardDimension`
            // later changes.
            var dim = OperationInfoMatrix<T>.Info.StandardDimension;
            return Matrixs.Function
                (
                    () => dim,
                    i => value
                );
        }
    }
}
