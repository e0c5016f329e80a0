/*
 * Chains two converters into one: forward runs the first then the second (T1 to TM to T2), and
 * backward runs the second then the first.
 */
using System;
namespace PelsaVan
{
	[Serializable]
	internal class ValueConverterCombined<T1, TM, T2> : ComponentModel.PelsaVanCore.NonElement, IValueConverter<T1, T2> {
		internal readonly IValueConverter<T1, TM> _m1;
		internal readonly IValueConverter<TM, T2> _m2;
		internal ValueConverterCombined(IValueConverter<T1, TM> m1, IValueConverter<TM, T2> m2) {
			// Both parts are required, so neither direction can reach a null converter.
			Checker.ArgumentNotNull(m1);
			Checker.ArgumentNotNull(m2);
			_m1 = m1;
			_m2 = m2;
		}
		public T2 Convert(T1 value) { T2 result = _m2.Convert(_m1.Convert(value)); return result; }
		public T1 Convert(T2 value) { T1 result = _m1.Convert(_m2.Convert(value)); return result; }
		public override string ToString() { return this.ToTypeString(); }
	}
}
