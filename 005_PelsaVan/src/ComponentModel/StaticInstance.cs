using System;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// Holds the one shared instance of T.
	/// </summary>
	[Serializable]
	public abstract class StaticInstance<T> where T : class
	{
		public static T ItemCore { get; set; }

		public static bool ItemCoreIsNull
		{
			get { return ItemCore == null; }
		}

		/// <summary>
		/// True while no instance is held, so one may be made now.
		/// </summary>
		public static bool TryMakeNewInstance
		{
			get { return ItemCoreIsNull; }
		}
	}
}
