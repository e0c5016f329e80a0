/*
 * Copies another format after cloning its NumberFormatInfo, so edits through EditableFormat,
 * SetStyle or SetLength leave the source format untouched.
 */
using System;
using System.Globalization;

namespace PelsaVan.Text
{
	/// <summary>書き換えのできる数値書式。元の書式は変えずに、その写しを書き換えます。</summary>
	[Serializable]
	public class NumberFormatEditable : NumberFormat
	{
		public NumberFormatEditable(NumberFormat format)
			: base((NumberFormatInfo)format.Format.Clone(), format.Style, format.Length)
		{
		}

		/// <summary>書き換えのできる記号と桁数。<see cref="NumberFormat.Format"/> と同じものです。</summary>
		public NumberFormatInfo EditableFormat { get { return _format; } }

		public void SetStyle(ExtendedNumberStyles style)
		{
			_style = style;
		}

		public void SetLength(int length)
		{
			_length = length;
		}
	}
}
