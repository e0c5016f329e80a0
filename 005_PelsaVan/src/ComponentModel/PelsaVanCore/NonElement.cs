using System;
using System.ComponentModel;

namespace PelsaVan.ComponentModel.PelsaVanCore
{
	/// <summary>
	/// Base of the library classes that are not values themselves.
	/// </summary>
	[Serializable]
	public abstract class NonElement
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		/// <summary>
		/// The readable name of the run-time type.
		/// </summary>
		public string ToTypeString()
		{
			return GetType().ToTypeString();
		}
	}
}
