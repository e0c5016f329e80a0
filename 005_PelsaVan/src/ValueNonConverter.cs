/*
 * Identity converter for one type: Convert returns its argument unchanged, and subclasses may
 * override it.
 */
using System;

namespace PelsaVan
{
	[Serializable]
	internal class ValueNonConverter<T> : ComponentModel.PelsaVanCore.NonElement, IValueConverter<T, T> {
		public virtual T Convert(T value) { return value; }
		public override string ToString() { return this.ToTypeString(); }
	}
}
