/*
 * Turns column data into a drawn figure on a MetaImageBuilder, leaving the data layer itself to a
 * subclass's DrawCore. The Draw overloads bring tables, nested sequences, positional columns or
 * scale-keyed pairs to one FigureScaleItemList of columns. Connection runs each column through the
 * axis for its scale into numbers, strings or ratio points and hands them out row by row.
 * DrawItems calls DrawCore, then draws the frame, axes, legends and title, threading bottom and
 * right by ref so each part lands beyond the one before. All of this reads the shared _axis list,
 * the _valid_set built from it in Initialize, and _format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using PelsaVan;
using PelsaVan.Data;
using PelsaVan.Text;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// KnownType names GetKnownTypes below, so a data contract serializer accepts the subclass it
    /// yields wherever a FigureMaker is declared.
    /// </summary>
    [Serializable]
    [KnownType("GetKnownTypes")]
    public abstract class FigureMaker : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IDeserializationCallback, IDisposable
    {
        /// <summary>
        /// Maps each scale type to the kind of data held for it (double, string or PointF) and
        /// keeps the converted columns in three stores keyed by scale; the record methods rebuild
        /// rows from these columns by position.
        /// </summary>
        protected sealed class Connection : FigureScaleItemList<Type>
        {
            private readonly FigureMaker _owner;
            /// <summary>
            /// Numeric columns; a key stays here even if a plot later retypes it as PointF.
            /// </summary>
            private readonly FigureScaleItemList<IEnumerable<double>> _values = new FigureScaleItemList<IEnumerable<double>>();
            private readonly FigureScaleItemList<IEnumerable<string>> _texts = new FigureScaleItemList<IEnumerable<string>>();
            private readonly FigureScaleItemList<IEnumerable<PointF>> _plots = new FigureScaleItemList<IEnumerable<PointF>>();
            /// <summary>
            /// The X/Y ratio points built from numeric X and Y columns, or null when no such pair
            /// was built; the GetXYPlots methods use it.
            /// </summary>
            private readonly IEnumerable<PointF> _points;

            internal Connection(FigureMaker owner, FigureScaleItemList<IEnumerable> columnList)
                : base()
            {
                _owner = owner;
                // Each column tries a numeric conversion first and a string conversion only when
                // that returns null, so a column both could read ends up numeric; a column that
                // gives neither gets no type entry and is ignored later.
                foreach (var pair in columnList.OriginalPairs())
                {
                    var value = owner.AxiValid.Get(pair.Key).ConnectDouble(pair.Value, owner.Format.IsAxiValid.Get(pair.Key));
                    if (value != null)
                    {
                        _values[pair.Key] = value;
                        this[pair.Key] = typeof(double);
                        continue;
                    }
                    var text = owner.AxiValid.Get(pair.Key).ConnectString(pair.Value);
                    if (text != null)
                    {
                        _texts[pair.Key] = text;
                        this[pair.Key] = typeof(string);
                    }
                }
                // The second pass pairs each X-like scale with its Y partner, and PlotSize with
                // PlotSubSize, so the X axis can turn the raw column straight into points; every
                // other key maps to null.
                foreach (var pair in columnList.OriginalPairs().Select(pair =>
                        {
                            switch (pair.Key)
                            {
                                case FigureScaleType.X: return Tuple.Create(pair.Value, pair.Key, FigureScaleType.Y);
                                case FigureScaleType.LineStartX: return Tuple.Create(pair.Value, pair.Key, FigureScaleType.LineStartY);
                                case FigureScaleType.LineEndX: return Tuple.Create(pair.Value, pair.Key, FigureScaleType.LineEndY);
                                case FigureScaleType.LineSubStartX: return Tuple.Create(pair.Value, pair.Key, FigureScaleType.LineSubStartY);
                                case FigureScaleType.LineSubEndX: return Tuple.Create(pair.Value, pair.Key, FigureScaleType.LineSubEndY);
                                case FigureScaleType.PlotSize: return Tuple.Create(pair.Value, pair.Key, FigureScaleType.PlotSubSize);
                            }
                            return (Tuple<IEnumerable, FigureScaleType, FigureScaleType>)null;
                        }).Where())
                {
                    // The format option passed is the Axi entry for the X key, else the one for
                    // the Y key, else IsAxiValid for the X key.
                    var plot = owner.AxiValid.Get(pair.Item2).ConnectPlot(owner.AxiValid.Get(pair.Item3), pair.Item1, owner.Format.Axi[pair.Item2] ?? owner.Format.Axi[pair.Item3] ?? owner.Format.IsAxiValid.Get(pair.Item2));
                    if (plot != null)
                    {
                        // A directly built plot marks the X key as PointF, and SetPlots below then
                        // skips that pair because _plots already holds the key.
                        _plots[pair.Item2] = plot;
                        this[pair.Item2] = typeof(PointF);
                    }
                }
                // These calls run after both passes so direct plots take precedence; only the X/Y
                // result is kept as _points, while the others only fill _plots.
                _points = SetPlots(owner, _values, _plots, FigureScaleType.X, FigureScaleType.Y);
                SetPlots(owner, _values, _plots, FigureScaleType.LineStartX, FigureScaleType.LineStartY);
                SetPlots(owner, _values, _plots, FigureScaleType.LineEndX, FigureScaleType.LineEndY);
                SetPlots(owner, _values, _plots, FigureScaleType.PlotSize, FigureScaleType.PlotSubSize);
            }

            /// <summary>
            /// Builds ratio points by zipping two numeric columns through their axes and stores the
            /// same sequence under both keys; it returns null when the X key already has a plot or
            /// either column is absent.
            /// </summary>
            private static IEnumerable<PointF> SetPlots(FigureMaker owner,
                FigureScaleItemList<IEnumerable<double>> values,
                FigureScaleItemList<IEnumerable<PointF>> plots,
                FigureScaleType xAxi, FigureScaleType yAxi)
            {
                var xx = values.ElementAtOrDefault(xAxi);
                var yy = values.ElementAtOrDefault(yAxi);
                if (plots.ContainsKey(xAxi) || xx == null || yy == null)
                    return null;
                var axi_x = owner.AxiValid.Get(xAxi);
                var axi_y = owner.AxiValid.Get(yAxi);
                // Zip is deferred, so ValueToRatio runs when the points are enumerated, using the
                // axes as they stand then; the count is that of the shorter column, so 3 X values
                // and 2 Y values give 2 points.
                var cordinate = xx.Zip(yy, (i, j) => new PointF(axi_x.ValueToRatio(i), axi_y.ValueToRatio(j)));
                plots[xAxi] = cordinate;
                plots[yAxi] = cordinate;
                // A Y key that already carries the Sub flag ends the chain here; otherwise the
                // fallback asks for the Sub variants of both keys only when no sequence is in
                // hand.
                if ((yAxi & FigureScaleType.Sub) != 0)
                    return cordinate;
                return cordinate ?? SetPlots(owner, values, plots,
                    xAxi | FigureScaleType.Sub,
                    yAxi | FigureScaleType.Sub);
            }

            private IEnumerable<IEnumerable<KeyValuePair<FigureScaleType, double>>> Values()
            {
                return FinalizeValues(_values);
            }

            private IEnumerable<IEnumerable<KeyValuePair<FigureScaleType, string>>> Texts()
            {
                return FinalizeValues(_texts);
            }

            private IEnumerable<IEnumerable<KeyValuePair<FigureScaleType, PointF>>> Plots()
            {
                return FinalizeValues(_plots);
            }

            /// <summary>
            /// Keeps the columns whose key is typed as string exactly when TItem is string; the
            /// comparison groups as (Value == string) == (TItem is string). So texts get the
            /// string-typed keys, and values and plots get every other typed key. Each column is
            /// tagged with its key by ZipKey and the array is combined with Zip into rows of
            /// key/value pairs; null means no column qualified, which every caller treats as having
            /// no data of that kind.
            /// </summary>
            private IEnumerable<IEnumerable<KeyValuePair<FigureScaleType, TItem>>> FinalizeValues<TItem>(
                FigureScaleItemList<IEnumerable<TItem>> dict)
            {
                var result = dict
                    .Where(pair => pair.Value != null &&
                        this.Where(type_pair => type_pair.Value == typeof(string) == (typeof(TItem) == typeof(string)))
                            .Select(type_pair => type_pair.Key)
                            .Contains(pair.Key))
                    .Select(pair => pair.Value.ZipKey(item => pair.Key))
                    .ToArray();
                if (result.Length == 0)
                    return null;
                return result.Zip();
            }

            /// <summary>
            /// The same value_list and text_list objects are refilled for every row, so a selector
            /// must copy what it needs before the next row overwrites them. Set only writes keys
            /// present in the row.
            /// </summary>
            public IEnumerable<T> GetRecords<T>(Func<FigureScaleValueList, FigureScaleItemList<string>, T> selector)
            {
                var texts_set = Texts();
                var values_set = Values();
                var text_list = new FigureScaleItemList<string>();
                // When either kind is missing this falls back to the values-only overload with an
                // empty text list, so text columns with no numeric column yield no records at all.
                if (texts_set == null || values_set == null)
                    return GetRecords((values) => selector(values, text_list));
                var value_list = new FigureScaleValueList(this._owner);
                // Rows pair up by position and stop at the shorter of the two row sequences.
                return values_set.Zip(texts_set, (values, texts) =>
                {
                    values.Eval(value_list.Set);
                    texts.Eval(text_list.Set);
                    return selector(value_list, text_list);
                });
            }

            public IEnumerable<T> GetRecords<T>(Func<FigureScaleValueList, T> selector)
            {
                var values_set = Values();
                // No numeric column gives an empty result rather than null.
                if (values_set == null)
                    return Enumerable.Empty<T>();
                var value_list = new FigureScaleValueList(this._owner);
                return values_set.Select((values) =>
                {
                    values.Eval(value_list.Set);
                    return selector(value_list);
                });
            }

            public IEnumerable<T> GetPlotRecords<T>(
                Func<FigureScaleRatioPlotList, FigureScaleValueList, FigureScaleItemList<string>, T> selector)
            {
                var plots_set = Plots();
                var values_set = Values();
                var texts_set = Texts();
                var text_list = new FigureScaleItemList<string>();
                // Without text or plot rows this drops the texts and passes an empty text list
                // through the two-argument overload.
                if (texts_set == null || plots_set == null)
                    return GetPlotRecords((plots, values) => selector(plots, values, text_list));
                var plot_list = new FigureScaleRatioPlotList();
                var value_list = new FigureScaleValueList(this._owner);
                // Without numeric rows the selector still gets value_list, which then stays empty.
                if (values_set == null)
                    return plots_set.Zip(texts_set, (plots, texts) =>
                    {
                        plots.Eval(plot_list.Set);
                        texts.Eval(text_list.Set);
                        return selector(plot_list, value_list, text_list);
                    });
                return plots_set.Zip(values_set, texts_set, (plots, values, texts) =>
                {
                    plots.Eval(plot_list.Set);
                    values.Eval(value_list.Set);
                    texts.Eval(text_list.Set);
                    return selector(plot_list, value_list, text_list);
                });
            }

            public IEnumerable<T> GetPlotRecords<T>(
                Func<FigureScaleRatioPlotList, FigureScaleValueList, T> selector)
            {
                var plots_set = Plots();
                var values_set = Values();
                var value_list = new FigureScaleValueList(this._owner);
                // If either kind is missing, the selector gets plots only, with a value list that
                // is never filled.
                if (plots_set == null || values_set == null)
                    return GetPlotRecords((plots) => selector(plots, value_list));
                var plot_list = new FigureScaleRatioPlotList();
                return plots_set.Zip(values_set, (plots, values) =>
                {
                    plots.Eval(plot_list.Set);
                    values.Eval(value_list.Set);
                    return selector(plot_list, value_list);
                });
            }

            public IEnumerable<T> GetPlotRecords<T>(
                Func<FigureScaleRatioPlotList, T> selector)
            {
                var plots_set = Plots();
                if (plots_set == null)
                    return Enumerable.Empty<T>();
                var plot_list = new FigureScaleRatioPlotList();
                return plots_set.Select((plots) =>
                {
                    // Only this overload clears plot_list before each row; the others overwrite
                    // the keys each row carries.
                    plot_list.Clear();
                    plots.Eval(plot_list.Set);
                    return selector(plot_list);
                });
            }

            /// <summary>
            /// Pairs the X/Y point sequence with value and text rows by position rather than with
            /// the per-key plot rows.
            /// </summary>
            public IEnumerable<T> GetXYPlots<T>(
                Func<PointF, FigureScaleValueList, FigureScaleItemList<string>, T> selector)
            {
                var values_set = Values();
                var texts_set = Texts();
                var text_list = new FigureScaleItemList<string>();
                // Missing texts or points route to the overload without texts, which falls back
                // further to bare points when values are absent too.
                if (texts_set == null || this._points == null)
                    return GetXYPlots(
                        (point, values) => selector(point, values, text_list));
                var value_list = new FigureScaleValueList(this._owner);
                if (values_set == null)
                    return this._points.Zip(texts_set,
                        (point, texts) =>
                        {
                            texts.Eval(text_list.Set);
                            return selector(point, value_list, text_list);
                        });
                return this._points.Zip(values_set, texts_set,
                    (point, values, texts)=>
                    {
                        values.Eval(value_list.Set);
                        texts.Eval(text_list.Set);
                        return selector(point, value_list, text_list);
                    });
            }

            public IEnumerable<T> GetXYPlots<T>(
                Func<PointF, FigureScaleValueList, T> selector)
            {
                var values_set = Values();
                var value_list = new FigureScaleValueList(this._owner);
                if (values_set == null || this._points == null)
                    return this.GetXYPlots().Select(
                        (point) => selector(point, value_list));
                return this._points.Zip(values_set,
                    (point, values) =>
                    {
                        values.Eval(value_list.Set);
                        return selector(point, value_list);
                    });
            }

            public IEnumerable<PointF> GetXYPlots()
            {
                // Never returns null, so callers can enumerate the result directly.
                return this._points ?? Enumerable.Empty<PointF>();
            }
        }

        /// <summary>
        /// The subclass draws its data into meta and returns FigureTypes flags that tell DrawItems
        /// which legends to add.
        /// </summary>
        protected abstract FigureTypes DrawCore(MetaImageBuilder meta, Connection data);

        private static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(FigureBmpPlotMaker);
        }

        /// <summary>
        /// Title and format are assigned by reference, so both makers hold the same FigureFormat
        /// object afterwards; the axis pairs are copied into the other maker's list.
        /// </summary>
        public void StyleCopyTo(FigureMaker other)
        {
            other._title = this._title;
            other._format = this._format;
            // The pairs are materialized before Clear, so copying a maker onto itself does not
            // wipe the source before it is read.
            var all = this._axis.OriginalPairs().ToArray();
            other._axis.Clear();
            all.Eval(other._axis.Set);
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        private FigureFormat _format = new FigureFormat(GraphicsUnit.Pixel);
        public FigureFormat Format
        {
            get { return _format; }
            // Assigning null keeps the current format, so Format never becomes null through this
            // setter.
            set { _format = value ?? _format; }
        }

        /// <summary>
        /// Only the format is disposed here; subclasses extend this through the virtual override.
        /// </summary>
        public virtual void Dispose()
        {
            _format.Dispose();
        }

        /// <summary>
        /// Holds the axis for each scale; it is readonly, and StyleCopyTo refills it in place
        /// instead of replacing it.
        /// </summary>
        private readonly FigureScaleItemList<FigureAxi> _axis = new FigureScaleItemList<FigureAxi>();
        private FigureScaleItemList<FigureAxi>.ValidValueSet _valid_set;

        /// <summary>
        /// The set that Connection and the drawing methods read axes through; Initialize builds it
        /// over _axis with a factory that makes a FigureAxi from a scale type.
        /// </summary>
        public FigureScaleItemList<FigureAxi>.ValidValueSet AxiValid
        {
            get { return _valid_set; }
        }

        public FigureScaleItemList<FigureAxi>.ValueSet Axi
        {
            get { return _axis.Value; }
        }

        /// <summary>
        /// Formatter deserialization of a Serializable type does not run its constructor, so this
        /// callback rebuilds _valid_set and restores a default format.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            Initialize();
        }

        private void Initialize()
        {
            Checker.NotNull(_axis);
            _format = _format ?? new FigureFormat(GraphicsUnit.Pixel);
            _valid_set = _axis.CreateValidValueSet((type) => new FigureAxi(type));
        }

        protected FigureMaker()
        {
            Initialize();
        }

        public sealed override string ToString()
        {
            // A null title adds nothing after the slash, so the result always contains it.
            string result = this.ToTypeString() + "/" + (Title ?? String.Empty);
            return result;
        }

        public MetaImageBuilder Draw(DataTableCore table)
        {
            Checker.ArgumentNotNull(table);
            var result = Draw(table.Columns);
            return result;
        }

        public MetaImageBuilder Draw(IEnumerable<IEnumerable> dataList)
        {
            Checker.ArgumentNotNull(dataList);

            var result = Draw(dataList.ToArray());
            return result;
        }

        public MetaImageBuilder Draw(params IEnumerable[] dataList)
        {
            Checker.ArgumentNotNull(dataList);

            // A column of strings is itself an IEnumerable<IEnumerable> through covariance, since
            // string is IEnumerable; the check keeps a single text column from being split into
            // one column per string.
            if (dataList.Length == 1 && !(dataList[0] is IEnumerable<string>))
            {
                var dataSequence = dataList[0] as IEnumerable<IEnumerable>;
                if (dataSequence != null)
                    return Draw(dataSequence.ToArray());
                var dataPairs = dataList[0] as IEnumerable<KeyValuePair<FigureScaleType, IEnumerable>>;
                // A single sequence of scale-keyed pairs goes to the keyed overload instead.
                if (dataPairs != null)
                    return Draw(dataPairs.ToArray());
            }

            // Otherwise columns are placed by position or matched by label in MakeConnection.
            var result = DrawItems((meta) => DrawCore(meta, MakeConnection(dataList)));
            return result;
        }

        public MetaImageBuilder Draw(params KeyValuePair<FigureScaleType, IEnumerable>[] dataList)
        {
            Checker.ArgumentNotNull(dataList);

            // Here the scale for each column comes straight from the caller's keys, with no
            // matching by label.
            var values = new FigureScaleItemList<IEnumerable>();
            dataList.Eval(values.Set);
            var result = DrawItems((meta) => DrawCore(meta, new Connection(this, values)));
            return result;
        }

        /// <summary>
        /// Columns that are IDataHead are matched to axes with a non-blank _Label and keyed by that
        /// axis' Scale. Other columns get the scale whose enum value equals their index in values,
        /// so the first plain column takes the scale with value 0.
        /// </summary>
        private Connection MakeConnection(IEnumerable<IEnumerable> dataList)
        {
            var values = dataList.Where().ToArray();
            // Only the IDataHead columns take part in the search by label.
            var data_list = values.Select((data) => data as IDataHead).Where().ToDataHeadSet();

            var columns = this._axis.Select((pair) => pair.Value).Where((axi) => !string.IsNullOrWhiteSpace(axi._Label))
                .ZipValue((axi) => data_list.MatchOf(axi.Label)).Where((result) => result.Key != null)
                .SelectKeys((key) => key.Scale).SelectValues((value) => value as IEnumerable).ToDictionary();

            var columnsList = new FigureScaleItemList<IEnumerable>();

            // An IDataHead column never gets a positional scale, and a positional column is
            // dropped when a label match already holds its scale. The label matches are appended
            // afterwards.
            values.Select((value, i) => new KeyValuePair<FigureScaleType, IEnumerable>((FigureScaleType)i, value))
                .Where((pair) => !(pair.Value is IDataHead) && !columns.ContainsKey(pair.Key))
                .Concat(columns).Eval(columnsList.Set);
            return new Connection(this, columnsList);
        }

        /// <summary>
        /// DrawCore runs first, so the frame, axes, legends and title are drawn over the data.
        /// bottom and right start at the plot area's edges and move outward as each later part
        /// takes room.
        /// </summary>
        private MetaImageBuilder DrawItems(Func<MetaImageBuilder, FigureTypes> drawCore)
        {
            Checker.ArgumentNotNull(drawCore);

            var meta = new MetaImageBuilder();
            var types = drawCore(meta);

            var bottom = Format.PlotArea.Bottom;
            var right = Format.PlotArea.Right;
            this.DrawFrame(meta);
            this.DrawAxiXY(meta, ref bottom, ref right);

            // done holds the main axes already given a legend, so an axis shared by several
            // colorings gets one legend: if PlotColor is the same axis as Color, the plot coloring
            // adds none.
            IEnumerable<FigureAxi> done = Enumerable.Empty<FigureAxi>();
            if ((types & FigureTypes.UseDefaultColoring) != 0)
            {
                var main = this._axis.Value.Color;
                // A sub legend is drawn only when the matching Sub flag is set in types.
                var sub = (types & FigureTypes.UseDefaultSubColoring) == 0 ? null : this._axis.Value.SubColor;
                DrawLegent(meta, ref bottom, ref right, new ColoringMethod(this._format.Coloring.Method), main, sub);
                done = done.ConcatItem(main);
            }

            if ((types & FigureTypes.UsePlotColoring) != 0)
            {
                var main = this._axis.Value.PlotColor;
                var sub = (types & FigureTypes.UsePlotSubColoring) == 0 ? null : this._axis.Value.PlotSubColor;
                if (!done.Contains(main))
                    DrawLegent(meta, ref bottom, ref right, new ColoringMethod(this._format.PlotColoring.Method), main, sub);
                done = done.ConcatItem(main);
            }

            if ((types & FigureTypes.UseLineColoring) != 0)
            {
                var main = this._axis.Value.LineColor;
                var sub = (types & FigureTypes.UseLineSubColoring) == 0 ? null : this._axis.Value.LineSubColor;
                // The line coloring is checked last, so done is not extended after it.
                if (!done.Contains(main))
                    DrawLegent(meta, ref bottom, ref right, new ColoringMethod(this._format.LineColoring.Method), main, sub);
            }
            this.DrawTitle(meta, ref bottom, ref right);
            return meta;
        }

        private void DrawFrame(MetaImageBuilder meta)
        {
            Checker.ArgumentNotNull(meta);
            Checker.StateTrue(Format.IsValid);

            // The four corners are listed in order around the plot area, so the polygon traces a
            // closed rectangle.
            meta.Graphics.DrawPolygon(Format.FrameLine,
                new PointF[]{
                    Format.PlotArea.BottomLeft(), Format.PlotArea.BottomRight(), Format.PlotArea.TopRight(), Format.PlotArea.TopLeft()
                });
        }

        private void DrawAxiXY(MetaImageBuilder meta, ref float bottom, ref float right)
        {
            Checker.ArgumentNotNull(meta);
            Checker.ArgumentTrue(!float.IsNaN(bottom));
            Checker.ArgumentTrue(!float.IsNaN(right));
            Checker.StateTrue(Format.IsValid);

            // mx and px split the width vector w at the X axis Cross value, and my and py split
            // the height vector v at the Y value; -Cross and 1 - Cross are one side length apart.
            // og is the bottom-left corner shifted back by both minus offsets, so each axis runs
            // from og plus its minus offset to og plus its plus offset, and the other direction's
            // pair is passed along.
            var o = new PointF(0, 0);
            var nn = Format.PlotArea.BottomLeft();
            var v = Format.PlotArea.TopLeft().Minus(nn);
            var w = Format.PlotArea.BottomRight().Minus(nn);
            var mx = o.ToWard(w, -AxiValid.X().Cross);
            var my = o.ToWard(v, -AxiValid.Y().Cross);
            var px = o.ToWard(w, 1 - AxiValid.X().Cross);
            var py = o.ToWard(v, 1 - AxiValid.Y().Cross);
            var og = nn.Minus(mx).Minus(my);
            AxiValid.X().Draw(meta, this.Format.IsAxiValid.X(), og.Add(mx), og.Add(px), ref bottom, ref right, my, py);
            AxiValid.Y().Draw(meta, this.Format.IsAxiValid.Y(), og.Add(my), og.Add(py), ref bottom, ref right, mx, px);
            var a = this._axis.Value.SubX;
            var b = this._axis.Value.SubY;
            // The sub X axis is placed on the current bottom line and the sub Y axis on the
            // current right line, each moving those edges outward by ref.
            if (a != null)
                a.Draw(meta, this.Format.IsAxiValid.Get(a.Scale), _format.PlotArea.BottomLeft().Y(bottom),
                    _format.PlotArea.TopRight().Y(bottom), ref bottom, ref right);
            if (b != null)
                b.Draw(meta, this.Format.IsAxiValid.Get(b.Scale), _format.PlotArea.BottomLeft().X(right),
                    _format.PlotArea.TopRight().X(right), ref bottom, ref right);
        }

        private void DrawLegent(MetaImageBuilder meta, ref float bottom, ref float right, ColoringMethod method,
            FigureAxi main, FigureAxi sub)
        {
            Checker.ArgumentNotNull(meta);
            Checker.ArgumentTrue(!float.IsNaN(bottom));
            Checker.ArgumentTrue(!float.IsNaN(right));
            Checker.StateTrue(Format.IsValid);

            // With NoLegent set, or with no main axis, nothing is drawn and bottom and right stay
            // as they were.
            if ((this.Format.Options & FigureFormatOptions.NoLegent) != 0)
                return;

            if (main != null)
            {
                PointF a = _format.PlotArea.BottomLeft();
                PointF b = _format.PlotArea.TopRight();
                // A vertical legend goes to the right of what is already drawn and a horizontal
                // one below it, after a LegendMargin gap; a and b are the plot corners moved onto
                // that line.
                if ((Format.Options & FigureFormatOptions.VerticalLegent) != 0)
                {
                    right = right + Format.LegendMargin;
                    a = a.X(right);
                    b = b.X(right);
                }
                else
                {
                    bottom = bottom + Format.LegendMargin;
                    a = a.Y(bottom);
                    b = b.Y(bottom);
                }
                main.DrawLegent(meta, Format.IsAxiValid.Get(main.Scale), a, b, ref bottom, ref right, 10, method, false);
                // A second margin gap separates the main legend from the sub legend; the last
                // argument is false for the main legend and true for the sub legend.
                if ((Format.Options & FigureFormatOptions.VerticalLegent) != 0)
                {
                    right = right + Format.LegendMargin;
                    a = a.X(right);
                    b = b.X(right);
                }
                else
                {
                    bottom = bottom + Format.LegendMargin;
                    a = a.Y(bottom);
                    b = b.Y(bottom);
                }
                if (sub != null)
                    sub.DrawLegent(meta, Format.IsAxiValid.Get(sub.Scale), a, b, ref bottom, ref right, 10, method, true);
            }
        }

        private void DrawTitle(MetaImageBuilder meta, ref float bottom, ref float right)
        {
            Checker.ArgumentNotNull(meta);
            Checker.ArgumentTrue(!float.IsNaN(bottom));
            Checker.ArgumentTrue(!float.IsNaN(right));
            Checker.StateTrue(Format.IsValid);

            string title = this.Title;
            // A null title or the NoTitle option draws nothing; an empty string still goes on to
            // be drawn.
            if (title == null ||
                (this.Format.Options & FigureFormatOptions.NoTitle) != 0)
                return;

            // At the bottom, the title sits 10 units below everything drawn so far and advances
            // bottom by its height; x is right / 2, so with right at 400 it is centered at 200.
            if ((this.Format.Options & FigureFormatOptions.TitleLocateBottom) != 0)
            {
                bottom = bottom + 10;
                meta.Graphics.DrawString(title, right / 2, bottom,
                    Format.TitleStyle.Alignment.Vertical(TextAlignment.BaseLine));
                bottom = bottom + Format.TitleStyle.Height;
            }
            else
            {
                // Otherwise it is centered vertically on the top edge of the plot area, and bottom
                // is left unchanged.
                meta.Graphics.DrawString(title, right / 2, Format.PlotArea.Top,
                    Format.TitleStyle.Alignment.Vertical(TextAlignment.Center));
            }
        }

        protected void DrawBitmap(MetaImageBuilder meta, FilterMethod bmpMaker)
        {
            Checker.ArgumentNotNull(meta);
            Checker.ArgumentNotNull(bmpMaker);
            Checker.StateTrue(Format.IsValid);

            // The bitmap has BitMapSize's pixel dimensions, gets its colors from the filter and is
            // drawn into the PlotArea rectangle.
            var bitmap = new BitmapBuilder(Format.BitMapSize.Width, Format.BitMapSize.Height);
            bitmap.Filter(bmpMaker);
            meta.Graphics.DrawImage(bitmap.Bitmap, Format.PlotArea);
        }

        /// <summary>
        /// Allocates main and sub grids of BitMapSize filled with NaN and lets the callback fill
        /// them at once, before the filter exists. The returned filter reads these same arrays
        /// later and uses the Coloring captured here, so a format replaced afterwards does not
        /// change it.
        /// </summary>
        protected FilterMethod BitmapMaker(Action<float[,], float[,]> bitmapRatioSetter)
        {
            var dim_i = this.Format.BitMapSize.Width;
            var dim_j = this.Format.BitMapSize.Height;
            var data = new float[dim_i, dim_j];
            var data_sub = new float[dim_i, dim_j];
            for (int i = 0; i < dim_i; i++)
                for (int j = 0; j < dim_j; j++)
                    data[i, j] = data_sub[i, j] = float.NaN;
            bitmapRatioSetter(data, data_sub);
            Checker.StateTrue(this._format.Coloring != null);
            var coloring=this._format.Coloring;
            Checker.StateTrue(coloring != null);
            var zb = new FilterMethod((int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb) =>
            {
                // A pixel outside the grid, or one where both grids are still NaN, is made fully
                // transparent.
                if (xx < 0 || dim_i <= xx ||
                    yy < 0 || dim_j <= yy ||
                    (float.IsNaN(data[xx, yy]) && float.IsNaN(data_sub[xx, yy])))
                {
                    // Only alpha is written; the color channels keep whatever the caller passed
                    // in.
                    aa = 0;
                    return;
                }
                coloring.Method(data[xx, yy], data_sub[xx, yy], out aa, out rr, out gg, out bb);
            });
            return zb;
        }

        /// <summary>
        /// Sets each bound not marked as fixed to the data's minimum or maximum over non-NaN cells;
        /// with both bounds fixed it does nothing. For cells 2, NaN and 7 it gives a minimum of 2
        /// and a maximum of 7. An all-NaN grid writes NaN into every bound that is not fixed.
        /// </summary>
        protected static void BitmapSettingAxi(float[,] data, FigureAxi valueAxi)
        {
            Checker.ArgumentNotNull(data);
            Checker.ArgumentNotNull(valueAxi);
            if ((valueAxi.Options & FigureAxialValueOptions.MaximumFix) != 0 &&
                (valueAxi.Options & FigureAxialValueOptions.MinimumFix) != 0)
                return;

            var min = float.NaN;
            var max = float.NaN;
            for (int i = 0; i < data.GetLength(0); i++)
                for (int j = 0; j < data.GetLength(1); j++)
                    if (!float.IsNaN(data[i, j]))
                        if (float.IsNaN(min))
                            min = max = data[i, j];
                        else
                        {
                            min = Math.Min(min, data[i, j]);
                            max = Math.Max(max, data[i, j]);
                        }
            if ((valueAxi.Options & FigureAxialValueOptions.MaximumFix) == 0)
                valueAxi.MaximumValue = max;
            if ((valueAxi.Options & FigureAxialValueOptions.MinimumFix) == 0)
                valueAxi.MinimumValue = min;
        }

        /// <summary>
        /// Converts the grid in place through the axis; NaN cells stay NaN, so BitmapMaker's filter
        /// still sees them as empty.
        /// </summary>
        protected static void BitmapValueToRatio(float[,] data, FigureAxi valueAxi)
        {
            Checker.ArgumentNotNull(data);
            Checker.ArgumentNotNull(valueAxi);
            for (int i = 0; i < data.GetLength(0); i++)
                for (int j = 0; j < data.GetLength(1); j++)
                    if (!float.IsNaN(data[i, j]))
                        data[i, j] = valueAxi.ValueToRatio(data[i, j]);
        }

        protected PointF ToImagePoint(PointF ratioPoint)
        {
            // Any negative value is rejected, since -1e-45f is the smallest float step below zero,
            // while -0 passes. The upper limit of 1.00001 allows a small overshoot past 1;
            // rejected points come back as NaN.
            if (float.IsNaN(ratioPoint.X) ||
                float.IsNaN(ratioPoint.Y) ||
                ratioPoint.X <= -1e-45f ||
                1.00001f <= ratioPoint.X ||
                ratioPoint.Y <= -1e-45f ||
                1.00001f <= ratioPoint.Y)
                return new PointF(float.NaN, float.NaN);

            // Y is flipped so ratio 0 is the bottom edge: with Left 50, Width 200, Bottom 300 and
            // Height 100, ratio (0.25, 0.5) maps to (100, 250).
            PointF result = new PointF(_format.PlotArea.Left + ratioPoint.X * _format.PlotArea.Width,
                _format.PlotArea.Bottom - ratioPoint.Y * _format.PlotArea.Height);
            return result;
        }

        /// <summary>
        /// Y is flipped and values are truncated toward zero. The ratios 0 to 1 are spread over the
        /// indices 0 to size - 1, so both ends of the range stay inside; with a size of 100, X 0.5
        /// maps to 49. An index outside the bitmap returns (-1, -1), just as NaN input does.
        /// </summary>
        protected Point ToBitMapPoint(PointF ratioPoint)
        {
            if (float.IsNaN(ratioPoint.X) || float.IsNaN(ratioPoint.Y))
                return new Point(-1, -1);
            int dim_i = Format.BitMapSize.Width;
            int dim_j = Format.BitMapSize.Height;

            var result = new Point((int)(ratioPoint.X * (dim_i - 1)), dim_j - 1 - (int)(ratioPoint.Y * (dim_j - 1)));
            // Truncation toward zero means a slightly negative ratio such as X -0.005 with width
            // 100 gives (int)(-0.495) = 0 and is accepted; Y 1.0 with height 100 gives row 99 - 99
            // = 0.
            if (result.X < 0 || dim_i <= result.X ||
                result.Y < 0 || dim_j <= result.Y)
                return new Point(-1, -1);
            return result;
        }

        /// <summary>
        /// A view over a value list that reads each scale's value as an axis ratio whenever it is
        /// asked, so it follows the row the list currently holds.
        /// </summary>
        protected sealed class Ratios : FigureScaleItems<float>
        {
            private readonly FigureMaker _maker;
            private readonly FigureScaleValueList _values;
            internal Ratios(FigureMaker maker, FigureScaleValueList values)
                : base()
            {
                _maker = maker;
                _values = values;
            }

            public sealed override float Get(FigureScaleType type)
            {
                double result;
                // A scale missing from the list reads as NaN instead of failing.
                if (!_values.TryGetValue(type, out result))
                    return float.NaN;
                return _maker.AxiValid.Get(type).ValueToRatio(result);
            }
        }

        /// <summary>
        /// Every instance builds its own Ratios that points back at this list, so the ratios always
        /// read the values held here.
        /// </summary>
        protected sealed class FigureScaleValueList : FigureScaleItemList<double>
        {
            private readonly Ratios _ratio;

            public Ratios Ratios
            {
                get { return this._ratio; }
            }

            internal FigureScaleValueList(FigureMaker maker)
            {
                _ratio = new Ratios(maker, this);
            }
        }

        /// <summary>
        /// Passes a NaN point to the base constructor, the same NaN pair that ToImagePoint and
        /// ToBitMapPoint treat as having no position.
        /// </summary>
        protected sealed class FigureScaleRatioPlotList : FigureScaleItemList<PointF>
        {
            internal FigureScaleRatioPlotList()
                : base(new PointF(float.NaN, float.NaN))
            {
            }
        }
    }
}
