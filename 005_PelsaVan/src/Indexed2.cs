using System;
using PelsaVan.Numerics;

namespace PelsaVan
{
	/// <summary>
	/// An element with its two-dimensional position in the table it came from.
	/// </summary>
	[Serializable]
	public struct Indexed2<T>
	{
		public Indexes2 Index;
		public T Element;

		public Indexed2(Indexes2 index, T element)
		{
			Index = index;
			Element = element;
		}
	}
}
