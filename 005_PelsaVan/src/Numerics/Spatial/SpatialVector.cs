/*
 * Represents an immutable point or direction in three-dimensional space as three doubles. The
 * arithmetic operators work component by component, while &, ^ and | give the dot, cross and outer
 * products. The methods at the end combine these products to find direction angles, the angle
 * between vectors and the offset to a line. Ordering sorts by length before components, equality
 * compares components exactly, and the vector enumerates as the sequence X, Y, Z.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Spatial
{
    [Serializable]
    public struct SpatialVector : INumeric<SpatialVector>, IVector<double>
    {
        private readonly Double _x;
        public Double X { get { return this._x; } }

        private readonly Double _y;
        public Double Y { get { return this._y; } }

        private readonly Double _z;
        public Double Z { get { return this._z; } }

        public Double this[SpatialIndex index] { get { return this[(int)index]; } }
        /// <summary>
        /// Any integer selects a component by Math.Abs(index) % 3, so 4 and -1 both give Y, and 3
        /// wraps back to X.
        /// </summary>
        public Double this[int index] { get { switch (Math.Abs(index) % 3) { case 0: default: return this.X; case 1: return this.Y; case 2: return this.Z; } } }

        public static SpatialVector NaN { get { return new SpatialVector(Double.NaN, Double.NaN, Double.NaN); } }
        public static SpatialVector Zero { get { return new SpatialVector(0, 0, 0); } }

        public Boolean IsNaN { get { return Double.IsNaN(this.X) || Double.IsNaN(this.Y) || Double.IsNaN(this.Z); } }

        public SpatialVector(Double x, Double y, Double z)
        {
            this._x = x;
            this._y = y;
            this._z = z;
        }

        public override String ToString()
        {
            var op = OperationInfoSpatialVector.Info;
            return op.ToString(this, op.OutputFormat);
        }

        // ******** From INumeric ********
        public override Int32 GetHashCode() { return this.X.GetHashCode() | this.Y.GetHashCode() | this.Z.GetHashCode(); }

        /// <summary>
        /// Anything that is not a boxed SpatialVector is unequal. Otherwise the components are
        /// compared with ==, so a vector with a NaN component equals nothing, itself included.
        /// </summary>
        public override bool Equals(object obj)
        { return obj is SpatialVector ? this.Equals((SpatialVector)obj) : false; }

        // ******** From IEquatable ********
        public Boolean Equals(SpatialVector other)
        { return other.X == this.X && other.Y == this.Y && other.Z == this.Z; }

        // ******** From IComparable ********
        public Int32 CompareTo(SpatialVector other)
        {
            // Unequal vectors are ordered by length first. When the lengths match, the
            // components X, Y and Z are compared in turn.
            if (this.Equals(other)) return 0;
            // For example, (3, 4, 0) has length 5 and sorts before (0, 0, 6), which has length 6,
            // whatever their components.
            var asc = this.Abs().CompareTo(other.Abs());
            if (asc != 0) return asc;
            asc = this.X.CompareTo(other.X);
            if (asc != 0) return asc;
            asc = this.Y.CompareTo(other.Y);
            if (asc != 0) return asc;
            else return this.Z.CompareTo(other.Z);
        }

        // ******** From IDownCast ********
        public SpatialVector Cast { get { return this; } }

        // ******** From IVector ********
        IEnumerator<Double> IEnumerable<Double>.GetEnumerator()
        {
            yield return this.X;
            yield return this.Y;
            yield return this.Z;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield return this.X;
            yield return this.Y;
            yield return this.Z;
        }

        /// <summary>
        /// Indexed as a three-element sequence, matching the X, Y, Z order of the enumerators
        /// above.
        /// </summary>
        IEnumerable<Int32> IKeyCollection<Int32>.Indexes { get { return Enumerable.Range(0, 3); } }
        TensorTypes IDimension.Type { get { return TensorTypes.Sequence; } }
        Int32 IDimension.Dim { get { return 3; } }

        // ******** Operators ********
        #region Operators
        public static bool operator ==(SpatialVector left, SpatialVector right)
        { return left.Equals(right); }

        public static bool operator !=(SpatialVector left, SpatialVector right)
        { return !left.Equals(right); }

        public static SpatialVector operator +(SpatialVector value)
        { return value; }

        public static SpatialVector operator -(SpatialVector value)
        { return value.ToMinus(); }

        public static SpatialVector operator +(SpatialVector left, SpatialVector right)
        { return left.Add(right); }

        public static SpatialVector operator -(SpatialVector left, SpatialVector right)
        { return left.Add(right.ToMinus()); }

        /// <summary>
        /// Component-wise product, not a dot product: (1, 2, 3) * (2, 2, 2) is (2, 4, 6). The &amp;
        /// operator gives the dot product.
        /// </summary>
        public static SpatialVector operator *(SpatialVector left, SpatialVector right)
        { return left.Multiply(right); }

        public static SpatialVector operator *(Double left, SpatialVector right)
        { return right.Multiply(left); }

        public static SpatialVector operator *(SpatialVector left, Double right)
        { return left.Multiply(right); }

        /// <summary>
        /// Divides by multiplying with the reciprocal, so dividing by 0 gives infinite or NaN
        /// components rather than an exception.
        /// </summary>
        public static SpatialVector operator /(SpatialVector left, Double right)
        { return left.Multiply(1.0 / right); }

        public static Double operator &(SpatialVector left, SpatialVector right)
        { return left.InnerProduct(right); }

        public static SpatialVector operator ^(SpatialVector left, SpatialVector right)
        { return left.ExteriorProduct(right); }

        /// <summary>
        /// Outer product: each of the three vectors passed to SpatialMatrix is the right operand
        /// scaled by one component of the left, X first.
        /// </summary>
        public static SpatialMatrix operator |(SpatialVector left, SpatialVector right)
        { return left.MatrixProduct(right); }
        #endregion

        /// <summary>
        /// Euclidean length, which CompareTo uses as its first sort key.
        /// </summary>
        public Double Abs() { return Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z); }

        public SpatialVector Add(SpatialVector value) { return new SpatialVector(this.X + value.X, this.Y + value.Y, this.Z + value.Z); }

        public SpatialVector Substruct(SpatialVector value) { return new SpatialVector(this.X - value.X, this.Y - value.Y, this.Z - value.Z); }

        public SpatialVector Multiply(SpatialVector value) { return new SpatialVector(this.X * value.X, this.Y * value.Y, this.Z * value.Z); }

        public SpatialVector ToMinus() { return new SpatialVector(-this.X, -this.Y, -this.Z); }
        /// <summary>
        /// A zero component becomes an infinity rather than throwing.
        /// </summary>
        public SpatialVector ToInverse() { return new SpatialVector(1.0 / this.X, 1.0 / this.Y, 1.0 / this.Z); }

        public SpatialVector Multiply(Double value) { return new SpatialVector(this.X * value, this.Y * value, this.Z * value); }

        public Double InnerProduct(SpatialVector value) { return this.X * value.X + this.Y * value.Y + this.Z * value.Z; }

        public SpatialVector ExteriorProduct(SpatialVector value)
        {
            // Cross product by the right-hand rule: (1, 0, 0) with (0, 1, 0) gives (0, 0, 1), and
            // swapping the operands flips the sign.
            return new SpatialVector(this.Y * value.Z - this.Z * value.Y, this.Z * value.X - this.X * value.Z, this.X * value.Y - this.Y * value.X);
        }

        public SpatialMatrix MatrixProduct(SpatialVector value)
        { return new SpatialMatrix(this.X * value, this.Y * value, this.Z * value); }

        // ******** Angles ********
        public SpatialAngle DirectionAngle
        {
            get
            {
                // radZ is the angle in the XY plane measured from the X axis, and radY is the
                // elevation above that plane. For (1, 1, 0) they are pi/4 and 0. The third angle
                // is always 0.
                var radZ = Math.Atan2(this.Y, this.X);
                var radY = Math.Atan2(this.Z, Math.Sqrt(this.Y * this.Y + this.X * this.X));
                var dir = new SpatialAngle(radZ, radY, 0);
                return dir;
            }
        }

        public SpatialVector DirectionToLine(SpatialVector basePoint, SpatialVector direction)
        {
            // v runs from this point to basePoint, and a is its projection on direction. v - a is
            // the part of v perpendicular to the line, running from this point to the nearest
            // point on the line. With this at the origin, basePoint (1, 1, 0) and direction (1, 0,
            // 0), a is (1, 0, 0) and the result is (0, 1, 0). A zero direction divides 0 by 0 and
            // yields NaN components.
            var v = basePoint - this;
            var a = direction * (v & direction) / (direction & direction);
            var l = v - a;
            return l;
        }

        public Double AngleBetween(SpatialVector direction)
        {
            // cos is the dot product over the product of the two lengths, and Acos returns radians
            // from 0 to pi; (1, 0, 0) against (0, 1, 0) gives pi/2. A zero-length vector makes cos
            // NaN.
            var cos = (this & direction) / Math.Sqrt((this & this) * (direction & direction));
            var rad = Math.Acos(cos);
            return rad;
        }
    }
}
