/*
 * Holds one axis of a figure: its value range, its label and unit, its tick intervals and an
 * optional value transform, and it turns values into 0–1 positions along the axis and back. The
 * Connect methods read axis settings from a data header and then fill unfixed bounds from the
 * data. SetInvervalLabels then fills the sorted position tables for value labels and scale lines.
 * Draw and DrawLegent read those tables to paint lines, labels and colour strips, and they widen
 * the caller's clip bounds as text is placed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;

using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Numerics;
using PelsaVan.Text;

namespace PelsaVan.Drawing {
	/// <summary>
	/// ある大きさの図の内の、特定の値の範囲を示す数値軸に関する情報を保持するクラスです。
	/// </summary>
	/// <remarks>軸の種類は図ごとに固定されています。</remarks>
	[Serializable]
	public sealed partial class FigureAxi:PelsaVanCore.NonElement, IDeserializationCallback {
		/// <summary>
		/// Fixed at construction, and used by DrawLabel to choose a colour prefix and by Draw to
		/// choose which side labels go on.
		/// </summary>
		private readonly FigureScaleType _scale;
		/// <summary>
		/// この数値軸の種類を取得します。
		/// </summary>
		public FigureScaleType Scale => _scale;

		/// <summary>
		/// NaN means "not yet chosen"; SetInvervalLabels replaces NaN intervals with defaults
		/// worked out from the value span.
		/// </summary>
		private double _interval_label = Double.NaN;
		private double _interval_scale = Double.NaN;
		private double _interval_main = Double.NaN;

		/// <summary>
		/// With the default bounds of 0 and 1, ValueToRatio returns the value unchanged until a
		/// range is loaded or set.
		/// </summary>
		private double _max = 1;
		private string _label;
		private string _unit;
		private float _cross;
		private double _min;
		/// <summary>
		/// Keyed by the 0–1 position along the axis, so entries stay sorted from start to end, and
		/// a value that lands on the same position replaces the earlier one.
		/// </summary>
		private SortedList<float, string> _value_labels = new SortedList<float, string>();
		/// <summary>
		/// True marks a main division line and false a minor scale line; the drawing code picks a
		/// pen from this flag.
		/// </summary>
		private SortedList<float, bool> _scale_lines = new SortedList<float, bool>();
		private FigureAxialValueOptions _options;
		private FundamentalUnaryFunctions _calc;
		/// <summary>
		/// Delegates are not serialized; OnDeserialization rebuilds both from _calc.
		/// </summary>
		[NonSerialized]
		private Func<double, double> _calc_func;
		[NonSerialized]
		private Func<double, double> _calc_func_inv;

		/// <summary>
		/// Keeps only the bits of scale that are shared with FigureScaleType.SubTime.
		/// </summary>
		internal FigureAxi(FigureScaleType scale) {
			_scale = scale & FigureScaleType.SubTime;
		}
		public sealed override string ToString() {
			return _scale + ":" + Label + "[" + CalculationOptions + "|" + Options + "]";
		}
		/// <summary>
		/// ラベル(項目名)を取得または設定します。この値が <c>null</c> の場合はタイプ値が使われます。
		/// </summary>
		public string Label {
			// Falls back to the scale name, so the getter never returns null even when _label is
			// null; _Label exposes the raw field.
			get { return _label ?? _scale.ToString(); }
			set { _label = value; }
		}
		internal string _Label => _label;
		/// <summary>
		/// 単位を取得または設定します。この値が <c>null</c> の場合は省略されます。
		/// </summary>
		public string Unit {
			get { return _unit; }
			set { _unit = value; }
		}
		/// <summary>
		/// X軸を基準として、どのくらい広げて描画するか? を取得または設定します。
		/// </summary>
		public float Cross {
			get { return _cross; }
			set { _cross = value; }
		}
		/// <summary>
		/// 値のラベルを付ける間隔、又は単位を取得または設定します。
		/// NaN の場合は計算(対数計算ありでは倍数で、なしでは差)か、またはロードの際に指定されます。
		/// </summary>
		public double IntervalLabel {
			get { return _interval_label; }
			set { _interval_label = value; }
		}
		/// <summary>
		/// 罫線の間隔を取得または設定します。
		/// この値の計算方法は主軸の間隔と同じです。主軸よりも十分小さくなけばなりません。
		/// </summary>
		public double IntervalScale {
			get { return _interval_scale; }
			set { _interval_scale = value; }
		}
		/// <summary>
		/// 主部を区切る罫線の間隔を取得または設定します。
		/// NaN の場合は計算(対数計算ありでは倍数で、なしでは差)か、またはロードの際に指定されます。
		/// </summary>
		public double IntervalMain {
			get { return _interval_main; }
			set { _interval_main = value; }
		}
		/// <summary>
		/// 軸の最大値と最小値の差を取得します。
		/// </summary>
		public double ValueSpan => Math.Abs(MaximumValue - MinimumValue);
		/// <summary>
		/// 軸の最大値を取得または設定します。NaN を指定すると計算またはロードの際に指定されます。
		/// </summary>
		public double MaximumValue {
			get { return _max; }
			set {
				// Setting NaN clears MaximumFix, so the Connect methods may later replace the
				// bound with a header or data value; any other value sets the flag and protects
				// the bound from them.
				if(Double.IsNaN(value)) {
					_options &= ~FigureAxialValueOptions.MaximumFix;
					_max = 1;
				} else {
					_options |= FigureAxialValueOptions.MaximumFix;
					_max = value;
				}
			}
		}
		/// <summary>
		/// 軸の最小値を取得または設定します。NaN の場合は計算またはロードの際に指定されます。
		/// </summary>
		public double MinimumValue {
			get { return _min; }
			set {
				// Same rule as MaximumValue: NaN makes the bound automatic again, and anything
				// else fixes it.
				if(Double.IsNaN(value)) {
					_options &= ~FigureAxialValueOptions.MinimumFix;
					_min = 1;
				} else {
					_options |= FigureAxialValueOptions.MinimumFix;
					_min = value;
				}
			}
		}
		/// <summary>
		/// 軸の値を表すラベルの軸上の 0～1 に対する比と、文字列表記を返します。
		/// </summary>
		public IDictionary<float, string> ValueLabels => _value_labels;
		/// <summary>
		/// スケールラインの軸上の 0～1 に対する比と、主部を表すスケールラインに対する真偽を取得します。
		/// </summary>
		public IDictionary<float, bool> ScaleLines => _scale_lines;
		/// <summary>
		/// 軸ラインと値についてのオプションを取得または設定します。
		/// </summary>
		public FigureAxialValueOptions Options {
			get { return _options; }
			set { _options = value; }
		}
		/// <summary>
		/// 値の計算方法を取得または設定します。
		/// </summary>
		public FundamentalUnaryFunctions CalculationOptions {
			get { return _calc; }
			set {
				// Setting this property is the only place where both delegates are rebuilt, so
				// code that changes the calculation has to go through it.
				_calc = value;
				_calc_func = OperationInfoConverter.ToDelegate<double>(_calc);
				_calc_func_inv = OperationInfoConverter.ToInverseDelegate<double>(_calc);
			}
		}

		void IDeserializationCallback.OnDeserialization(object sender) {
			// Assigning the field to its own property runs the setter, which rebuilds the
			// non-serialized delegates after deserialization.
			CalculationOptions = _calc;
		}

		/// <summary>
		/// With DisperseValues set, the ratio snaps to whole-value steps. For example, with a span
		/// of 10, a point of 0.37 becomes Round(3.7)/10 = 0.4, so the legend shows bands instead of
		/// a smooth gradient.
		/// </summary>
		private float LegentPointToRatio(float point) {
			if((Options & FigureAxialValueOptions.DisperseValues) != 0) {
				return (float)(Math.Round(point * ValueSpan) / ValueSpan);
			} else {
				return point;
			}
		}
		/// <summary>
		/// 軸上の値を、軸上の 0～1 に対する相対位置に変換します。
		/// 相対位置は軸の方向(Opstions プロパティの ReverseValue 値)を含みます。
		/// </summary>
		public float ValueToRatio(double value) {
			// The range is mapped through the transform first, so positions are linear in the
			// transformed space. With a logarithmic delegate, a minimum of 1, a maximum of 100 and
			// a value of 10 give (1−0)/(2−0) = 0.5.
			if(_calc_func != null) {
				value = (_calc_func.Invoke(value) - _calc_func.Invoke(MinimumValue)) / (_calc_func.Invoke(MaximumValue) - _calc_func.Invoke(MinimumValue));
			} else {
				// Linear case: with min 0 and max 10, a value of 2.5 gives 0.25, and ReverseValue
				// below turns it into 0.75.
				value = (value - MinimumValue) / (MaximumValue - MinimumValue);
			}
			if((_options & FigureAxialValueOptions.ReverseValue) != 0) {
				value = 1 - value;
			}
			return (float)value;
		}

		/// <summary>
		/// 軸上の 0～1 に対する位置を、軸上の値に変換します。
		/// 位置は軸の方向(Opstions プロパティの ReverseValue 値)を含みます。
		/// </summary>
		public double RatioToValue(float ratio) {
			// Undoes the reversal before the inverse mapping, so RatioToValue(ValueToRatio(v))
			// returns v.
			if((_options & FigureAxialValueOptions.ReverseValue) != 0) {
				ratio = 1 - ratio;
			}
			if(_calc_func_inv != null) {
				// Maps the ratio into transformed space between f(min) and f(max), then applies
				// the inverse delegate to get back to a real value.
				return _calc_func_inv.Invoke(ratio * (_calc_func.Invoke(MaximumValue) - _calc_func.Invoke(MinimumValue)) + _calc_func.Invoke(MinimumValue));
			} else {
				return ratio * (MaximumValue - MinimumValue) + MinimumValue;
			}
		}

		/// <summary>
		/// Tries each supported element type in turn and takes the first that matches; if none
		/// match, it returns null, and ConnectPlot treats null as "not plot data".
		/// </summary>
		private static IEnumerable<PointF> ConvertToPlot(IEnumerable data) {
			Checker.ArgumentNotNull(data, 1);
			return (data as IEnumerable<PointF>)
				?? (data as IEnumerable<SizeF>)?.Select(DrawingExtensions.Point)
				?? (data as IEnumerable<Size>)?.Select(DrawingExtensions.Point).Select(DrawingExtensions.F)
				?? (data as IEnumerable<Indexes2>)?.Select(indexed => indexed.ToPoint()).Select(DrawingExtensions.F)
				?? (data as IEnumerable<Indexed<int>>)?.Select(indexed => indexed.ToKeyValue()).Select(pair => new PointF(pair.Key, pair.Value))
				?? (data as IEnumerable<Indexed<float>>)?.Select(indexed => indexed.ToKeyValue()).Select(pair => new PointF(pair.Key, pair.Value))
				?? (data as IEnumerable<Indexed<double>>)?.Select(indexed => indexed.ToKeyValue()).Select(pair => new PointF((float)pair.Key, (float)pair.Value))
				?? (data as IEnumerable<KeyValuePair<float, int>>)?.Select(pair => new PointF(pair.Key, pair.Value))
				?? (data as IEnumerable<KeyValuePair<float, float>>)?.Select(pair => new PointF(pair.Key, pair.Value))
				?? (data as IEnumerable<KeyValuePair<float, double>>)?.Select(pair => new PointF(pair.Key, (float)pair.Value))
				?? (data as IEnumerable<KeyValuePair<double, int>>)?.Select(pair => new PointF((float)pair.Key, pair.Value))
				?? (data as IEnumerable<KeyValuePair<double, float>>)?.Select(pair => new PointF((float)pair.Key, pair.Value))
				?? (data as IEnumerable<KeyValuePair<double, double>>)?.Select(pair => new PointF((float)pair.Key, (float)pair.Value));
		}
		/// <summary>
		/// The first call that returns a sequence wins, and the out value from that call is the one
		/// that remains. A non-null toString comes only from a data column with a converter;
		/// otherwise it stays null.
		/// </summary>
		private static IEnumerable<double> ConvertToDouble(IEnumerable data, out Func<double, string> toString) {
			return ConvertToDouble<double>(data, value => value, value => value, out toString)
				?? ConvertToDouble<float>(data, value => value, value => (float)value, out toString)
				?? ConvertToDouble<int>(data, value => value, value => (int)Math.Round(value), out toString)
				?? ConvertToDouble<long>(data, value => value, value => (long)Math.Round(value), out toString)
				?? ConvertToDouble<decimal>(data, value => (double)value, value => (decimal)value, out toString)
				?? ConvertToDouble<DateTime>(data, value => value.ToOADate(), DateTime.FromOADate, out toString)
				?? ConvertToDouble<TimeSpan>(data, value => value.TotalDays, TimeSpan.FromDays, out toString);
		}
		/// <summary>
		/// The reverse function turns an axis double back into T, so the column's own converter can
		/// format label values; DateTime and TimeSpan go through OLE Automation dates and whole
		/// days.
		/// </summary>
		private static IEnumerable<double> ConvertToDouble<T>(IEnumerable data, Func<T, double> selector, Func<double, T> reverse, out Func<double, string> toString) {
			Checker.ArgumentNotNull(data, 1);
			Checker.ArgumentNotNull(selector, 1);
			toString = null;
			var typed = data as IEnumerable<T>;
			if(typed != null) {
				var column_t = typed as Data.DataColumnCore<T>;
				if(column_t != null && reverse != null) {
					toString = value => column_t.Converter.Convert(reverse(value));
				}
				return typed.Select(selector);
			}
			return null;
		}
		/// <summary>
		/// 指定した間隔で、この値の範囲に収まる値を取得します。
		/// </summary>
		/// <param name="interval">値の間隔です。</param>
		private IEnumerable<double> IntervalValues(double interval) {
			// Gives no values for a missing, infinite or inverted range, or for a negative or NaN
			// interval.
			if(Double.IsNaN(MinimumValue) || Double.IsNaN(MaximumValue) || Double.IsNaN(interval) || Double.IsInfinity(MinimumValue) || Double.IsInfinity(MaximumValue) || MaximumValue < MinimumValue || interval < 0) {
				yield break;
			}
			//計算
			if((CalculationOptions & FundamentalUnaryFunctions.Logarithmic) != 0) {
				// This writes through the MinimumValue property, so a non-positive minimum on a
				// logarithmic axis becomes 1 and MinimumFix is set as a side effect.
				if(MinimumValue <= 0) MinimumValue = 1;
				if(MaximumValue > Double.Epsilon && interval > 1) {
					// Here the interval is a multiplier. With min 3, max 1000 and interval 10, the
					// first value is 10^Ceiling(0.477) = 10, followed by 100 and 1000.
					double value = Math.Pow(interval, Math.Ceiling(Math.Log(MinimumValue, interval)));
					while(value <= MaximumValue * 1.00001 /*丸め誤差*/) {
						yield return value;
						value *= interval;
					}
				}
			} else {
				// Here the interval is a step. With min 0.3, max 2 and interval 0.5, the first
				// value is Ceiling(0.6)*0.5 = 0.5, followed by 1.0, 1.5 and 2.0. The epsilon of
				// span/10000 keeps the last value from being dropped by floating-point drift.
				double epsilon = ValueSpan / 10000d; 
				double value = Math.Ceiling(MinimumValue / interval) * interval;
				while(value <= MaximumValue + epsilon /*丸め誤差*/) {
					yield return value;
					value += interval;
				}
			}
		}

		/*Plot選択===========*/
		internal IEnumerable<PointF> ConnectPlot(FigureAxi axiY, IEnumerable data, FigureAxialFormat foramt) {
			// Connect runs before the data bounds are taken, so header bounds that are not NaN fix
			// the range and the data minimum and maximum only fill bounds that are still
			// automatic.
			var plots = ConvertToPlot(data);
			if(plots == null) return null;
			Connect(axiY, data);
			if((Options & FigureAxialValueOptions.MaximumFix) == 0) MaximumValue = plots.Select(plot => plot.X).Max();
			if((Options & FigureAxialValueOptions.MinimumFix) == 0) MinimumValue = plots.Select(plot => plot.X).Min();
			if((axiY.Options & FigureAxialValueOptions.MaximumFix) == 0) axiY.MaximumValue = plots.Select(plot => plot.Y).Max();
			if((axiY.Options & FigureAxialValueOptions.MinimumFix) == 0) axiY.MinimumValue = plots.Select(plot => plot.Y).Min();
			// One formatter is shared by both axes, because plot data has no per-column converter.
			var value_to_string = foramt.ToStringMethod(null);
			SetInvervalLabels(value_to_string);
			axiY.SetInvervalLabels(value_to_string);
			// The result is lazy: positions are computed when enumerated, using the bounds as they
			// stand at that time.
			return plots.Select(plot => new PointF(ValueToRatio(plot.X), axiY.ValueToRatio(plot.Y)));
		}

		/*String選択===========*/
		internal IEnumerable<double> ConnectDouble(IEnumerable data, FigureAxialFormat foramt) {
			// A null result means the data is not numeric; the caller gets null and the axis is
			// left as it was.
			var values = ConvertToDouble(data, out Func<double, string> value_to_string);
			if(values == null) return null;
			Connect(data);
			// The format may wrap or replace the column converter found above.
			value_to_string = foramt.ToStringMethod(value_to_string);
			if((Options & FigureAxialValueOptions.MaximumFix) == 0) MaximumValue = values.Max();
			if((Options & FigureAxialValueOptions.MinimumFix) == 0) MinimumValue = values.Min();
			SetInvervalLabels(value_to_string);
			return values;
		}
		internal IEnumerable<string> ConnectString(IEnumerable data) {
			Connect(data);
			string[] values = data.ToStrings().ToArray();
			// Sorting uses the typed values, so labels follow their natural order and not the
			// order they appear in the data.
			var distincted = values.Distinct().OrderBy(PelsaVan.TypeInference.ReturnAs<string>).ToArray();
			// With 64 or more distinct values, no labels are written, and any old labels are not
			// cleared.
			if(distincted.Length < 64 /*見易さ*/) {
				_value_labels.Clear();
				for(int i = 0; i < distincted.Length; i++) {
					// Places n labels at (i+1)/(n+2). For example, n = 3 gives 0.2, 0.4 and 0.6,
					// leaving a margin at the start of the axis.
					_value_labels[(float)(i + 1) / (distincted.Length + 2)] = distincted[i];
				}
			}
			return values;
		}

		/*ロード系===========*/
		private void Connect(IEnumerable data) {
			Checker.ArgumentNotNull(data, 1);
			var head = data as Data.IDataHead;
			if(head != null) {
				// An explicitly set label is kept; the header label is only used when none was
				// set.
				Label = _label ?? TypeInference.Cash(head.GetHeaderValue(Data.DataHead.Keys.Label)).IfNotNull(label => label.ToSeparatedWords());
				Unit = Unit ?? head.GetHeaderValue(Data.DataHead.Keys.Unit);
				// A missing header value becomes NaN, which resets an automatic bound to 1 through
				// the property setter.
				if((Options & FigureAxialValueOptions.MaximumFix) == 0)
					MaximumValue = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialMaximumValue) ?? "", Double.NaN);
				if((Options & FigureAxialValueOptions.MinimumFix) == 0)
					MinimumValue = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialMinimumValue) ?? "", Double.NaN);
				// The current value is the fallback, so a missing header key leaves each interval
				// unchanged.
				IntervalLabel = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialIntervalLabel) ?? "", IntervalLabel);
				IntervalScale = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialIntervalScale) ?? "", IntervalScale);
				IntervalMain = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialIntervalMain) ?? "", IntervalMain);
				Cross = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialCross) ?? "", Cross);
				Options = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialOptions) ?? "", Options);
			}
		}
		private void Connect(FigureAxi axiY, IEnumerable data) {
			Checker.ArgumentNotNull(axiY, 1);
			Checker.ArgumentNotNull(data, 1);
			string label = null;
			string unit = null;
			string opt = null;
			// NaN components mark values the header did not provide; each X or Y part is applied
			// to its own axis only when it is present.
			var empty = new PointF(Single.NaN, Single.NaN);
			var max = empty;
			var min = empty;
			var label_i = empty;
			var label_s = empty;
			var label_m = empty;
			var cross = empty;
			var head = data as Data.IDataHead;
			if(head != null) {
				label = TypeInference.Cash(head.GetHeaderValue(Data.DataHead.Keys.Label)).IfNotNull(head_label => head_label.ToSeparatedWords());
				unit = head.GetHeaderValue(Data.DataHead.Keys.Unit);
				max = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialMaximumValue) ?? "", empty);
				min = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialMinimumValue) ?? "", empty);
				label_i = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialIntervalLabel) ?? "", empty);
				label_s = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialIntervalScale) ?? "", empty);
				label_m = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialIntervalMain) ?? "", empty);
				cross = OperationInfoConverter.To(head.GetHeaderValue(Data.DataHead.Keys.AxialCross) ?? "", empty);
				opt = head.GetHeaderValue(Data.DataHead.Keys.AxialOptions) ?? "";
			}
			//X/Y
			if(label != null) {
				// The header label is appended to the current label, or used alone when no label
				// was set.
				Label = _label + label + " X";
				axiY.Label = axiY._label + label + " Y";
			}
			// Both axes take the same header unit, and only when they have no unit of their own.
			Unit = Unit ?? unit;//単位は同じ
			axiY.Unit = axiY.Unit ?? unit;
			//オプション
			if((Options & FigureAxialValueOptions.MaximumFix) == 0 && !Single.IsNaN(max.X)) MaximumValue = max.X;
			if((axiY.Options & FigureAxialValueOptions.MaximumFix) == 0 && !Single.IsNaN(max.Y)) axiY.MaximumValue = max.Y;
			if((Options & FigureAxialValueOptions.MinimumFix) == 0 && !Single.IsNaN(min.X)) MinimumValue = min.X;
			if((axiY.Options & FigureAxialValueOptions.MinimumFix) == 0 && !Single.IsNaN(min.Y)) axiY.MinimumValue = min.Y;
			if(!Single.IsNaN(label_i.X)) IntervalLabel = label_i.X;
			if(!Single.IsNaN(label_i.Y)) axiY.IntervalLabel = label_i.Y;
			if(!Single.IsNaN(label_s.X)) IntervalScale = label_s.X;
			if(!Single.IsNaN(label_s.Y)) axiY.IntervalScale = label_s.Y;
			if(!Single.IsNaN(label_m.X)) IntervalMain = label_m.X;
			if(!Single.IsNaN(label_m.Y)) axiY.IntervalMain = label_m.Y;
			if(!Single.IsNaN(cross.X)) Cross = cross.X;
			if(!Single.IsNaN(cross.Y)) axiY.Cross = cross.Y;
			// The same option string is parsed onto each axis, using that axis's current options
			// as the fallback.
			Options = OperationInfoConverter.To(opt, Options);
			axiY.Options = OperationInfoConverter.To(opt, axiY.Options);
		}

		/*ここから計算===========*/
		/// <summary>
		/// スケールラインの表示位置を設定します。
		/// </summary>
		/// <param name="toString">数値を文字列に変換するデリゲートです。</param>
		public void SetInvervalLabels(Func<double, string> toString) {
			// ManualScale turns off automatic tick placement completely, so the position tables
			// are left as the caller filled them.
			if((Options & FigureAxialValueOptions.ManualScale) == 0) {
				// DefaultInterval is the next power of ten at or above the span. A span of 37
				// gives 100, so labels and main lines come every 10 and minor lines every 5.
				if(Double.IsNaN(IntervalLabel)) IntervalLabel = DefaultInterval() / 10;
				if(Double.IsNaN(IntervalMain)) IntervalMain = DefaultInterval() / 10;
				if(Double.IsNaN(IntervalScale)) IntervalScale = DefaultInterval() / 20;
				// Existing entries are not cleared; new positions are added to or overwrite the
				// tables.
				foreach(double value in IntervalValues(IntervalLabel)) {
					ValueLabels[ValueToRatio(value)] = toString(value);
				}
				foreach(double value in IntervalValues(IntervalScale)) {
					ScaleLines[ValueToRatio(value)] = false;
				}
				// Main lines are written after minor lines, so at a shared position the entry ends
				// up true and is drawn with the main pen.
				foreach(double value in IntervalValues(IntervalMain)) {
					ScaleLines[ValueToRatio(value)] = true;
				}
			}
		}
		private double DefaultInterval() {
			// For example, a span of 0.3 gives Log10 = −0.52, rounded up to 0, and so an interval
			// of 1.
			return Math.Pow(10, Math.Ceiling(Math.Log10(this.ValueSpan)));
		}

		/*描画系===========*/
		/// <summary>
		/// 軸を凡例として描画します。
		/// </summary>
		public void DrawLegent(MetaImageBuilder meta, FigureAxialFormat format, PointF start, PointF end, ref float bottom, ref float right, float height, ColoringMethod coloring, bool subValueAxi) {
			// An axis counts as vertical when its vertical extent is at least its horizontal one;
			// a vertical strip is rotated by 270 degrees.
			bool altitude = Math.Abs(start.X - end.X) <= Math.Abs(start.Y - end.Y);
			float width = Math.Max(Math.Abs(start.X - end.X), Math.Abs(start.Y - end.Y));
			var size = new SizeF(width, height);
			RotateFlipType rotation;
			if(altitude) {
				rotation = RotateFlipType.Rotate270FlipNone;
				// Moves the axis line past the colour strip, so the labels drawn later do not
				// cover it.
				start = start.Add(height, 0);
				end = end.Add(height, 0);
			} else {
				rotation = RotateFlipType.RotateNoneFlipNone;
				start = start.Add(0, height);
				end = end.Add(0, height);
			}
			// A one-pixel-high bitmap, one column per unit of length, stretched to the strip's
			// size; each column's colour comes from its position along the strip.
			var bmp = new BitmapBuilder((int)width, 1);
			// A sub value axis feeds the ratio into the second colour argument and passes NaN for
			// the first; otherwise the roles are swapped.
			if(subValueAxi) {
				bmp.Filter((int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb) => {
					coloring(Single.NaN, LegentPointToRatio(xx / width), out aa, out rr, out gg, out bb);
				});
			} else {
				bmp.Filter((int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb) => {
					coloring(LegentPointToRatio(xx / width), Single.NaN, out aa, out rr, out gg, out bb);
				});
			}
			meta.Graphics.DrawImage(bmp.Bitmap, start.X, start.Y, size, TextAlignment.CenterMiddle, rotation);
			DrawLabel(meta, format, start, end, ref bottom, ref right, altitude);
		}

		/// <summary>
		/// 軸を任意の位置に描画します。
		/// </summary>
		/// <param name="meta">描画先です。</param>
		/// <param name="format">描画する時の書式です。</param>
		/// <param name="start">軸の始点です。</param>
		/// <param name="end">軸の終点です。</param>
		/// <param name="bottom">現在の描画範囲の右下端です。クリップに使われます。</param>
		/// <param name="right">現在の描画範囲の右下端です。クリップに使われます。</param>
		/// <param name="otherAxisVector">他の軸、つまり平行な軸、に移行する方向です。</param>
		public void Draw(MetaImageBuilder meta, FigureAxialFormat format, PointF start, PointF end, ref float bottom, ref float right, params PointF[] otherAxisVector) {
			DrawAxi(meta, format, start, end, otherAxisVector);
			DrawLabel(meta, format, start, end, ref bottom, ref right, (Scale & FigureScaleType.Sub) != 0);
		}
		private void DrawAxi(MetaImageBuilder meta, FigureAxialFormat format, PointF start, PointF end, params PointF[] otherAxisVector) {
			Checker.ArgumentNotNull(meta, 1);
			Checker.ArgumentNotNull(format, 1);
			Checker.ArgumentNotNull(otherAxisVector, 1);
			Checker.ArgumentTrue(start.IsValid(), 1);
			Checker.ArgumentTrue(end.IsValid(), 1);
			var g = meta.Graphics;
			if((format.Options & FigureAxialFormatOptions.NoScaleLine) == 0) {
				// ScaleLines is sorted, so SkipWhile and TakeWhile together keep only positions in
				// [0, 1] with a small tolerance, and stop at the first one past the end.
				foreach(var main in ScaleLines.Where(item => !Single.IsNaN(item.Key)).SkipWhile(item => item.Key < -0.00001).TakeWhile(item => item.Key <= 1.00001)) {
					var sub_start = start.ToWard(end, main.Key);
					// Each vector gives a line from the tick position across to a parallel axis;
					// ends with invalid coordinates are skipped.
					foreach(var sub_end in otherAxisVector.Select(vec => sub_start.Add(vec)).Where(sub_end => sub_end.IsValid())) {
						g.DrawLine(main.Value ? format.Line : format.ScaleLine, sub_start, sub_end);
					}
				}
			}
			// The axis itself is drawn last, on top of its scale lines.
			g.DrawLine(format.Line, start, end);
		}
		private void DrawLabel(MetaImageBuilder meta, FigureAxialFormat format, PointF start, PointF end, ref float bottom, ref float right, bool otherSide) {
			Checker.ArgumentNotNull(meta, 1);
			Checker.ArgumentNotNull(format, 1);
			Checker.ArgumentTrue(start.IsValid(), 1);
			Checker.ArgumentTrue(end.IsValid(), 1);
			var vertical = Math.Abs(start.X - end.X) <= Math.Abs(start.Y - end.Y);
			//配置を決める。
			if((format.Options & FigureAxialFormatOptions.ManualAlignment) == 0) {
				// Unless the format asks for manual alignment, labels go on the left or right of
				// vertical axes and below or above horizontal ones, with otherSide choosing the
				// second option. This overwrites the format's styles.
				format.LabelStyle.Alignment = vertical ? (otherSide ? TextAlignment.RightTop : TextAlignment.LeftTop) : (otherSide ? TextAlignment.BottomRight : TextAlignment.TopRight);
				format.LabelStyle.Rotation = vertical ? RotateFlipType.Rotate270FlipNone : RotateFlipType.RotateNoneFlipNone;
				format.ValueStyle.Alignment = format.LabelStyle.Alignment;
				format.ValueStyle.Rotation = vertical ? RotateFlipType.RotateNoneFlipNone : RotateFlipType.Rotate270FlipNone;
			}
			//ラベルの描画、クリップ矩形の修正
			bool values_only_right = format.LabelStyle.Alignment.Horizontal() == TextAlignment.RightTop || format.LabelStyle.Alignment.Vertical() == TextAlignment.BottomRight;
			var left = Math.Min(start.X, end.X);
			var top = Math.Min(start.Y, end.Y);
			// right and bottom only grow, so the caller can keep adding axes and collect the
			// overall extent.
			right = Math.Max(right, Math.Max(start.X, end.X));
			bottom = Math.Max(bottom, Math.Max(start.Y, end.Y));
			/*座標値*/
			if((format.Options & FigureAxialFormatOptions.NoValueLabel) == 0) {
				// Same sorted range filter as for the scale lines; labels with a null text are
				// skipped.
				foreach(var element in ValueLabels.Where(item => !Single.IsNaN(item.Key) && item.Value != null).SkipWhile(item => item.Key < -0.00001).TakeWhile(item => item.Key <= 1.00001)) {
					DrowString(meta, element.Value, start.ToWard(end, element.Key), format.ValueStyle, ref left, ref right, ref top, ref bottom);
				}
			}
			/*名称・単位*/
			string s = null;
			if((format.Options & FigureAxialFormatOptions.NoLabel) == 0) s = _label;
			if(Scale == FigureScaleType.LineColor || Scale == FigureScaleType.LineSubColor || Scale == FigureScaleType.PlotColor || Scale == FigureScaleType.PlotSubColor) s = Scale + " : " + s;
			if((format.Options & FigureAxialFormatOptions.NoUnitLabel) == 0 && Unit != null) {
				var u = "[" + Unit + "]";
				// With no title, the unit is drawn alone just past the end of the axis; otherwise
				// it is added to the title.
				if(s == null) {
					end.ToWardLength(start, -format.ValueStyle.Height);
					DrowString(meta, u, end.ToWardLength(start, -format.ValueStyle.Height), format.ValueStyle, ref left, ref right, ref top, ref bottom);
				} else {
					s = s + " " + u;
				}
			}
			//文字列
			if(s != null) {
				if(vertical) {
					// Pushes the title out by LabelOffset beyond the space already used by the
					// value labels.
					left -= format.LabelOffset;
					right += format.LabelOffset;
				} else {
					top -= format.LabelOffset;
					bottom += format.LabelOffset;
				}
				// The title is centred along the axis and placed at the outer edge reached so far.
				var edge = start.ToWard(end, 0.5f);
				if(vertical) {
					edge = edge.X(values_only_right ? right : left);
				} else {
					edge = edge.Y(values_only_right ? top : bottom);
				}
				DrowString(meta, s, edge, format.LabelStyle, ref left, ref right, ref top, ref bottom);
			}
		}
		/// <summary>
		/// Draws the text and grows all four bounds to cover its measured box, so text drawn later
		/// is placed outside it.
		/// </summary>
		private static void DrowString(MetaImageBuilder meta, string s, PointF location, TextDrawingStyle style, ref float left, ref float right, ref float top, ref float bottom) {
			meta.Graphics.DrawString(s, location.X, location.Y, style);
			var rect = meta.Graphics.DrowStringRange(s, location.X, location.Y, style);
			left = Math.Min(left, rect.Left);
			top = Math.Min(top, rect.Top);
			right = Math.Max(right, rect.Right);
			bottom = Math.Max(bottom, rect.Bottom);
		}
	}
}
