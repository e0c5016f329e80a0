/*
 * Builds and registers the operation info for `Matrix<T>`. `Info` makes sure an
 * `OperationInfoMatrix<T>` is the registered instance before returning it. The `NewMatrix`
 * overloads pick vector-backed storage when one dimension is 1 and 2-D array storage otherwise.
 * Vectors that are not array-backed are wrapped in function-backed views that read, and where
 * possible write, through to the vector. `StandardDimension` is shared state: `NewMatrix` and
 * `OperationInfoVector<T>.NewVector` set it, and `Const` reads it to size constant square
 * matrices.
 */
namespace PelsaVan.ComponentModel
{
    using System;
    using System.Linq;
    using PelsaVan.Numerics;
    using PelsaVan.Numerics.TensorModel;

    public class OperationInfoMatrix<T> : OperationInfoItems<Matrix<T>, T>
    {
        public static OperationInfoMatrix<T> Info
        {
            get
            {
                // Registration runs first so that the `as` cast below finds this type; if a
                // different type stayed registered, the cast would yield null.
                InformationItemSet();

                return OperationInfo<Matrix<T>>.Info as OperationInfoMatrix<T>;
            }
        }
        
        private int _standard_dim = 3;

        public static void InformationItemSet()
        {
            // The `is` test also accepts derived types, so an already registered subclass such as
            // the double `OperationInfoMatrix` is kept rather than replaced.
            if (StaticInstance<OperationInfo<Matrix<T>>>.TryMakeNewInstance && !(OperationInfo<Matrix<T>>.Info is OperationInfoMatrix<T>))
                OperationInfo<Matrix<T>>.InformationItemSet<OperationInfoMatrix<T>>();
        }

        protected internal virtual MatrixAssignable<T> NewMatrix(int dimI, int dimJ)
        {
            // A column (dimJ == 1) is stored with transpose false and a row with transpose true; a
            // 1×1 request takes the column branch. Neither vector shape changes
            // `StandardDimension`.
            if (dimJ == 1)
                return new MatrixArrayVector<T>(dimI, false);
            else if (dimI == 1)
                return new MatrixArrayVector<T>(dimJ, true);

            // For example, `NewMatrix(4, 6)` sets the standard dimension to 4, so a later `Const`
            // yields 4×4 matrices.
            StandardDimension = Math.Min(dimI, dimJ);

            return new MatrixArray<T>(dimI, dimJ);
        }
        protected internal virtual MatrixAssignable<T> NewMatrix(T[,] array)
        {
            return new MatrixArray<T>(array);
        }
        protected internal virtual MatrixAssignable<T> NewMatrix(T[] array, bool dimToDimI)
        {
            // The flag is inverted so that dimToDimI true gives transpose false, a column of
            // length `array.Length`, matching the dimJ == 1 case above.
            return new MatrixArrayVector<T>(array, !dimToDimI);
        }
        protected internal MatrixAssignable<T> NewMatrix(VectorAssignable<T> vector, bool dimToDimI)
        {
            // Array-backed vectors hand their `Base` array to the virtual overload, so the double
            // subclass builds its own matrix type.
            var vv = vector as VectorArray<T>;
            if (vv != null)
                return NewMatrix(vv.Base, dimToDimI);

            if (dimToDimI)
            {
                // `Dim` is read through a delegate, so the view follows the vector's current
                // length; j is always 0 here and is ignored, and writes go straight into the
                // vector.
                return Matrixs.Function
                    (
                        () => vector.Dim,
                        () => 1,
                        (i, j) => vector[i],
                        (i, j, value) => vector[i] = value,
                        ValuesAssignType.Pipe
                    );
            }
            else
            {
                // Row view: i is always 0 and ignored, and column j maps to `vector[j]`.
                return Matrixs.Function
                    (
                        () => 1,
                        () => vector.Dim,
                        (i, j) => vector[j],
                        (i, j, value) => vector[j] = value,
                        ValuesAssignType.Pipe
                    );
            }
        }
        protected internal Matrix<T> NewMatrix(Vector<T> vector, bool dimToDimI)
        {
            // Writable vectors get the writable view; any other vector gets a view with no setter
            // delegate.
            var va = vector as VectorAssignable<T>;
            if (va != null)
                return NewMatrix(va, dimToDimI);

            if (dimToDimI)
            {
                return Matrixs.Function
                    (
                        () => vector.Dim,
                        () => 1,
                        (i, j) => vector[i],
                        ValuesAssignType.Pipe
                    );
            }
            else
            {
                return Matrixs.Function
                    (
                        () => 1,
                        () => vector.Dim,
                        (i, j) => vector[j],
                        ValuesAssignType.Pipe
                    );
            }
        }

        public override Matrix<T> Const(T value)
        {
            // The dimension is copied once, so later changes to `StandardDimension` do not resize
            // a constant already returned.
            var dim = StandardDimension;
            var matrix = Matrixs.Function
                        (
                            () => dim,
                            () => dim,
                            (i, j) => value,
                            ValuesAssignType.Constant
                        );
            return matrix;
        }

        public int StandardDimension
        {
            get { return _standard_dim; }
            protected internal set { _standard_dim = TypeInference.LimitMin(value, 1); }
        }
        /// <summary>
        /// Virtual so that a subclass can choose a different inversion method.
        /// </summary>
        public virtual MatrixInverseMethod DefaultInverseMethod
        {
            get { return MatrixInverseMethod.GaussJordan; }
        }
    }
}
