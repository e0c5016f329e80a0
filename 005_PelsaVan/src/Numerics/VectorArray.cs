/*
 * A generic vector whose elements live in one array. Reads and writes go straight to that array,
 * and its length fixes the dimension.
 */
using System;

namespace PelsaVan.Numerics
{
    [Serializable]
    internal class VectorArray<T> : VectorAssignable<T>, ComponentModel.IComposite<T[]>
    {
        private readonly T[] _vector;

        /// <summary>
        /// Wraps the caller's array without copying it and tags the vector as IO.
        /// </summary>
        internal VectorArray(T[] array)
          : base(TensorTypes.IO)
        {
            Checker.ArgumentNotNull(array, 1);
            _vector = array;
        }

        /// <summary>
        /// Allocates a new array of default values, tagged Var. A dim of zero or less is rejected.
        /// </summary>
        internal VectorArray(int dim)
          : base(TensorTypes.Var)
        {
            Checker.ArgumentTrue(dim > 0, 1);
            _vector = new T[dim];
        }

        /// <summary>
        /// Exposes the live array. Writing to it changes this vector directly.
        /// </summary>
        public T[] Base { get { return _vector; } }

        public sealed override bool IsSynchronized
        {
            get { return false; }
        }

        public sealed override int Dim
        {
            get { return _vector.Length; }
        }


        protected sealed override T GetItemCore(int i)
        {
            return _vector[i];
        }

        protected sealed override void SetItemCore(T value, int i)
        {
            _vector[i] = value;
        }
    }
}
