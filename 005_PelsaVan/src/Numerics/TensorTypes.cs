using System;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// The kind of a tensor or collection: edit mode bits, an index mode field and shape bits.
	/// </summary>
	[Flags]
	public enum TensorTypes
	{
		None = 0, Empty = 0, Normal = 0,

		IsFixedSize = 1, FixedSize = IsFixedSize, SizeFixed = IsFixedSize, Fixed = IsFixedSize,
		IsReadOnly = 2, ReadOnly = IsReadOnly, Readonly = IsReadOnly,
		Fix = IsFixedSize | IsReadOnly,
		GrowUp = 4, VariableSize = GrowUp, Var = GrowUp,
		Construct = 8,

		SortedList = 16, Ordered = SortedList,
		Dictionary = 32, Hash = Dictionary,
		SortedDictionary = SortedList | Dictionary, Sorted = SortedDictionary,

		FastIndexer = 64,
		Evaluate = 128,
		High = 256,
		ComponentWarp = 512,
		IO = 1024,
		Data = 2048,
		StructMutable = 4096,

		NonElement = 1 << 16,
		Sequence = 1 << 17,
		Vector = 1 << 18,
		Column = 1 << 19,
		Vector2 = 1 << 20,
		Matrix = 1 << 21,

		All = ~0,
	}
}
