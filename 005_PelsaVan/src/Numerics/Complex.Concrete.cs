/*
 * Closes the self-referencing Complex<TSelf, T> base over Complex<T> itself, so Cast returns this
 * object unchanged, and a bare T converts implicitly through OperationInfoComplex's ConstComplex.
 */
using System;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    [Serializable]
    public class Complex<T> : Complex<Complex<T>, T>
        where T : IComparable<T>, IEquatable<T>
    {
        public Complex(T real,T image)
            : base(real, image)
        { }

        public override Complex<T> Cast { get { return this; } }

        public static implicit operator Complex<T>(T value)
        {
            return OperationInfoComplex<Complex<T>, T>.ComplexInfo.ConstComplex(value);
        }
    }
}
