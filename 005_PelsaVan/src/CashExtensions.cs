using System;
using System.Runtime.CompilerServices;

namespace PelsaVan
{
	/// <summary>
	/// The overloads of <see cref="Cash{T}"/> that take a default getter. As extensions they are tried only after the
	/// instance overloads fail, so <c>IfNotNull(f, null)</c> binds to the default value.
	/// </summary>
	public static class CashExtensions
	{
		public static TResult IfNotNull<T, TResult>(this Cash<T> cash, Func<T, TResult> func, Func<TResult> defaultGetter) =>
			cash.Value != null ? func(cash.Value) : defaultGetter();

		public static TResult IfIs<TCast, TResult>(this IStrongBox cash, Func<TCast, TResult> func, Func<TResult> defaultGetter) =>
			cash.Value is TCast cast ? func(cast) : defaultGetter();
	}
}
