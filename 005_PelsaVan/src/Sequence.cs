using System;
using System.Collections.Generic;

namespace PelsaVan
{
	/// <summary>Sequences made from a rule.</summary>
	public static class Sequence
	{
		/// <summary><paramref name="start"/>, then each next item while <paramref name="condition"/> holds, like a for loop.</summary>
		public static IEnumerable<T> For<T>(T start, Func<T, bool> condition, Func<T, T> next) => start.Cash().For(condition, next);
	}
}
