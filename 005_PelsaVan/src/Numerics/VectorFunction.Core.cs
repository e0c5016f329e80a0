/*
 * Abstract base for writable vectors. Both indexers route to GetItemCore and SetItemCore, so a
 * subclass only supplies storage. Assign and AssignValues copy element by element through
 * MatrixCalculator unless a subclass overrides them. The synchronization root is created lazily on
 * first request.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PelsaVan.Numerics
{
	[Serializable]
	public abstract class VectorAssignable<T> : Vector<T>, IIOVector<T>, IVector<T>, IVectorSetter<T>,
		IIOKeyValueCollection<int, T>, IKeyValueCollection<int, T>, IDimension<T>, IEnumerable<T>, IKeyValueSetter<int, T>, IKeyCollection<int>, IDimension, IEnumerable, ISyncCollection,
		IComposite<IDictionary<int, T>>
	{
		/// <summary>
		/// Not serialized, so a deserialized vector starts with null and builds a new root on its
		/// first request.
		/// </summary>
		[NonSerialized]
		private Object _sync_root;

		protected VectorAssignable(TensorTypes type)
			: base(type)
		{
		}



		public new T this[int index]
		{
			get { return GetItemCore(index); }
			set { SetItemCore(value, index); }
		}

		/// <summary>
		/// This setter-only interface indexer writes through the same SetItemCore as the public
		/// indexer.
		/// </summary>
		T IKeyValueSetter<int, T>.this[int index]
		{
			set { SetItemCore(value, index); }
		}

		IDictionary<int, T> IComposite<IDictionary<int, T>>.Base
		{
			// Builds the dictionary view through an IO list on every access instead of caching it.
			get { return this.ToIOList().GetBaseAsDictionary(); }
		}




		protected abstract void SetItemCore(T value, int i);

		public virtual bool IsSynchronized
		{
			get { return false; }
		}

		Object ISyncCollection.SyncRoot
		{
			get
			{
				// Locking on this makes concurrent first callers receive one shared root object.
				lock (this)
				{
					if (_sync_root == null)
					{
						_sync_root = new Object();
					}
				}
				return _sync_root;
			}
		}



		public virtual void Assign(IVector<T> a)
		{
			Checker.ArgumentNotNull(a, 1);
			MatrixCalculator.AssignValues(this, a);
		}

		public virtual void AssignValues(Func<int, T> values)
		{
			Checker.ArgumentNotNull(values, 1);
			MatrixCalculator.AssignValues(this, values);
		}
	}
}
