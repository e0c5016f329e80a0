/*
 * Base converter whose subclasses supply one delegate per direction; each Convert overload fetches
 * and invokes the matching delegate on every call.
 */
using System;

namespace PelsaVan
{
	[Serializable]
	internal abstract class ValueConverterCore<T1, T2> : ComponentModel.PelsaVanCore.NonElement, IValueConverter<T1, T2> {
		protected abstract Func<T1, T2> Form1 { get; }
		protected abstract Func<T2, T1> From2 { get; }

		public T2 Convert(T1 value) { return Form1(value); }
		public T1 Convert(T2 value) { return From2(value); }
		public override string ToString() { return this.ToTypeString(); }
	}
}
