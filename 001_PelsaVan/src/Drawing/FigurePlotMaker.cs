/*
 * Draws vector plots record by record, with the line segments drawn first and then the point
 * marker, each coloured through Format.PlotColoring from the record's ratios. A pen, a brush and a
 * text style are created at the start of DrawCore, reused for every record, and released in
 * Dispose. The number of records drawn is capped by PlotCountLimit. The flags returned report
 * which optional colour and type channels were typed correctly.
 */
using PelsaVan.Data;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace PelsaVan.Drawing
{
    [Serializable]
    public class FigurePlotMaker : FigureMaker
    {
        /// <summary>
        /// These drawing resources are not serialised; DrawCore creates them before use.
        /// </summary>
        [NonSerialized]
        private Pen _pen;
        [NonSerialized]
        private SolidBrush _brush;
        [NonSerialized]
        private TextDrawingStyle _text_style;
        protected sealed override FigureTypes DrawCore(MetaImageBuilder meta, Connection data)
        {
            Checker.ArgumentNotNull(data, 1);
            Checker.ArgumentTrue(data.Value.X == typeof(double), 1);
            Checker.ArgumentTrue(data.Value.Y == typeof(double), 1);
            _pen = new Pen(Color.Black, 0.1f);
            _brush = new SolidBrush(Color.Black);
            _text_style = Format.IsAxiValid.PlotType().LabelStyle;
            var coloring = new ColoringMethod(Format.PlotColoring.Method);
            // The marker scale is the plot-area width divided by 24; for a width of 480 it is 20,
            // so the default width ratio of 0.5 gives 10.
            var plot_size_mul = Format.PlotArea.Width / 24f;
            // PlotType and PlotSubType both map to the one UsePlotTypes flag, and LineType and
            // LineSubType both map to UseLineTypes.
            var result =
                (data.Value.PlotColor == typeof(double) ? FigureTypes.UsePlotColoring : 0) |
                (data.Value.PlotSubColor == typeof(double) ? FigureTypes.UsePlotSubColoring : 0) |
                (data.Value.PlotType == typeof(string) ? FigureTypes.UsePlotTypes : 0) |
                (data.Value.PlotSubType == typeof(string) ? FigureTypes.UsePlotTypes : 0) |
                (data.Value.LineColor == typeof(double) ? FigureTypes.UseLineColoring : 0) |
                (data.Value.LineSubColor == typeof(double) ? FigureTypes.UseLineSubColoring : 0) |
                (data.Value.LineType == typeof(string) ? FigureTypes.UseLineTypes : 0) |
                (data.Value.LineSubType == typeof(string) ? FigureTypes.UseLineTypes : 0);
            // The callback draws and then returns true. Take limits how many records are drawn to
            // _plot_limit, and Eval drives the enumeration.
            data.GetPlotRecords((p, v, s) =>
            {
                // 線の描画.
                var a_start = ToImagePoint(p.Value.LineStartX);
                var a_end = ToImagePoint(p.Value.LineEndX);
                var a_color = DataColoring.ToColor(coloring, v.Ratios.LineColor(), v.Ratios.LineSubColor());
                // A segment is drawn only when both of its endpoints map to valid image points.
                if (a_start.IsValid() && a_end.IsValid())
                {
                    DrawLine(meta, a_start, a_end, v.Ratios.LineWidth(), a_color, s.Value.LineType, s.Value.LineSubType);
                }
                // The sub segment reuses the main segment's colour, width and line types.
                a_start = ToImagePoint(p.Value.LineSubStartX);
                a_end = ToImagePoint(p.Value.LineSubEndX);
                if (a_start.IsValid() && a_end.IsValid())
                {
                    DrawLine(meta, a_start, a_end, v.Ratios.LineWidth(), a_color, s.Value.LineType, s.Value.LineSubType);
                }

                // 点の描画.
                var point = ToImagePoint(p.Value.X);
                if (point.IsValid())
                {
                    var p_width = v.Ratios.PlotWidth();
                    var p_height = v.Ratios.PlotHeight();
                    // A missing or negative width falls back to 0.5, and a missing or negative
                    // height falls back to the width.
                    if (Single.IsNaN(p_width) || p_width < 0)
                        p_width = 0.5f;
                    if (Single.IsNaN(p_height) || p_height < 0)
                        p_height = p_width;
                    DrawPoint(meta, point, p_width * plot_size_mul, p_height * plot_size_mul,
                        DataColoring.ToColor(coloring, v.Ratios.PlotColor(), v.Ratios.PlotSubColor()), s.Value.PlotType, s.Value.PlotSubType);
                }
                return true;
            }).Take(_plot_limit).Eval();
            return result;
        }

        public int PlotCountLimit
        {
            get { return _plot_limit; }
            set { _plot_limit = value.LimitMin(1); }
        }

        private int _plot_limit = 10000;

        protected virtual void DrawPoint(MetaImageBuilder meta, PointF location, float width, float height, Color color, string pattern, string patternSub)
        {
            int n = -4;
            int m = 1;
            double angle = 0;
            string mark = null;
            if (!String.IsNullOrWhiteSpace(pattern))
            {
                // Up to three numbers are read from pattern, giving n, m and an angle in degrees
                // that is converted to radians; for example, "5 2 90" gives n = 5, m = 2 and angle
                // = π/2.
                var numbers = pattern.AllMatchOf("[0-9]+", RegexOptions.None).ToArray();
                // If pattern contains no digits but patternSub has text, the trimmed patternSub is
                // drawn as a text glyph instead of a polygon.
                if (numbers.Length == 0 && !String.IsNullOrWhiteSpace(patternSub))
                {
                    mark = patternSub.Trim();
                }
                else
                {
                    if (numbers.Length > 0)
                        n = numbers[0].Value.To<int>();
                    if (numbers.Length > 1)
                        m = numbers[1].Value.To<int>();
                    if (numbers.Length > 2)
                        angle = numbers[2].Value.To<int>() * Math.PI / 180d;
                }
            }
            if (mark != null)
            {
                _text_style.Color = color;
                meta.Graphics.DrawString(mark, location.X, location.Y, _text_style, height);
                return;
            }
            // A blank patternSub gives an outlined polygon; otherwise the polygon is filled.
            if (String.IsNullOrWhiteSpace(patternSub))
            {
                _pen.Color = color;
                meta.Graphics.DrawPolygon(location.X, location.Y, width, height, n, m, angle, _pen);
            }
            else
            {
                _brush.Color = color;
                meta.Graphics.FillPolygon(location.X, location.Y, width, height, n, m, angle,
                    _brush, patternSub.Length == 0 ? FillMode.Alternate : FillMode.Winding);
            }
        }

        protected virtual void DrawLine(MetaImageBuilder meta, PointF start, PointF end, float width, Color color, string pattern, string patternSub)
        {
            // Linecap option : Flat=0.
            _pen.Color = color;
            // A width at or below Single.Epsilon is replaced with 0.1.
            _pen.Width = width > Single.Epsilon ? width : 0.1f;
            // The cap names are parsed from the strings: the start cap comes from patternSub with
            // Flat as the fallback, and the end cap from pattern with ArrowAnchor as the fallback.
            _pen.StartCap = (patternSub ?? "").To<LineCap>(LineCap.Flat);
            _pen.EndCap = (pattern ?? "").To<LineCap>(LineCap.ArrowAnchor);
            meta.Graphics.DrawLine(_pen, start, end);
        }

        /// <summary>
        /// Each resource is released and its field nulled before base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_pen != null)
            {
                _pen.Dispose();
                _pen = null;
            }
            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }
            if (_text_style != null)
            {
                _text_style.Dispose();
                _text_style = null;
            }
            base.Dispose();
        }
    }
}
