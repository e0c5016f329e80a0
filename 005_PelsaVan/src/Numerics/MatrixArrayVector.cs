/*
 * Implements a double matrix backed by a flat array that acts as a single column or, when
 * _transpose is set, as a single row. Like MatrixArray, it sends array-backed operands and results
 * to ArrayCalculator kernels and gives everything else to MatrixArrayVector<double>. The kernel
 * for a multiplication depends on this vector's orientation and on whether the operand is flat or
 * two-dimensional. The multiply and transpose members return deferred delegates, while Assign and
 * AssignValues act immediately.
 */
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    [Serializable]
    internal sealed class MatrixArrayVector : MatrixArrayVector<double>
    {
        internal MatrixArrayVector(double[] array, bool transpose) : base(array, transpose) { }
        internal MatrixArrayVector(int dim, bool transpose) : base(dim, transpose) { }

        public sealed override void Assign(IMatrix<double> value)
        {
            IComposite<double[]> composite = value as IComposite<double[]>;
            if (composite != null) { ArrayCalculator.SetterValuesDifferentV(Base, composite.Base)(); return; }
            base.Assign(value);
        }

        public sealed override void AssignValues(Func<int, int, double> values)
        {
            Func<int, double> getter;
            // A row varies only the column index, so the row index is held at 0, and a column does
            // the reverse. For example, in a row of length 3, getter(2) reads values(0, 2).
            if (_transpose) getter = j => values(0, j);
            else getter = i => values(i, 0);
            ArrayCalculator.SetterValueVector(Base, getter)();
        }

        protected sealed override Func<int> AssignerMultiplyMatrixCore(MatrixAssignable<double> result, Matrix<double> value)
        {
            {
                // A row times a column gives their dot product as a 1x1 result, so the lengths
                // must agree and only result[0, 0] is written. A column times a row is the outer
                // product.
                IComposite<double[]> cast_value = value as IComposite<double[]>;
                // _transpose being false means this vector is a column.
                if (cast_value != null && !_transpose)
                {
                    IComposite<double[,]> cast_result = result as IComposite<double[,]>;
                    if (cast_result != null)
                        return ArrayCalculator.SetterMultiplyMatrixV(cast_result.Base, Base, cast_value.Base);
                }
                else if (cast_value != null)
                {
                    // The length check runs when the delegate is built, so a length mismatch fails
                    // at once rather than when the caller runs the delegate.
                    Checker.ArgumentTrue(Base.Length == cast_value.Base.Length, 1);
                    Func<int> assigner = null;
                    if (assigner == null) assigner = () =>
                    {
                        result[0, 0] = ArrayCalculator.Multiply(Base, cast_value.Base);
                        // The returned 1 matches the single cell written, just as the transpose
                        // assigner returns the number of elements it handled.
                        return 1;
                    };
                    return assigner;
                }
            }
            IComposite<double[,]> composite = value as IComposite<double[,]>;
            // Only a row vector can take a two-dimensional operand here. A column times a
            // two-dimensional matrix goes to the base.
            if (composite != null && _transpose)
            {
                IComposite<double[]> composite2 = result as IComposite<double[]>;
                if (composite2 != null)
                {
                    Func<int> func = ArrayCalculator.SetterMultiplyVectorI(composite2.Base, Base, composite.Base);
                    return func;
                }
                IComposite<double[,]> composite3 = result as IComposite<double[,]>;
                if (composite3 != null)
                {
                    Func<int> func = ArrayCalculator.SetterMultiplyMatrixI(composite3.Base, Base, composite.Base);
                    return func;
                }
            }
            Func<int> func2 = base.AssignerMultiplyMatrixCore(result, value);
            return func2;
        }

        protected sealed override Func<int> AssignerTransposeCore(MatrixAssignable<double> result)
        {
            {
                // Both row and column orientations keep their data in the same flat layout, so
                // transposing into another flat-array result is a plain element copy.
                IComposite<double[]> cast_result = result as IComposite<double[]>;
                if (cast_result != null)
                {
                    Func<int> assigner = null;
                    if (assigner == null) assigner = () =>
                    {
                        ArrayCalculator.SetterValuesDifferentV(cast_result.Base, Base)();
                        // The count is the shorter of the two lengths; arrays of length 4 and 3
                        // give 3.
                        int count = Math.Min(cast_result.Base.Length, Base.Length);
                        return count;
                    };
                    return assigner;
                }
            }
            Func<int> func2 = base.AssignerTransposeCore(result);
            return func2;
        }
    }
}
