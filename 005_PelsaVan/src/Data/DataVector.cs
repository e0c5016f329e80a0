/*
 * Defines named data vectors: an abstract vector that holds a name and a list of extra header
 * pairs, plus a concrete form backed by an array. Comparison, hashing and equality are handed to
 * DataHead helpers. The name check runs after construction and again after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;

namespace PelsaVan.Data
{
	[Serializable]
	public abstract class DataVector<T> : Vector<T>, IDataVector<T>, IDataVector, IDeserializationCallback
	{
		readonly string _name;
		readonly ReadOnlyCollection<KeyValuePair<string, string>> _other;
		internal DataVector(string name, IEnumerable<KeyValuePair<string, string>> other)
			: base(TensorTypes.Data | TensorTypes.Vector)
		{
			this._name = name;
			this._other = DataHead.Distinct(other);
			// The check runs after both fields are set, so a null or empty name is rejected by
			// Checker before the object can be used.
			this.CheckState();
		}

		internal DataVector(IDataHead core)
			: base(TensorTypes.Data | TensorTypes.Vector)
		{
			this._name = core.Name;
			this._other = DataHead.Distinct(core.GetOtherHeaders());
			this.CheckState();
		}

		public string Name { get { return this._name; } }

		public Type ValueType { get { return typeof(T); } }

		public object InitialValue { get { return default(T); } }

		public IEnumerable<KeyValuePair<string, string>> GetOtherHeaders()
		{
			return DataHead.GetOtherHeaders(this._other);
		}

		protected sealed override int CompareToPrior(Vector<T> other)
		{
			var result = DataHead.Compare(this, other as DataVector<T>);
			return result;
		}

		protected sealed override int GetHashCodeCore()
		{
			var result = DataHead.GetHashCode(this);
			return result;
		}

		public bool Equals(IDataHead other)
		{
			return DataHead.Equals(this, other);
		}

		public sealed override string ToString()
		{
			// Gives the name followed by the length in brackets, e.g. a three-element vector named
			// x gives "x[3]".
			return this._name + "[" + this.Dim + "]";
		}

		void CheckState()
		{
			Checker.NotNull(this._name, 3);
			Checker.ArgumentTrue(this._name.Length > 0, 3);
		}

		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// Binary deserialization does not run the constructors, so the name rule is checked
			// again here once the fields are restored.
			this.CheckState();
		}
	}
	[Serializable]
	sealed class DataVectorArray<T> : DataVector<T>, IComposite<T[]>
	{
		readonly T[] _data;

		public T[] Base { get { return this._data; } }

		internal DataVectorArray(string name, T[] values, IEnumerable<KeyValuePair<string, string>> other)
			: base(name, other)
		{
			// The caller's array is kept by reference, so later changes to it show through Dim,
			// the indexer and Base.
			this._data = values;
		}

		internal DataVectorArray(IDataVector<T> core)
			: base(core)
		{
			this._data = core.ToArrayCast();
		}

		public sealed override int Dim { get { return this._data.Length; } }

		protected sealed override T GetItemCore(int i)
		{
			return this._data[i];
		}
	}
	/// <summary>
	/// Marker attribute for enum types, with no members or data; only its presence can be checked.
	/// </summary>
	[Serializable, AttributeUsage(AttributeTargets.Enum, Inherited = false)]
	public class LabelIndexesAttribute : Attribute
	{
		public LabelIndexesAttribute()
		{
		}
	}
}
