/*
 * Holds the layout and style settings for a whole figure: the plot rectangle, the bitmap size, the
 * legend margin, the frame pen, the title style, a list of per-axis formats and three data
 * colorings. The per-axis formats live in a FigureScaleItemList, and the figure-wide Line,
 * ScaleLine and NumberFomat properties read from or write to every entry in it. Serialization is
 * manual, as in FigureAxialFormat, and on load each missing value is replaced by the same default
 * the public constructor uses. Both constructors build the valid-value set over the axis list, and
 * Dispose releases the frame pen, the title style and each axis format that is present.
 */
namespace PelsaVan.Drawing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Security.Permissions;
    using System.Runtime.Serialization;
    using PelsaVan.ComponentModel;
    using PelsaVan.Runtime.Serialization;
    using PelsaVan.Text;

    [Serializable]
    [KnownType("GetKnownTypes")]
    public sealed class FigureFormat : PelsaVanCore.NonElement, ISerializable, IDisposable
    {
        private const string __main_area = "PlotArea";
        private const string __bmp_area_size = "BitMapSize";
        private const string __options = "Options";
        private const string __pen_flame = "FrameLine";
        private const string __title_style = "TitleStyle";
        private const string __axis = "Axis";
        private const string __coloring = "Coloring";
        private const string __coloring_plot = "PlotColoring";
        private const string __coloring_line = "LineColoring";

        /// <summary>
        /// By default the plot area starts 80 units from the left and 20 from the top and measures
        /// 400 by 300.
        /// </summary>
        private RectangleF _main_area = new RectangleF(80, 20, 400, 300);
        private Size _bmp_area_size = new Size(400, 300);
        private FigureFormatOptions _options;
        /// <summary>
        /// GetObjectData does not write this value, so a deserialized figure always has the default
        /// of 20.
        /// </summary>
        private Int32 _legend_mergin = 20;
        private Pen _pen_flame = new Pen(Color.Black);
        private readonly TextDrawingStyle _title_style;
        private readonly FigureScaleItemList<FigureAxialFormat> _axis = new FigureScaleItemList<FigureAxialFormat>();
        /// <summary>
        /// Both constructors create this set from _axis, and its factory makes a new
        /// FigureAxialFormat using the title style's font unit and the current NumberFomat.
        /// </summary>
        private readonly FigureScaleItemList<FigureAxialFormat>.ValidValueSet _valid_set;
        private DataColoring _coloring;
        private DataColoring _coloring_plot;
        private DataColoring _coloring_line;

        public void Dispose()
        {
            _pen_flame.Dispose();
            _title_style.Dispose();
            foreach (var axi in _axis)
            {
                // Axis entries may hold no value, so only those that are present are disposed.
                if (null != axi.Value)
                {
                    axi.Value.Dispose();
                }
            }
        }

        /// <summary>
        /// The KnownType attribute names this method, which lists the types that may appear in the
        /// serialized data.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(global::System.Drawing.RectangleF);
            yield return typeof(global::System.Drawing.Size);
            yield return typeof(FigureFormatOptions);
            yield return typeof(PenData);
            yield return typeof(TextDrawingStyle);
            yield return typeof(DataColoring);
            yield return typeof(FigureAxialFormat);
            yield return typeof(FigureScaleItemList<FigureAxialFormat>);
        }
        
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(__main_area, _main_area);
            info.AddValue(__bmp_area_size, _bmp_area_size);
            info.AddValue(__options, _options);
            info.AddValue(__pen_flame, new PenData(_pen_flame));
            info.AddValue(__title_style, _title_style);
            info.AddValue(__axis, _axis);
            info.AddValue(__coloring, _coloring);
            info.AddValue(__coloring_plot, _coloring_plot);
            info.AddValue(__coloring_line, _coloring_line);
        }
        private FigureFormat(SerializationInfo info, StreamingContext context)
        {
            SerializableFunction.Get(info, __main_area, out _main_area);
            SerializableFunction.Get(info, __bmp_area_size, out _bmp_area_size);
            SerializableFunction.Get(info, __options, out _options);
            // If ToPen gives null, a plain black pen is used, so the frame pen is never left null
            // after loading.
            _pen_flame = SerializableFunction.Get<PenData>(info, __pen_flame).ToPen() ?? new Pen(Color.Black);
            SerializableFunction.Get(info, __title_style, out _title_style);
            SerializableFunction.Get(info, __axis, out _axis);
            SerializableFunction.Get(info, __coloring, out _coloring);
            SerializableFunction.Get(info, __coloring_plot, out _coloring_plot);
            SerializableFunction.Get(info, __coloring_line, out _coloring_line);

            // Missing entries get the defaults of the public constructor: a pixel title style, an
            // empty axis list, and a hue-alpha coloring that the plot and line colorings share.
            _title_style = _title_style ?? new TextDrawingStyle(GraphicsUnit.Pixel);
            _axis = _axis ?? new FigureScaleItemList<FigureAxialFormat>();
            _coloring = _coloring ?? DataColoring.MethodLoopHueAlpha();
            _coloring_plot = _coloring_plot ?? _coloring;
            _coloring_line = _coloring_line ?? _coloring;
            // This has to come last, because CreateValidValueSet is called on _axis, which must
            // already be non-null, and its factory reads _title_style.
            _valid_set = _axis.CreateValidValueSet(type => new FigureAxialFormat(_title_style.Font.Unit, NumberFomat));
        }

        public FigureFormat(GraphicsUnit unit = GraphicsUnit.Pixel)
		{
            _title_style = new TextDrawingStyle(unit);
            _coloring = DataColoring.MethodLoopHueAlpha();
            // The plot and line colorings hold the same object as Coloring; assigning Coloring
            // later replaces only that field, so they keep the old object.
            _coloring_plot = _coloring;
            _coloring_line = _coloring;
            _valid_set = _axis.CreateValidValueSet(type => new FigureAxialFormat(_title_style.Font.Unit, NumberFomat));
        }

		/// <summary>
        /// pixel
		/// </summary>
		public RectangleF PlotArea
		{
			get { return _main_area; }
			set { _main_area = value; }
		}

        /// <summary>
        /// pixel
        /// </summary>
        public PointF Margin
        {
            get { return _main_area.Location; }
            // RectangleF is a struct and the getter returns a copy, so the setter writes a whole
            // new rectangle back instead of changing the copy.
            set { _main_area = DrawingExtensions.Location(_main_area, value); }
        }

        /// <summary>
        /// pixel
        /// </summary>
        public SizeF AreaSize
        {
            get { return _main_area.Size; }
            set { _main_area = DrawingExtensions.Size(_main_area, value); }
        }

		public Size BitMapSize
		{
			get { return _bmp_area_size; }
			set { _bmp_area_size = value; }
		}

		/// <summary>
		/// legendの箱
		/// </summary>
		public Int32 LegendMargin
		{
			get { return _legend_mergin; }
			set { _legend_mergin = value; }
		}

        public FigureFormatOptions Options
		{
			get { return _options; }
			set { _options = value; }
		}

		/// <summary>
		/// 図の縁の線の色
		/// </summary>
		public Pen FrameLine
		{
			get { return _pen_flame; }
            set { _pen_flame = value ?? _pen_flame; }
		}

		public Pen Line
		{
			get
			{
				// At most two distinct pens are needed to tell whether every axis shares one pen.
				// For example, axes with pens A, A, B give [A, B], so the frame pen is returned;
				// with no axes the array is empty, which also falls back to the frame pen.
				var pens = _axis.Select(pair => pair.Value.Line).Distinct().Take(2).ToArray();
				return (pens.Length == 1 ? pens[0] : null) ?? _pen_flame;
			}
            set 
            {
                if (null != value)
                {
                    // A non-null pen becomes both the frame pen and the line of every axis entry,
                    // and a null pen is ignored.
                    _pen_flame = value;
                    _axis.Eval(pair => pair.Value.Line = value);
                }
            }
		}

		public Pen ScaleLine
		{
            get
            {
                var pens = _axis.Select(pair => pair.Value.ScaleLine).Distinct().Take(2).ToArray();
                // Unlike Line there is no fallback, so this gives null when there are no axes or
                // when their scale pens differ.
                return pens.Length == 1 ? pens[0] : null;
            }
            set
            {
                if (null != value)
                {
                    // Each axis gets the same Pen instance.
                    _axis.Eval(pair => pair.Value.ScaleLine = value);
                }
            }
		}

        public NumberFormat NumberFomat
        {
            get
            {
                // This reads the first entry of OriginalPairs, or gives null when there is none.
                var value = from axi in _axis.OriginalPairs() select axi.Value.NumberFormat;
                return value.FirstOrDefault();
            }
            set
            {
                if (_axis.Any())
                {
                    foreach (var axi in _axis)
                    {
                        axi.Value.NumberFormat = value;
                    }
                }
                else
                {
                    // With no axis entries yet, the format is set on the entry that
                    // _valid_set.PlotSubType() returns.
                    _valid_set.PlotSubType().NumberFormat = value;
                }
            }
        }

        public TextDrawingStyle TitleStyle
        {
            get { return _title_style; }
        }

        public FigureScaleItemList<FigureAxialFormat>.ValueSet Axi
        {
            // This exposes the list's Value view, not the list itself.
            get { return _axis.Value; }
        }

        public FigureScaleItemList<FigureAxialFormat>.ValidValueSet IsAxiValid
        {
            get { return _valid_set; }
        }

        public DataColoring Coloring
        {
            get { return _coloring; }
            // Assigning null to any of the colorings is ignored, so none of them becomes null
            // through its setter.
            set { _coloring = value ?? _coloring; }
        }

        public DataColoring PlotColoring
        {
            get { return _coloring_plot; }
            set { _coloring_plot = value ?? _coloring_plot; }
        }

        public DataColoring LineColoring
        {
            get { return _coloring_line; }
            set { _coloring_line = value ?? _coloring_line; }
        }

        public Boolean IsValid
        {
            // Validity depends only on the plot rectangle.
            get { return this.PlotArea.IsValid(); }
        }

        public override string ToString()
        {
            return this.Options + string.Empty;
        }
    }
}
