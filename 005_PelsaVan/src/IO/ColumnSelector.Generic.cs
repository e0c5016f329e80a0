/*
 * Gives typed access to one column of a string record. ToValue reads the column's text through
 * ExtractValue and converts it to T, using the default when the text is null. FromValue formats a
 * T and stores it at Index when the record is long enough. The Select overloads register derived
 * columns with RecordSelector.AddSelector; their getters re-read the source columns on each call,
 * and their optional setters push a derived value back through reverse functions. ChangeDefault
 * gives a wrapper that converts the same way but with another default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Data;
using PelsaVan.Text;

namespace PelsaVan.IO
{
	public class ColumnSelector<T> : ColumnSelector
	{
		/// <summary>
		/// Returned by ToValueCore whenever the column's text is null.
		/// </summary>
		readonly	T _default;

		internal	ColumnSelector(int index, IDataHead head, RecordSelector owner, T @default) : base(index, head, owner)
		{
			this._default = @default;
		}

		public		T			Default
			{get{return	_default;}}



		internal	sealed	override	object		ToValueBase(IEnumerable<string> record)
		{
			return	ToValue(record);
		}
		internal	sealed	override	string		FromValueBase(object value, IList<string> record)
		{
			// A value that is not a T, null included, gives null and leaves the record untouched.
			return	value is T ? FromValue((T)value, record) : null;
		}
		internal	sealed	override	string		ExtractValuePlus(IEnumerable<string> record)
		{
			// When no text is present, ToValue yields the default, which is then formatted with a
			// null record so nothing is written back.
			string	val	= ExtractValue(record) ?? FromValue(ToValue(record), null);
			return	val;
		}


		public		T			ToValue(IEnumerable<string> record)
		{
			T	value	= ToValueCore(record, Default);
			return	value;
		}

		public		string		FromValue(T value, IList<string> record)
		{
			string	txt	= FromValueCore(value, record);

			// Without a record, or with Index past its end (Index 3 on a three-item record), the
			// text is only returned, not stored.
			if(!(record == null || Index >= record.Count))
				record[Index]	= txt;

			return	txt;
		}



		protected	virtual		T			ToValueCore(IEnumerable<string> record, T @default)
		{
			string	text	= ExtractValue(record);
			if(text == null)
				return	@default;

			T	val	= OperationInfoConverter.To(text, @default, (NumberFormat)null);
			return	val;
		}

		protected	virtual		string		FromValueCore(T value, IList<string> record)
		{
			string	txt	= OperationInfoConverter.ToString(value, OperationInfo.OutputFormat(typeof(T)));
			return	txt;
		}




		public		ColumnSelector<T>		ChangeDefault(T @default)
		{
			// An equal default returns this selector itself; otherwise the wrapper shares this
			// selector's Index, head and RecordSelector.
			return !Object.Equals(Default, @default) ? new DefaultWrap(this, @default) : this;
		}

		public		ColumnSelector<TResult>	Select<TResult>(Func<T, TResult> selector, IDataHead head=null, TResult @default=default(TResult), Func<TResult, T> selectorReverse=null)
		{
			Checker.ArgumentNotNull(selector, 1);



			// Without a head, one is built from this column and the new default. The setter is
			// null unless selectorReverse is given.
			ColumnSelector<TResult>	ret	= RecordSelector.AddSelector(head??this.ToDataValue(@default),
											rec => selector(ToValue(rec)),
											@default,
											MakeSetter(@default, this, this, this, selectorReverse, null, null));

			return	ret;
		}

		public		ColumnSelector<TResult>	Select<T2, TResult>(ColumnSelector<T2> other, Func<T, T2, TResult> selector, IDataHead head=null, TResult @default=default(TResult), Func<TResult, T> selectorReverse=null, Func<TResult, T2> selectorReverse2=null)
		{
			Checker.ArgumentNotNull(other, 1);
			Checker.ArgumentNotNull(selector, 1);



			ColumnSelector<TResult>	ret	= RecordSelector.AddSelector(head??this.ToDataValue(@default),
											rec => selector(ToValue(rec), other.ToValue(rec)),
											@default,
											MakeSetter(@default, this, other, this, selectorReverse, selectorReverse2, null));

			return	ret;
		}

		public		ColumnSelector<TResult>	Select<T2, T3, TResult>(ColumnSelector<T2> other2, ColumnSelector<T3> other3, Func<T, T2, T3, TResult> selector, IDataHead head=null, TResult @default=default(TResult), Func<TResult, T> selectorReverse=null, Func<TResult, T2> selectorReverse2=null, Func<TResult, T3> selectorReverse3=null)
		{
			Checker.ArgumentNotNull(other2, 1);
			Checker.ArgumentNotNull(other3, 1);
			Checker.ArgumentNotNull(selector, 1);



			ColumnSelector<TResult>	ret	= RecordSelector.AddSelector(head??this.ToDataValue(@default),
											rec => selector(ToValue(rec), other2.ToValue(rec), other3.ToValue(rec)),
											@default,
											MakeSetter(@default, this, other2, other3, selectorReverse, selectorReverse2, selectorReverse3));

			return	ret;
		}


		static		Func<TResult, IList<string>, string>	MakeSetter<TResult, T1, T2, T3>(TResult @default, ColumnSelector<T1> selector1, ColumnSelector<T2> selector2, ColumnSelector<T3> selector3, Func<TResult, T1> selectorReverse1, Func<TResult, T2> selectorReverse2, Func<TResult, T3> selectorReverse3)
		{
			// With no reverse function at all, the derived column gets no setter.
			if(selectorReverse1 == null && selectorReverse2 == null && selectorReverse3 == null)	return null;

			// Each given reverse function writes its part of the derived value into its own source
			// column of rec. The one-source Select passes this for the unused slots with null
			// reverse functions, so those never run.
			return	(v, rec)	=>
						{
							if(selectorReverse1 != null)	selector1.FromValue(selectorReverse1(v), rec);
							if(selectorReverse2 != null)	selector2.FromValue(selectorReverse2(v), rec);
							if(selectorReverse3 != null)	selector3.FromValue(selectorReverse3(v), rec);
							return	null;
						};
		}




		public		TextTableCore	ToTextTable(IEnumerable<T> data, ColumnHeaderFormat format)
		{
			TextTableSelectors<T>	table	= new TextTableSelectors<T>(format, data, this);
			return	table;
		}








		/// <summary>
		/// Reuses the wrapped selector's conversion and formatting and replaces only the default.
		/// </summary>
		class DefaultWrap : ColumnSelector<T>
		{
			readonly ColumnSelector<T> _base;

			internal DefaultWrap(ColumnSelector<T> @base, T @default) : base(@base.Index, @base, @base.RecordSelector, @default)
			{
				Checker.ArgumentNotNull(@base, 1);

				this._base		= @base;
			}



			protected	sealed	override	T		ToValueCore(IEnumerable<string> record, T @default)
			{
				// The wrapper's default, not the wrapped one's, is passed down, so null text
				// yields the new default.
				T		val	= _base.ToValueCore(record, @default);
				return	val;
			}

			protected	sealed	override	string	FromValueCore(T value, IList<string> record)
			{
				// The wrapped FromValue already stores the text at the shared Index; the outer
				// FromValue then stores the same text again.
				return	_base.FromValue(value, record);
			}
		}
	}
}
