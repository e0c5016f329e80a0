using System;

namespace PelsaVan
{
	/// <summary>
	/// Chooses by the run-time type of a value, with no result yet. Each case runs as it is added and the first match
	/// wins; the first case with a result gives the result type (<see cref="TypeSwitch{T, TResult}"/>).
	/// </summary>
	public sealed class TypeSwitch<T>
	{
		private readonly T _value;
		private bool _matched;

		public TypeSwitch(T value)
		{
			_value = value;
		}

		public TypeSwitch<T> Case<TCast>(Action<TCast> action)
		{
			if (!_matched && _value is TCast cast)
			{
				_matched = true;
				action(cast);
			}
			return this;
		}

		public TypeSwitch<T, TResult> Case<TCast, TResult>(Func<TCast, TResult> func)
		{
			if (!_matched && _value is TCast cast) return new TypeSwitch<T, TResult>(_value, true, func(cast));
			return new TypeSwitch<T, TResult>(_value, _matched, default(TResult));
		}

		public void Default(Action action)
		{
			if (!_matched) action();
		}
	}
}
