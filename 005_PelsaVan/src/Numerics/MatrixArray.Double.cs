/*
 * Implements a double matrix stored in a two-dimensional array. When an operand or result also
 * exposes its raw array through IComposite, the work goes to ArrayCalculator routines that act on
 * those arrays directly; any other operand or result falls back to the generic MatrixArray<double>
 * base. Assign and AssignValues run the setter delegate they obtain straight away. The inverse,
 * determinant, multiply and transpose members return their delegate without running it, so the
 * caller chooses when the computation happens. Multiplication looks at the shapes of both the
 * operand and the result to choose among three array kernels.
 */
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    [Serializable]
    internal sealed class MatrixArray : MatrixArray<double>
    {
        internal MatrixArray(double[,] array) : base(array) { }
        internal MatrixArray(int dimI, int dimJ) : base(dimI, dimJ) { }

        public sealed override void Assign(IMatrix<double> value)
        {
            IComposite<double[,]> composite = value as IComposite<double[,]>;
            // The trailing call runs the setter at once, and the early return skips the
            // element-by-element copy in the base.
            if (composite != null) { ArrayCalculator.SetterValuesDifferentM(Base, composite.Base)(); return; }
            base.Assign(value);
        }

        public sealed override void AssignValues(Func<int, int, double> values)
        {
            ArrayCalculator.SetterValueMatrix(Base, values)();
        }

        public sealed override Func<int> InverseSetter(Matrix<double> value, out IIOVector<int> pivotx, out IIOVector<int> pivoty, MatrixInverseMethod method, double epsilon = double.NaN)
        {
            Checker.ArgumentNotNull(value, 1);
            IComposite<double[,]> composite = value as IComposite<double[,]>;
            // The null check above has already rejected null, so this fallback is reached only
            // when value has no two-dimensional array behind it.
            if (composite == null) return base.InverseSetter(value, out pivotx, out pivoty, method, epsilon);
            // By C# out rules, pivotx and pivoty are already assigned when this call returns, even
            // though the returned delegate has not yet run.
            Func<int> func = ArrayCalculator.UnsafeInverseSetter(Base, composite.Base, out pivotx, out pivoty, method, epsilon);
            return func;
        }

        public sealed override Func<double> DeterminantDelegate()
        {
            Func<double> func = ArrayCalculator.UnsafeDeterminantDelegate(Base);
            return func;
        }

        protected sealed override Func<int> AssignerMultiplyMatrixCore(MatrixAssignable<double> result, Matrix<double> value)
        {
            IComposite<double[]> composite = value as IComposite<double[]>;
            // A one-column operand backed by a flat array is treated as a column vector. The
            // result may be flat or two-dimensional, and each has its own kernel.
            if (composite != null && value.DimJ == 1)
            {
                IComposite<double[]> composite2 = result as IComposite<double[]>;
                if (composite2 != null)
                {
                    Func<int> func = ArrayCalculator.SetterMultiplyVectorJ(composite2.Base, Base, composite.Base);
                    return func;
                }
                IComposite<double[,]> composite3 = result as IComposite<double[,]>;
                if (composite3 != null)
                {
                    Func<int> func = ArrayCalculator.SetterMultiplyMatrixJ(composite3.Base, Base, composite.Base);
                    return func;
                }
            }
            // Reached when value is not a flat one-column operand, or when the result matched
            // neither shape. Here a two-dimensional operand pairs only with a two-dimensional
            // result.
            IComposite<double[,]> composite4 = value as IComposite<double[,]>;
            if (composite4 != null)
            {
                IComposite<double[,]> composite5 = result as IComposite<double[,]>;
                if (composite5 != null)
                {
                    Func<int> func = ArrayCalculator.SetterMultiplyMatrix(composite5.Base, Base, composite4.Base);
                    return func;
                }
            }
            // Every other pairing, for example a two-dimensional operand with a flat result, uses
            // the generic base implementation.
            Func<int> func2 = base.AssignerMultiplyMatrixCore(result, value);
            return func2;
        }

        protected sealed override Func<int> AssignerTransposeCore(MatrixAssignable<double> result)
        {
            // The array transpose is used only when the result is backed by a two-dimensional
            // array.
            IComposite<double[,]> composite = result as IComposite<double[,]>;
            if (composite != null)
            {
                Func<int> func = ArrayCalculator.SetterTranspose(composite.Base, Base);
                return func;
            }
            Func<int> func2 = base.AssignerTransposeCore(result);
            return func2;
        }
    }
}
