/*
 * Holds header adapters that hook into a column's string conversion. The exception header copies
 * its value into the converter's InvalidValue when the converter is a
 * StringConverterFormatSerializable, and it keeps that value in sync on later changes. The
 * exception-text header writes its string as the NaN symbol of the column's editable number
 * format. Each of these has a Scheme that saves the value and editability and rebuilds the header
 * for a given column. DataHeaderAdapterConverter pairs a column with a value converter and, at
 * construction, builds a combined string converter and a converted value vector.
 */
namespace PelsaVan.Data {
	using System;
	using System.Linq.Expressions;
	using System.ComponentModel;

	using PelsaVan;
	using PelsaVan.Text;
	using PelsaVan.Numerics;
	using PelsaVan.ComponentModel;
	using PelsaVan.Collections.Generic;

	/// <summary>
	/// 値の変化に合わせて変化することが可能な数値を文字列に変換できる状態にあるものを対象にしたときエラーが起こったとき "例外" という旨のヘッダを表示します。
	/// <para>ドロップダウンリストにその旨の文字列が追加されてStringConverterを経由すると例外を投げます。</para>
	/// </summary>
	public class DataHeaderAdapterException<T> : DataHeaderAdapter<T> {

		protected DataHeaderAdapterException (DataColumnCore<T> column, T value, bool editable) 
			: base (DataHead.Keys.Exception, column, value, editable) {
		}

		/// <summary>
		/// When the column's converter is not a StringConverterFormatSerializable, this does
		/// nothing. Otherwise the current value is copied first, and the ValueChanged handler
		/// copies every later one.
		/// </summary>
		internal sealed override void LinkConverter() {

			{ StringConverterFormatSerializable<T> sc = ((DataColumnCore<T>)ColumnCore).Converter as StringConverterFormatSerializable<T>;
				
				if (sc != null) {
					sc.InvalidValue = Value;
					ValueChanged += new_value => sc.InvalidValue = new_value;
				}
			}
		}

		public override DataHeaderAdapterCore.SchemeCore GetScheme() {

			// Only the value and the editability are saved, because the constructor always
			// supplies the Exception key.
			var scheme = new DataHeaderAdapterException<T>.Scheme (Value, IsEditable);
			return scheme;
		}

		/// <summary>
		/// 汎用ヘッダ記述子
		/// </summary>
		[Serializable]
		public class Scheme : DataHeaderAdapter<T>.Scheme {

			internal Scheme(T value, bool editable) : base(DataHead.Keys.Exception, value, editable) { }

			public override DataHeaderAdapterCore MakeHeader(DataColumnCore column) {
				// The cast requires a column whose element type is T; any other column fails with
				// InvalidCastException.
				var header = new DataHeaderAdapterException<T> ((DataColumnCore<T>)column, HeaderValue, HeaderEditable);
				return header;
			}
		}
	}
	
	/// <summary>
	/// 値の変化に合わせて変化することが可能な数値を文字列に変換できる状態にあるものを対象にしたときエラーが起こったとき おかしな数値を表示します。<para/>
	/// ドロップダウンリストにおかしな数値の文字列が追加されて選択し、StringConverterを経由してエラーになりうる状態のまま、値が整数のとき "NaN" の文字列になります。つまりおかしな数値を表示します。
	/// </summary>
	public class DataHeaderAdapterExceptionText<T> : DataHeaderAdapterFormat<T,string> {

		protected DataHeaderAdapterExceptionText (DataColumnCore<T> column, string value, bool editable) 
			: base (DataHead.Keys.ExceptionText, column, value, editable) { }

		protected override void SetValueFormat(NumberFormatEditable format, string value) {
			// The header's text becomes the format's NaN symbol, so NaN values are shown with this
			// text.
			format.EditableFormat.NaNSymbol = value;
		}

		public override DataHeaderAdapterCore.SchemeCore GetScheme() {

			var scheme = new DataHeaderAdapterExceptionText<T>.Scheme (Value, IsEditable);
			return scheme;
		}

		/// <summary>
		/// 汎用ヘッダ記述子
		/// </summary>
		[Serializable]
		public class Scheme : DataHeaderAdapter<string>.Scheme {

			/// <summary>
			/// The base is the string scheme because this header's value is text, while the
			/// column's element type is T.
			/// </summary>
			internal Scheme(string value, bool editable) : base(DataHead.Keys.ExceptionText, value, editable) { }

			public override DataHeaderAdapterCore MakeHeader(DataColumnCore column) {
				var header = new DataHeaderAdapterExceptionText<T> ((DataColumnCore<T>)column, HeaderValue, HeaderEditable);
				return header;
			}
		}
	}

	public class DataHeaderAdapterConverter<TConverted,T> : DataHeaderAdapterConverter<TConverted> {
		
		private readonly IValueConverter<TConverted,T> _converter;
		private readonly IValueConverter<TConverted,string> _string_converter;
		private readonly IDataVector<TConverted> _converted_values;

		public IValueConverter<TConverted,T> Converter { get { return _converter; } }

		public sealed override IValueConverter<TConverted,string> StringConverter { get { return _string_converter; } }

		protected DataHeaderAdapterConverter (DataColumnCore<T> column, IValueConverter<TConverted,T> converter) : base(column, converter.ToString()) {
			Checker.ArgumentNotNull(converter);

			_converter = converter;

			// The string converter combines this converter with the column's own converter.
			_string_converter = _converter.Combine (column.Converter);

			// The converted values are built once here: the column's values are passed through the
			// converter into a vector named after the column.
			_converted_values = Matrixs.SelectToVector (column, converter).ToDataVector (column.Name);
		}

		public sealed override IDataVector<TConverted> ConvertedValues { get { return _converted_values; } }
	}
}
