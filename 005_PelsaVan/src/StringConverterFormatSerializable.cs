/*
 * Converts between strings and T using a required editable number format, delegating both
 * directions to the per-type OperationInfo; text that cannot be parsed yields the stored invalid
 * value.
 */
using System;

using PelsaVan.Text;

namespace PelsaVan
{
	[Serializable]
	internal class StringConverterFormatSerializable<T> : ComponentModel.PelsaVanCore.NonElement, IValueConverter<string, T> {
		private T _invalid_value;
		private readonly NumberFormatEditable _format;
		internal StringConverterFormatSerializable(NumberFormatEditable format, T invalidValue) { Checker.ArgumentNotNull(format); _format = format; _invalid_value = invalidValue; }
		/// <summary>
		/// Settable after construction, so later string conversions return the new fallback.
		/// </summary>
		public T InvalidValue { get { return _invalid_value; } set { _invalid_value = value; } }
		public NumberFormatEditable Format { get { return _format; } }
		public T Convert(string value) { return OperationInfo.Info<T>().ToValue(value, _invalid_value, _format); }
		public string Convert(T value) { return OperationInfo.Info<T>().ToString(value, _format); }
		public override string ToString() { return this.ToTypeString(); }
	}
}
