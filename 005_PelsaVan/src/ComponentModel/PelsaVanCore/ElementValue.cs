using System;

namespace PelsaVan.ComponentModel.PelsaVanCore
{
	/// <summary>
	/// Base of value classes: equality is decided by Equals(T) alone.
	/// </summary>
	[Serializable]
	public abstract class ElementValue<T> : NonElement, IEquatable<T>
	{
		public abstract bool Equals(T other);

		public sealed override bool Equals(object obj)
		{
			return obj is T && Equals((T)obj);
		}

		public abstract override int GetHashCode();
	}
}
