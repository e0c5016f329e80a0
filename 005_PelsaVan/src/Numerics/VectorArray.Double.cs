/*
 * Implements a double vector over a flat array. Assign and AssignValues use array setters at once
 * when an array is available. FuncMultiplyDeterminal returns a delayed dot product when the other
 * vector is also array-backed, and otherwise defers to VectorArray<double>.
 */
using System;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    [Serializable]
    internal sealed class VectorArray : VectorArray<double>
    {
        internal VectorArray(double[] array) : base(array) { }
        internal VectorArray(int dim) : base(dim) { }

        public sealed override void Assign(IVector<double> value)
        {
            IComposite<double[]> composite = value as IComposite<double[]>;
            if (composite != null) { ArrayCalculator.SetterValuesDifferentV(Base, composite.Base)(); return; }
            base.Assign(value);
        }

        /// <summary>
        /// The values delegate is read once for each index when the returned setter runs, and that
        /// setter is run right away.
        /// </summary>
        public sealed override void AssignValues(Func<int, double> values)
        {
            ArrayCalculator.SetterValueVector(Base, values)();
        }

        public sealed override Func<double> FuncMultiplyDeterminal(Vector<double> value)
        {
            IComposite<double[]> cast_value = value as IComposite<double[]>;
            if (cast_value != null)
            {
                double[] self_array = Base;
                double[] value_array = cast_value.Base;
                // The lengths are compared when the delegate is created, so vectors of unequal
                // length are rejected before any product is computed.
                Checker.ArgumentTrue(self_array.Length == value_array.Length, 1);
                // The delegate captures both arrays, so later writes to either vector show up in
                // every evaluation.
                Func<double> func = () => ArrayCalculator.Multiply(self_array, value_array);
                return func;
            }
            return base.FuncMultiplyDeterminal(value);
        }
    }
}
