/*
 * Adapts comparison delegates to the ValueComparerCore and ValueEqualityComparerCore bases, and
 * each class supplies the delegate those bases read through ComparisonCore. The plain delegate
 * classes hold the delegate they are given. The serializable classes keep only
 * SerializableFunction wrappers and comparers in serialized fields. Any delegate derived from
 * those fields is marked NonSerialized and is rebuilt, either in OnDeserialization or the first
 * time ComparisonCore is read. The combined comparer orders by a first selected key and uses a
 * second key only when the first is tied.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan
{
	using System.Runtime.Serialization;
	/// <summary>
	/// Wraps an ordinary Comparison; unlike the wrapper-based classes below, it carries no
	/// Serializable attribute.
	/// </summary>
	internal class ValueComparerDelegate<T> : ValueComparerCore<T>
	{
		private readonly Comparison<T> _comparison;

		public ValueComparerDelegate(Comparison<T> comparison)
		{
			// Rejecting null here means ComparisonCore never hands the base a null delegate.
			Checker.ArgumentNotNull(comparison);
			this._comparison = comparison;
		}

		protected override Comparison<T> ComparisonCore { get { return _comparison; } }
	}

	internal class ValueEqualityComparerDelegate<T> : ValueEqualityComparerCore<T>
	{
		private readonly EqualityComparison<T> _comparison;

		public ValueEqualityComparerDelegate(EqualityComparison<T> comparison)
		{
			Checker.ArgumentNotNull(comparison);
			_comparison = comparison;
		}

		protected override EqualityComparison<T> ComparisonCore { get { return _comparison; } }
	}

	[Serializable]
	internal sealed class ValueComparerSerializableCombined<T, T1, T2> : ValueComparerCore<T>, IDeserializationCallback
	{
		/// <summary>
		/// Points at ComaprePair; it is not serialized because it is rebuilt from the stored
		/// comparers and selectors in OnDeserialization.
		/// </summary>
		[NonSerialized]
		private Comparison<T> _comparison;
		private readonly IComparer<T1> _comparer1;
		private readonly IComparer<T2> _comparer2;
		private readonly PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, T1>> _selector1;
		private readonly PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, T2>> _selector2;

		public ValueComparerSerializableCombined(IComparer<T1> comparer1, IComparer<T2> comparer2, PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, T1>> selector1, PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, T2>> selector2)
		{
			Checker.ArgumentNotNull(comparer1);
			Checker.ArgumentNotNull(comparer2);
			Checker.ArgumentNotNull(selector1);
			Checker.ArgumentNotNull(selector2);
			_comparer1 = comparer1;
			_comparer2 = comparer2;
			_selector1 = selector1;
			_selector2 = selector2;
			_comparison = ComaprePair;
		}

		/// <summary>
		/// Deserialization does not run the constructor, so without this callback _comparison would
		/// stay null and ComparisonCore would return null.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			_comparison = ComaprePair;
		}

		/// <summary>
		/// Compares by the first key and consults the second only when the first is equal. For
		/// example, with default int comparers and selectors picking fields, a=(2,5) and b=(2,7)
		/// give 0 on the first key, so the result is the second comparison, which is negative.
		/// </summary>
		private int ComaprePair(T a, T b)
		{
			var ret1 = _comparer1.Compare(_selector1.Invoke(a), _selector1.Invoke(b));
			if (ret1 != 0) { return ret1; }
			var ret2 = _comparer2.Compare(_selector2.Invoke(a), _selector2.Invoke(b));
			return ret2;
		}

		protected override Comparison<T> ComparisonCore { get { return _comparison; } }
	}

	[Serializable]
	internal sealed class ValueComparerSerializable<T> : ValueComparerCore<T>
	{
		internal readonly PelsaVan.Runtime.Serialization.SerializableFunction<Comparison<T>> _comparison;

		public ValueComparerSerializable(PelsaVan.Runtime.Serialization.SerializableFunction<Comparison<T>> comparison)
		{
			Checker.ArgumentNotNull(comparison);
			_comparison = comparison;
		}

		/// <summary>
		/// Invoke is read on every access, so nothing here needs rebuilding after deserialization.
		/// </summary>
		protected override Comparison<T> ComparisonCore { get { return _comparison.Invoke; } }
	}

	[Serializable]
	internal sealed class ValueEqualityComparerSerializable<T> : ValueEqualityComparerCore<T>
	{
		internal readonly PelsaVan.Runtime.Serialization.SerializableFunction<EqualityComparison<T>> _comparison;

		public ValueEqualityComparerSerializable(PelsaVan.Runtime.Serialization.SerializableFunction<EqualityComparison<T>> comparison)
		{
			Checker.ArgumentNotNull(comparison);
			_comparison = comparison;
		}

		protected override EqualityComparison<T> ComparisonCore { get { return _comparison.Invoke; } }
	}

	[Serializable]
	internal sealed class ValueComparerSerializable<T, TSelected> : ValueComparerCore<T>
	{
		[NonSerialized]
		private Comparison<T> _comparison_selected;
		private readonly PelsaVan.Runtime.Serialization.SerializableFunction<Comparison<TSelected>> _comparison;
		private readonly PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, TSelected>> _selector;

		public ValueComparerSerializable(PelsaVan.Runtime.Serialization.SerializableFunction<Comparison<TSelected>> comparison, PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, TSelected>> selector)
		{
			Checker.ArgumentNotNull(comparison);
			Checker.ArgumentNotNull(selector);
			_comparison = comparison;
			_selector = selector;
		}

		protected override Comparison<T> ComparisonCore
		{
			get
			{
				// The composed comparison is built on first use and cached. After deserialization
				// the NonSerialized field is null again, so it is rebuilt here from the stored
				// wrappers.
				if (_comparison_selected == null) { _comparison_selected = _comparison.Invoke.Select(_selector.Invoke); }
				return _comparison_selected;
			}
		}
	}

	[Serializable]
	internal sealed class ValueEqualityComparerSerializable<T, TSelected> : ValueEqualityComparerCore<T>
	{
		[NonSerialized]
		private EqualityComparison<T> _comparison_selected;
		private readonly PelsaVan.Runtime.Serialization.SerializableFunction<EqualityComparison<TSelected>> _comparison;
		private readonly PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, TSelected>> _selector;

		public ValueEqualityComparerSerializable(PelsaVan.Runtime.Serialization.SerializableFunction<EqualityComparison<TSelected>> comparison, PelsaVan.Runtime.Serialization.SerializableFunction<Func<T, TSelected>> selector)
		{
			Checker.ArgumentNotNull(comparison);
			Checker.ArgumentNotNull(selector);
			_comparison = comparison;
			_selector = selector;
		}

		protected override EqualityComparison<T> ComparisonCore
		{
			get
			{
				// Uses the same lazy pattern as the ordering variant: the equality test on
				// selected values is composed once and cached.
				if (_comparison_selected == null) { _comparison_selected = _comparison.Invoke.Select(_selector.Invoke); }
				return _comparison_selected;
			}
		}
	}
}
