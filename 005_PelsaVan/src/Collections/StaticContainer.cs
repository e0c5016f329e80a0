namespace PelsaVan.Collections
{
	using System.Collections.Generic;

	/// <summary>
	/// A shared pool of working objects of type T. Take gives a returned object or a new one;
	/// the caller clears it before use and returns it when done.
	/// </summary>
	public static class StaticContainer<T>
		where T : class, new()
	{
		private static readonly Stack<T> _pool = new Stack<T>();

		public static T Take()
		{
			lock (_pool)
			{
				return _pool.Count > 0 ? _pool.Pop() : new T();
			}
		}

		public static void Return(T item)
		{
			if (item == null) return;
			lock (_pool)
			{
				_pool.Push(item);
			}
		}
	}
}
