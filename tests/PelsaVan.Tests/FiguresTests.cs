/*
 * Checks how the charting and network drawing code turns data into axes, ratios, colours and drawn
 * primitives. Two probe subclasses hook into the chart makers. One renders the density bitmap and
 * counts the plots added. The other records each line and mark instead of drawing it, so tests can
 * compare positions, widths and patterns. Each test builds its own maker or probe, so no state is
 * shared between them. The Turned helper rebuilds the colour a colouring should give, for
 * comparison with what the code produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelsaVan.Analysis.Networks;
using PelsaVan.Drawing;
using Xunit;

namespace PelsaVan.Tests
{
    public class FiguresTests
    {
        // Renders the density bitmap of the chart through the maker's own bitmap path.
        sealed class BitmapProbe : FigureBmpPlotMaker
        {
            /// <summary>
            /// The ratios callback fills the main and sub arrays that BitmapMaker reads, so a test
            /// can choose single cells and see which colour each one gets.
            /// </summary>
            public Bitmap Render(Action<float[,], float[,]> ratios)
            {
                var builder = new BitmapBuilder(Format.BitMapSize.Width, Format.BitMapSize.Height);
                builder.Filter(BitmapMaker(ratios));
                return builder.Bitmap;
            }
            /// <summary>
            /// Cell and Image expose the two protected mappings from a ratio pair to bitmap and
            /// image coordinates.
            /// </summary>
            public Point Cell(float x, float y) => ToBitMapPoint(new PointF(x, y));
            public PointF Image(float x, float y) => ToImagePoint(new PointF(x, y));
            public int Plots;
            /// <summary>
            /// Each call is counted before passing on, so a test can see how many points reached
            /// the chart, duplicates included.
            /// </summary>
            protected override bool AddPlot(PointF plot, int count, ref float main, ref float sub)
            {
                Plots++;
                return base.AddPlot(plot, count, ref main, ref sub);
            }
        }

        // Records the lines and marks the plot chart draws: start, end, width and both patterns.
        sealed class PlotProbe : FigurePlotMaker
        {
            public readonly List<Tuple<PointF, PointF, float, string>> Lines = new List<Tuple<PointF, PointF, float, string>>();
            public readonly List<PointF> Marks = new List<PointF>();
            /// <summary>
            /// The pattern and sub-pattern are joined with a slash, so an empty sub-pattern shows
            /// as a trailing slash, as in "Round/".
            /// </summary>
            protected override void DrawLine(MetaImageBuilder meta, PointF start, PointF end, float width, Color color, string pattern, string patternSub) =>
                Lines.Add(Tuple.Create(start, end, width, pattern + "/" + patternSub));
            protected override void DrawPoint(MetaImageBuilder meta, PointF location, float width, float height, Color color, string pattern, string patternSub) =>
                Marks.Add(location);
        }

        // The default colour of a colouring with its hue turned by the offset and its saturation and
        // brightness lowered.
        static Color Turned(DataColoring coloring, int offset, int saturationDrop = 0, int brightnessDrop = 0)
        {
            // h is passed by ref, so it starts at zero before ToHsv fills it.
            var h = 0;
            coloring.DefaultColor.ToHsv(ref h, out int s, out int v);
            // The hue is masked with & 255 so that turned hues wrap within 0 to 255, and the drops
            // are held at zero or above. Alpha is always 255.
            Colors.HsvtoRgb((h + offset) & 255, Math.Max(s - saturationDrop, 0), Math.Max(v - brightnessDrop, 0), out byte r, out byte g, out byte b);
            return Color.FromArgb(255, r, g, b);
        }

        /// <summary>
        /// Pairs a scale type with the column of values that the Draw calls take.
        /// </summary>
        static KeyValuePair<FigureScaleType, IEnumerable> Column(FigureScaleType type, IEnumerable values) =>
            new KeyValuePair<FigureScaleType, IEnumerable>(type, values);

        // ---- jobs ----

        // libgdiplus records nothing into an EMF, so the drawn chart is checked through its axes.
        [Fact]
        public void ChartsAreDrawnWithAxesFittedToTheData()
        {
            var density = new FigureBmpPlotMaker();
            using (var image = density.Draw(Column(FigureScaleType.X, new[] { 0.0, 1, 2, 3 }), Column(FigureScaleType.Y, new[] { 0.0, 1, 4, 9 })))
                Assert.True(image.IsEditable);
            // The axis maxima follow the data: 3 is the largest X and 9 the largest Y.
            Assert.Equal(3.0, density.Axi.X.MaximumValue);
            Assert.Equal(9.0, density.Axi.Y.MaximumValue);
            // The Y axis gets one label for each whole value from 0 to 9, ten in all.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i.ToString()), density.Axi.Y.ValueLabels.Values);

            var plots = new FigurePlotMaker();
            plots.Draw(Column(FigureScaleType.X, new[] { 0.0, 1 }), Column(FigureScaleType.Y, new[] { 0.0, 1 }),
                Column(FigureScaleType.PlotColor, new[] { 1.0, 4 }), Column(FigureScaleType.LineEndX, new[] { new PointF(0, 0), new PointF(5, 50) }));
            // The PlotColor axis takes its maximum, 4, from the colour column.
            Assert.Equal(4.0, plots.Axi.PlotColor.MaximumValue);
            // Line ends are placed on the X and Y axes.
            Assert.Same(plots.Axi.X, plots.Axi.LineEndX);
            Assert.Same(plots.Axi.Y, plots.Axi.LineEndY);
        }

        [Fact]
        public void ChartBitmapColoursEachCellByItsRatio()
        {
            var probe = new BitmapProbe();
            Assert.Equal(new Size(400, 300), probe.Format.BitMapSize);
            // The y ratio counts from the bottom: 0.25 of a 300-row bitmap lands on row 225, that
            // is 300 * (1 - 0.25). A ratio below zero gives the outside marker (-1, -1).
            Assert.Equal(new Point(199, 225), probe.Cell(0.5f, 0.25f));
            Assert.Equal(new Point(-1, -1), probe.Cell(0.5f, -0.5f));
            Assert.Equal(new PointF(280, 245), probe.Image(0.5f, 0.25f));
            // An x ratio past 1 has no image position, so the X coordinate comes back NaN.
            Assert.True(float.IsNaN(probe.Image(1.5f, 0.5f).X));

            var bitmap = probe.Render((main, sub) => { main[10, 20] = 0; main[30, 40] = 1; sub[50, 60] = 0.5f; });
            // Main ratio 0 keeps the default colour and ratio 1 turns its hue by 212. Sub ratio
            // 0.5 gives black with alpha 127, about half of 255. A cell the callback never sets
            // stays fully transparent.
            Assert.Equal(Turned(probe.Format.Coloring, 0), bitmap.GetPixel(10, 20));
            Assert.Equal(Turned(probe.Format.Coloring, 212), bitmap.GetPixel(30, 40));
            Assert.Equal(Color.FromArgb(127, 0, 0, 0), bitmap.GetPixel(50, 60));
            Assert.Equal(0, bitmap.GetPixel(0, 0).A);
        }

        [Fact]
        public void DensityChartKeepsThePointsOnItsEdges()
        {
            var probe = new BitmapProbe();
            // Two points share the corner (10, 10) and one sits at (0, 0), so both extremes of the
            // data range are involved.
            probe.Draw(Column(FigureScaleType.X, new[] { 10.0, 10, 0 }), Column(FigureScaleType.Y, new[] { 10.0, 10, 0 })).Dispose();
            Assert.Equal(3, probe.Plots);
            // All three points are kept, and the shared cell holds two of them, which sets the
            // Color axis maximum to 2.
            Assert.Equal(2.0, probe.Axi.Color.MaximumValue);
        }

        [Fact]
        public void PlotLinesEndAtTheirPointsWithSubLinesAndWidths()
        {
            var start = new PointF(2, 10);
            var probe = new PlotProbe();
            probe.Draw(Column(FigureScaleType.X, new[] { 2.0, 4, 6 }), Column(FigureScaleType.Y, new[] { 10.0, 40, 60 }),
                Column(FigureScaleType.LineStartX, new[] { start, start, start }), Column(FigureScaleType.LineEndX, new[] { new PointF(4, 40), new PointF(6, 60), new PointF(6, 60) }),
                Column(FigureScaleType.LineWidth, new[] { 1.0, 2, 3 }), Column(FigureScaleType.LineType, new[] { "Round", "Flat", "Flat" })).Dispose();
            // The line (2,10)→(4,40) ends at the mark of (4,40), on the X and Y axes.
            Assert.Equal(probe.Marks[1], probe.Lines[0].Item2);
            // Widths 1, 2 and 3 are expected as ratios over their own range: (2 - 1) / (3 - 1) =
            // 0.5.
            Assert.Equal(new[] { 0f, 0.5f, 1f }, probe.Lines.Select(line => line.Item3));
            Assert.Equal(new[] { "Round/", "Flat/", "Flat/" }, probe.Lines.Select(line => line.Item4));

            // Two records, each with a line and a sub-line.
            var sub = new PlotProbe();
            var ends = new[] { start, new PointF(6, 60) };
            sub.Draw(Column(FigureScaleType.X, new[] { 2.0, 6 }), Column(FigureScaleType.Y, new[] { 10.0, 60 }),
                Column(FigureScaleType.LineStartX, ends), Column(FigureScaleType.LineEndX, ends), Column(FigureScaleType.LineSubStartX, ends), Column(FigureScaleType.LineSubEndX, ends)).Dispose();
            // Each of the two records gives one main line and one sub-line, so four lines are
            // drawn.
            Assert.Equal(4, sub.Lines.Count);
        }

        [Fact]
        public void AxesMapValuesToRatiosAndLabels()
        {
            var axi = new FigurePlotMaker().AxiValid.X();
            axi.MinimumValue = 10;
            axi.MaximumValue = 30;
            // On a 10 to 30 axis, 15 maps to (15 - 10) / 20 = 0.25, and ratio 0.75 maps back to 10
            // + 0.75 * 20 = 25.
            Assert.Equal(0.25f, axi.ValueToRatio(15));
            Assert.Equal(25.0, axi.RatioToValue(0.75f), 5);
            axi.Options |= FigureAxialValueOptions.ReverseValue;
            // ReverseValue mirrors the ratio: 1 - 0.25 = 0.75.
            Assert.Equal(0.75f, axi.ValueToRatio(15));

            var log = new FigurePlotMaker().AxiValid.Y();
            log.CalculationOptions = FundamentalUnaryFunctions.Logarithmic;
            log.MinimumValue = 1;
            log.MaximumValue = 100;
            // With the logarithmic option, 10 sits halfway between 1 and 100, since log 10 / log
            // 100 = 0.5.
            Assert.Equal(0.5f, log.ValueToRatio(10), 5);
            Assert.Equal(10.0, log.RatioToValue(0.5f), 4);
        }

        [Fact]
        public void NetworkIsDrawnAtTheGivenPoints()
        {
            var network = Graph.Make(new[] { "A", "B", "C" }, new[] { Tuple.Create("A", "B"), Tuple.Create("B", "C") },
                name => name, link => link.Item1, link => link.Item2).ToGraph();
            var points = new[] { new PointF(10, 10), new PointF(50, 10), new PointF(90, 40) };
            // Each node's point is picked by its first letter, 'A' giving index 0. Only the first
            // two nodes in name order, A and B, are drawn.
            using (var image = network.Nodes.OrderBy(node => node.Name).Take(2).DrawGraph(node => points[node.Name[0] - 'A']))
                Assert.True(image.IsEditable);
        }

        [Fact]
        public void NetworkIsLaidOutFromItsLinks()
        {
            // The link lengths 30, 40 and 50 form a right triangle, since 30² + 40² = 50², so a
            // layout can meet all three exactly.
            var network = Graph.Make(new[] { "A", "B", "C" }, new[] { Tuple.Create("A", "B", 30f), Tuple.Create("B", "C", 40f), Tuple.Create("C", "A", 50f) },
                name => name, link => link.Item1, link => link.Item2).ToGraph();
            // DrawGraph on links yields one drawing step after another, and only the last is run
            // here.
            var last = network.Links.DrawGraph(link => link.Value.Item3).Last();
            using (var image = last())
                Assert.True(image.IsEditable);
            // The last step's positions are the node points its drawing holds.
            var points = last.Target.GetType().GetFields().Select(field => field.GetValue(last.Target))
                .OfType<IDictionary<Graph<string, Tuple<string, string, float>>.Node, PointF>>().Single();
            foreach (var link in network.Links)
            {
                var start = points[link.StartNode];
                var goal = points[link.GoalNode];
                // Each laid-out distance has to match its link's length to one decimal place.
                Assert.Equal(link.Value.Item3, Math.Sqrt((goal.X - start.X) * (goal.X - start.X) + (goal.Y - start.Y) * (goal.Y - start.Y)), 1);
            }
        }

        [Fact]
        public void ColoringsMapRatiosToHueAlphaAndLightness()
        {
            var alpha = DataColoring.MethodLoopHueAlpha();
            // Main ratio 0.5 turns the hue by 106, half the 212 that ratio 1 gives. Sub ratio 0.2
            // alone gives alpha 51, which is 0.2 * 255. With both ratios NaN the result is opaque
            // black.
            Assert.Equal(Turned(alpha, 106), DataColoring.ToColor(alpha.Method, 0.5f, float.NaN));
            Assert.Equal(Color.FromArgb(51, 0, 0, 0), DataColoring.ToColor(alpha.Method, float.NaN, 0.2f));
            Assert.Equal(Color.FromArgb(255, 0, 0, 0), DataColoring.ToColor(alpha.Method, float.NaN, float.NaN));
            alpha.MaxHue = 2;
            // MaxHue is held to at most 1, so setting 2 reads back as 1.
            Assert.Equal(1f, alpha.MaxHue);

            var light = DataColoring.MethodLoopHueLight();
            // The light colouring also lowers saturation and brightness with the sub ratio. Ratio
            // 1 with no sub ratio drops them by 255 and 128. Sub ratio 0.5 halves those drops to
            // 127 and 64.
            Assert.Equal(Turned(light, 212, 255, 128), DataColoring.ToColor(light.Method, 1f, float.NaN));
            Assert.Equal(Turned(light, 0, 127, 64), DataColoring.ToColor(light.Method, 0f, 0.5f));
        }

        [Fact]
        public void ScaleSettingsFallBackByAxisKind()
        {
            var list = new FigureScaleItemList<string>();
            list[FigureScaleType.Default] = "default";
            Assert.Equal("default", list[FigureScaleType.Y]);
            list[FigureScaleType.SubY] = "sub y";
            // Y looks at SubY before Default, so setting SubY changes what Y reads until Y gets a
            // value of its own.
            Assert.Equal("sub y", list[FigureScaleType.Y]);
            list[FigureScaleType.Y] = "y";
            // Setting Y leaves the SubY entry as it was.
            Assert.Equal("y", list.Value.Y);
            Assert.Equal("sub y", list.Value.SubY);
            // Z and Color stand in for each other after Default.
            var colors = new FigureScaleItemList<string>();
            colors[FigureScaleType.Color] = "color";
            Assert.Equal("color", colors[FigureScaleType.Z]);
            colors[FigureScaleType.SubZ] = "sub z";
            Assert.Equal("sub z", colors[FigureScaleType.SubColor]);

            var format = new FigureFormat();
            // IsAxiValid.X() hands back the same object on every call, while Axi.Y stays null
            // here.
            Assert.Same(format.IsAxiValid.X(), format.IsAxiValid.X());
            Assert.Null(format.Axi.Y);
            Assert.Equal("1.5", format.IsAxiValid.X().ToStringMethod(null)(1.5));
        }
    }
}
