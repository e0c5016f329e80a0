using System;

namespace PelsaVan
{
	/// <summary>
	/// Chooses a result by the run-time type of a value. Each case runs as it is added and the first match wins; the
	/// later cases and <see cref="Default"/> only pass the result on.
	/// </summary>
	public sealed class TypeSwitch<T, TResult>
	{
		private readonly T _value;
		private bool _matched;
		private TResult _result;

		public TypeSwitch(T value, TResult defaultResult)
		{
			_value = value;
			_result = defaultResult;
		}

		internal TypeSwitch(T value, bool matched, TResult result)
		{
			_value = value;
			_matched = matched;
			_result = result;
		}

		public TResult Result => _result;

		public TypeSwitch<T, TResult> Case<TCast>(Func<TCast, TResult> func)
		{
			if (!_matched && _value is TCast cast)
			{
				_matched = true;
				_result = func(cast);
			}
			return this;
		}

		public TypeSwitch<T, TResult> Case<TCast>(Action<TCast> action)
		{
			if (!_matched && _value is TCast cast)
			{
				_matched = true;
				action(cast);
			}
			return this;
		}

		public TResult Default(Func<TResult> func) => _matched ? _result : func();
	}
}
