/*
 * Builds element-wise and matrix arithmetic on top of a few abstract members. NumbersOperator maps
 * its operators and its Add, Multiply, ToMinus and ToInverse members onto three Calculate
 * overloads, which a subclass implements to apply a function across elements. MatrixOperator adds
 * indexing, ordering, hashing, the & matrix products and a square-and-multiply power routine,
 * typing each product by the dimensions it produces. MatrixSquareOperatorCore collapses its type
 * parameters to a single square type and exposes the power routine through the ^ operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics
{
    [Serializable]
    public abstract class NumbersOperator<TNumbers, T> : NumericOperator<TNumbers>, INumbers<TNumbers, T>
        where TNumbers : NumbersOperator<TNumbers, T>
    {
        /// <summary>
        /// Subclasses apply calc across the elements and return a new value of the derived type.
        /// The overloads taking b and c combine this value's elements with theirs, and how elements
        /// are paired is left to the subclass.
        /// </summary>
        public abstract TNumbers Calculate(Func<T, T> calc);
        public abstract TNumbers Calculate(TNumbers b, Func<T, T, T> calc);
        public abstract TNumbers Calculate(TNumbers b, TNumbers c, Func<T, T, T, T> calc);

        // ******** From INumeric ********
        public static TNumbers operator +(NumbersOperator<TNumbers, T> left, T right)
        { var f = OperationInfo.Func<T>.Add; return left.Calculate(v => f(v, right)); }

        public static TNumbers operator -(NumbersOperator<TNumbers, T> left, T right)
        { var f = OperationInfo.Func<T>.Subtract; return left.Calculate(v => f(v, right)); }

        public static TNumbers operator *(NumbersOperator<TNumbers, T> left, T right)
        { var f = OperationInfo.Func<T>.Multiply; return left.Calculate(v => f(v, right)); }

        public static TNumbers operator /(NumbersOperator<TNumbers, T> left, T right)
        { var f = OperationInfo.Func<T>.Divide; return left.Calculate(v => f(v, right)); }

        /// <summary>
        /// The scalar-first forms keep the scalar as the function's first argument, so order
        /// matters for - and /. With elements {1, 2}, 1 - x gives {0, -1} while x - 1 gives {0, 1}.
        /// </summary>
        public static TNumbers operator +(T left, NumbersOperator<TNumbers, T> right)
        { var f = OperationInfo.Func<T>.Add; return right.Calculate(v => f(left, v)); }

        public static TNumbers operator -(T left, NumbersOperator<TNumbers, T> right)
        { var f = OperationInfo.Func<T>.Subtract; return right.Calculate(v => f(left, v)); }

        public static TNumbers operator *(T left, NumbersOperator<TNumbers, T> right)
        { var f = OperationInfo.Func<T>.Multiply; return right.Calculate(v => f(left, v)); }

        public static TNumbers operator /(T left, NumbersOperator<TNumbers, T> right)
        { var f = OperationInfo.Func<T>.Divide; return right.Calculate(v => f(left, v)); }

        // ******** From IMatrixOperand ********
        public sealed override TNumbers Add(TNumbers value)
        { return this.Calculate((TNumbers)value, OperationInfo.Func<T>.Add); }

        public sealed override TNumbers Multiply(TNumbers value)
        { return this.Calculate((TNumbers)value, OperationInfo.Func<T>.Multiply); }

        public sealed override TNumbers ToMinus()
        { return this.Calculate(OperationInfo.Func<T>.Negate); }

        /// <summary>
        /// Takes the element-wise reciprocal. Unlike the sealed members above, it stays virtual so
        /// that a subclass can replace it.
        /// </summary>
        public override TNumbers ToInverse()
        { return this.Calculate(OperationInfo.Func<T>.Reciprocal); }
    }

    [Serializable]
    public abstract class MatrixOperator<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> : NumbersOperator<TMatrix, T>, IMatrix<T>
        where TMatrix : MatrixOperator<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>
        where TTranspose : MatrixOperator<TTranspose, TMatrix, TJSquare, TISquare, T, TJ, TI>
        where TISquare : MatrixOperator<TISquare, TISquare, TISquare, TISquare, T, TI, TI>, IMatrixSquare<TISquare, T, TI>
        where TJSquare : MatrixOperator<TJSquare, TJSquare, TJSquare, TJSquare, T, TJ, TJ>, IMatrixSquare<TJSquare, T, TJ>
        where TI : IDimension
        where TJ : IDimension
    {
        public abstract Int32 DimI { get; }
        public abstract Int32 DimJ { get; }
        protected abstract T GetItemCore(Int32 i, Int32 j);

        public abstract TTranspose Transpose();
        public abstract TISquare MultiplyMatrix(TTranspose value);
        public abstract TMatrix MultiplyMatrixSquare(TJSquare value);
        protected abstract TMatrix MultiplyMatrixSquareLeftCore(TISquare value);

        /// <summary>
        /// Builds a matrix whose entry (i, j) is values(i, j). PowerMatrix uses it to make the
        /// identity.
        /// </summary>
        protected abstract TMatrix ConstValues(Func<Int32, Int32, T> values);

        // ******** From IMatrixDimension ********
        public T this[Int32 i, Int32 j] { get { return this.GetItemCore(i, j); } }
        public T this[Indexes2 index] { get { return this.GetItemCore(index.I, index.J); } }
        public virtual TensorTypes Type { get { return TensorTypes.Matrix; } }
        /// <summary>
        /// Counts all entries, so a 2 by 3 matrix reports 6.
        /// </summary>
        Int32 IDimension.Dim { get { return this.DimI * this.DimJ; } }

        // ******** From INumeric ********
        public sealed override Int32 CompareTo(TMatrix other)
        {
            // A null other sorts this matrix after it.
            if (other == null) return 1;
            var info = OperationInfo.Info<T>();
            // Walks this matrix's dimensions row by row and returns the first nonzero element
            // comparison, so other must be at least DimI by DimJ. Matrices with all elements equal
            // reach the final 0.
            for (var i = 0; i < this.DimI; i++)
                for (var j = 0; j < this.DimJ; j++)
                {
                    var c = info.Compare(this[i, j], other[i, j]);
                    if (c != 0) return c;
                }
            return 0;
        }

        /// <summary>
        /// Sums the element hashes with wraparound, so the result ignores element order: two
        /// matrices holding the same values in different positions hash alike.
        /// </summary>
        public sealed override Int32 GetHashCode()
        { return this.AsEnumerable().Select(v => v.GetHashCode()).Aggregate(0, (a, h) => unchecked(a + h)); }

        // ******** From IMatrixOperand ********
        /// <summary>
        /// トランスポーズ演算子
        /// </summary>
        public static TTranspose operator ~(MatrixOperator<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> value)
        { return value.Transpose(); }

        /// <summary>
        /// 転置行列掛け算
        /// </summary>
        public static TISquare operator &(MatrixOperator<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> left, TTranspose right)
        { return left.MultiplyMatrix(right); }

        public static TMatrix operator &(MatrixOperator<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> left, TJSquare right)
        { return left.MultiplyMatrixSquare(right); }

        public static TMatrix operator &(TISquare left, MatrixOperator<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> right)
        { return right.MultiplyMatrixSquareLeftCore(left); }

        // ******** Function ********
        protected static TISquare PowerMatrix(TISquare matrix, Int32 power)
        {
            Checker.ArgumentNotNull(matrix, 1);

            var cpMatrix = matrix;
            // A negative power inverts the matrix once and then raises the inverse to the matching
            // positive power.
            if (power < 0)
            {
                cpMatrix = cpMatrix.Inverse();
                power = -power;
            }
            if (power == 1) return cpMatrix;

            // product starts as the matrix for an odd power and as the identity for an even one,
            // which accounts for the lowest bit before the loop. Power 0 therefore returns the
            // identity.
            var product = cpMatrix;
            if ((power & 0x01) == 0) // Square
            {
                var zero = OperationInfo.Zero<T>();
                var one = OperationInfo.One<T>();
                product = matrix.ConstValues((i, j) => i == j ? one : zero);
            }
            power = power >> 0x01;

            // Square-and-multiply: each pass squares cpMatrix and multiplies it into product when
            // the current bit is set. For power 5, product starts as M; the first pass squares to
            // M^2 with the bit clear, and the second squares to M^4 and multiplies it in, giving
            // M^5.
            while (0 < power)
            {
                cpMatrix = cpMatrix.MultiplyMatrix(cpMatrix);
                if ((power & 0x01) == 0x01) product = product.MultiplyMatrix(cpMatrix);
                power = power >> 0x01;
            }
            return product;
        }

        // ******** From obj ********
        public override string ToString() { return "Dim = " + this.DimI + " x " + this.DimJ; }

        // ******** From IVector ********
        public IEnumerable<Indexes2> Indexes { get { return Enumerable.Range(0, this.DimI).SelectMany(i => Enumerable.Range(0, this.DimJ).Select(j => new Indexes2(i, j))); } }
        System.Collections.Generic.IEnumerator<T> IEnumerable<T>.GetEnumerator() { return this.GetEnumeratorCore(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumeratorCore(); }
    }

    [Serializable]
    public abstract class MatrixSquareOperatorCore<TSquare, T, TI> : MatrixOperator<TSquare, TSquare, TSquare, TSquare, T, TI, TI>, IMatrixSquare<TSquare, T, TI>
        where TSquare : MatrixSquareOperatorCore<TSquare, T, TI>
        where TI : IDimension
    {
        public abstract T Determinant();
        public abstract TSquare Inverse();

        // ******** From IMatrixOperand ********
        public static TSquare operator ^(MatrixSquareOperatorCore<TSquare, T, TI> value, Int32 power)
        {
            Checker.ArgumentNotNull(value, 1);
            // Cast supplies the operand as TSquare so the shared PowerMatrix routine can run on
            // it.
            return MatrixOperator<TSquare, TSquare, TSquare, TSquare, T, TI, TI>.PowerMatrix(value.Cast, power);
        }

        /// <summary>
        /// For squares, MultiplyMatrix already takes and returns TSquare, so this overload gives
        /// plain square-by-square multiplication.
        /// </summary>
        public static TSquare operator &(MatrixSquareOperatorCore<TSquare, T, TI> left, TSquare right)
        { return left.MultiplyMatrix(right); }
    }
}
