/*
 * Turns a multi-parameter model function into a function of one scalar t by evaluating it at
 * Current + t × Direction, so a one-dimensional search such as GoldenSectionMethod can run along a
 * line. The object is its own parameter: setting Value changes t, and Calculate passes the moved
 * point to the model function and returns its value.
 */
using System;
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>一度積分されたスカラー関数です。</summary>
	/// <typeparam name="T">数値の型。</typeparam>
	internal class ScalaIntegratedFunction<T> : PelsaVan.ComponentModel.PelsaVanCore.ElementValue<IModelParameter>, IScalaFunction<T>, IModelParameterValue<T>
	{
		#region fields

		private readonly IModelFunction<T> _function;
		private readonly VectorAssignable<T> _cash, _direct;
		private readonly Vector<T> _result;
		private T _parameter;

		#endregion

		#region .ctor

		public ScalaIntegratedFunction(IModelFunction<T> function, VectorAssignable<T> direct = null)
		{
			Checker.ArgumentNotNull(function);

			this._function = function;
			this._cash = Matrixs.NewVector<T>(function.Dim);
			// Without a given direction a new vector of the function's dimension is made, and the
			// caller fills it through Direction.
			this._direct = direct ?? Matrixs.NewVector<T>(function.Dim);
			var mul = OperationInfo.Func<T>.Multiply;
			var add = OperationInfo.Func<T>.Add;
			// The element rule reads the _parameter field through the closure, so it uses whatever
			// Value holds when the elements are computed; for example, current 2, direction 3 and
			// t = 0.5 give 3.5.
			this._result = (Vector<T>)_cash.Calculate(_direct, (c, d) => add(c, mul(d, _parameter)));

			// Checked after the vectors are built, so a direction of the wrong length is rejected
			// here.
			Checker.ArgumentTrue(_function.Dim == _direct.Dim);
		}

		#endregion

		#region Properties

		#region IScalaFunction'1

		IModelParameterValue<T> IScalaFunction<T>.Parameter
		{
			get { return this; }
		}

		public VectorAssignable<T> Current
		{
			get { return _cash; }
		}

		public VectorAssignable<T> Direction
		{
			get { return _direct; }
		}

		public Vector<T> Result
		{
			get { return _result; }
		}

		public IModelFunction<T> Function
		{
			get { return _function; }
		}

		#endregion

		#region ScalaModelParameter

		public T Value
		{
			get { return _parameter; }
			set { _parameter = value; }
		}

		/// <summary>
		/// Equality is by reference while the hash comes from the wrapped function, so two wrappers
		/// over the same function share a hash but are not equal.
		/// </summary>
		public sealed override bool Equals(IModelParameter other)
		{
			return object.ReferenceEquals(this, other);
		}

		public sealed override int GetHashCode()
		{
			return this._function.GetHashCode();
		}

		public sealed override string ToString()
		{
			// This text is also the parameter's Name, so it is the model name followed by "'1".
			return _function.ModelName + "'1";
		}

		#endregion

		#region IModelParameter

		string IModelParameter.Name { get { return ToString(); } }

		System.Type IModelParameter.ParameterType { get { return typeof(T); } }

		ParameterUsage IModelParameter.Usage { get { return ParameterUsage.None; } }

		IEnumerable<IDataHead> IModelParameter.CoefficientTargets
		{
			get { yield break; }
		}

		#endregion

		#endregion

		#region Methods

		public T Calculate()
		{
			// Hands the moved point to the model function first, so the returned value belongs to
			// the current t.
			_function.Assign(_result);
			return _function.Calculate();
		}

		#endregion

	}
}
