using System;

namespace PelsaVan
{
	/// <summary>
	/// An element with its position in the sequence it came from.
	/// </summary>
	[Serializable]
	public struct Indexed<T>
	{
		public int Index;
		public T Element;

		public Indexed(int index, T element)
		{
			Index = index;
			Element = element;
		}
	}
}
