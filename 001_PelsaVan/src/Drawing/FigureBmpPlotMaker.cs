/*
 * Renders XY data as a bitmap in which each pixel accumulates the points that fall on it. The
 * overriding DrawCore picks one of four modes by checking which of the Color and SubColor channels
 * hold doubles, then hands the plots, the selectors and an AddPlot overload to the generic
 * DrawCore. That method prepares a count axis if one is given, fills the main and sub float grids
 * through BitmapPlotSetter, and labels the count axis afterwards. The flags it returns tell the
 * caller which default colourings were used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.Drawing
{
    [Serializable]
    public class FigureBmpPlotMaker : FigureMaker
    {
        protected sealed override FigureTypes DrawCore(MetaImageBuilder meta, Connection data)
        {
            Checker.ArgumentNotNull(data, 1);
            Checker.ArgumentTrue(data.Value.X == typeof(double), 1);
            Checker.ArgumentTrue(data.Value.Y == typeof(double), 1);
            data.Where(FigureScaleType.X, FigureScaleType.Color, FigureScaleType.SubColor);
            if (data.Value.Color == typeof(double) &&
                data.Value.SubColor == typeof(double))
            {
                Console.WriteLine("Figure Values & SubValues Mode");
                // Both channels carry values, so no count axis is set up, and the tuple overload
                // of AddPlot sums Color into main and SubColor into sub.
                var values = data.GetXYPlots(
                    (plot, list) => Tuple.Create(list.Value.Color, list.Value.SubColor, plot));
                DrawCore(meta, values, null, pair => pair.Item3, TypeInference.ReturnAs, AddPlot);
            }
            else
            if (data.Value.Color == typeof(double))
            {
                Console.WriteLine("Figure Destribution x Values Mode");
                var values = data.GetXYPlots(
                    (plot, list) => TypeInference.Cash(list.Value.Color).WithKey(plot));
                // Values go into main while SubColor becomes the count axis; the double overload
                // of AddPlot stores count squared in sub, so after averaging sub holds the number
                // of points on the pixel.
                DrawCore(meta, values, AxiValid.SubColor(), pair => pair.Key, pair => pair.Value, AddPlot);
            }
            else
            if (data.Value.SubColor == typeof(double))
            {
                Console.WriteLine("Figure Destribution x SubValues Mode");
                var values = data.GetXYPlots(
                    (plot, list) => TypeInference.Cash(list.Value.SubColor).WithKey(plot));
                // The lambda swaps the ref arguments, so values are summed into sub and the count
                // lands in main, with Color acting as the count axis.
                DrawCore(meta, values, AxiValid.Color(), pair => pair.Key, pair => pair.Value,
                    (double v, int c, ref float m, ref float s) => AddPlot(v, c, ref s, ref m));
            }
            else
            {
                Console.WriteLine("Figure Destribution Mode");
                var values = data.GetXYPlots();
                // With no value channel, the PointF overload of AddPlot sets main to count
                // squared, so after averaging main is the point count; only the default main
                // colouring is reported.
                DrawCore(meta, values, AxiValid.Color(), TypeInference.ReturnAs, TypeInference.ReturnAs, AddPlot);
                return FigureTypes.UseDefaultColoring;
            }
            return FigureTypes.UseDefaultColoring | FigureTypes.UseDefaultSubColoring;
        }

        private void DrawCore<T, TValue>(MetaImageBuilder meta, IEnumerable<T> plots,
            FigureAxi counter, Func<T, PointF> pointSelector, Func<T, TValue> valueSelector, AddPlotValue<TValue> addPlot)
        {
            // The axis is prepared before drawing so that its minimum and options are in place
            // when BitmapSettingAxi scales the grid, and it is labelled only after the real range
            // is known.
            if (counter != null)
                SetPlotAxi(counter);

            DrawBitmap(meta, BitmapMaker(BitmapPlotSetter(plots, pointSelector, valueSelector, addPlot)));

            if (counter != null)
                SetPlotAxiAfter(counter);
        }

        /// <summary>
        /// Returns false to reject a value, in which case the pixel's count is not incremented.
        /// </summary>
        private delegate bool AddPlotValue<T>(T addValue, int count, ref float main, ref float sub);

        private Action<float[,], float[,]> BitmapPlotSetter<T, TValue>(IEnumerable<T> plots,
            Func<T, PointF> pointSelector, Func<T, TValue> valueSelector, AddPlotValue<TValue> addPlot)
        {
            Checker.ArgumentNotNull(plots, 1);
            Checker.ArgumentNotNull(addPlot, 1);
            Checker.ArgumentNotNull(pointSelector, 1);
            Checker.ArgumentNotNull(valueSelector, 1);
            // The returned action fills main and sub, which are supplied by BitmapMaker and
            // indexed [x, y]; counts is local to each call.
            return (main, sub) =>
            {
                var width = main.GetLength(0);
                var height = main.GetLength(1);
                var counts = new int[width, height];
                foreach (var plot in plots)
                {
                    var pos = ToBitMapPoint(pointSelector(plot));
                    // Points that map to a negative coordinate are dropped.
                    if (pos.X >= 0 && pos.Y >= 0)
                    {
                        // The count passed in is the pixel's count including this plot; it is
                        // stored only if addPlot accepts the value.
                        if (addPlot(valueSelector(plot), counts[pos.X, pos.Y] + 1, ref main[pos.X, pos.Y], ref sub[pos.X, pos.Y]))
                        {
                            counts[pos.X, pos.Y]++;
                        }
                    }
                }
                // Each channel is averaged only when its axis exists, by dividing the accumulated
                // sum by the number of accepted plots; pixels that received no plot keep their
                // value. For example, values 2, 4 and 6 on one pixel give 12 / 3 = 4.
                var axiMain = Axi.Color;
                if (axiMain != null)
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            if (counts[x, y] > 0)
                                main[x, y] = main[x, y] / counts[x, y];
                        }
                    }
                    // The averaged grid is then scaled to the axis and turned into ratios, in that
                    // order.
                    BitmapSettingAxi(main, axiMain);
                    BitmapValueToRatio(main, axiMain);
                }
                var axiSub = Axi.SubColor;
                if (axiSub != null)
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            if (counts[x, y] > 0)
                                sub[x, y] = sub[x, y] / counts[x, y];
                        }
                    }
                    BitmapSettingAxi(sub, axiSub);
                    BitmapValueToRatio(sub, axiSub);
                }
            };
        }

        protected virtual void SetPlotAxi(FigureAxi axi)
        {
            // A COUNT/RECORDS label is used unless one was given, and the minimum is forced to 0
            // unless the caller already fixed it.
            axi.Label = axi._Label ?? "COUNT";
            axi.Unit = axi.Unit ?? "RECORDS";
            if ((axi.Options & FigureAxialValueOptions.MinimumFix) == 0)
                axi.MinimumValue = 0;
            axi.Options |= FigureAxialValueOptions.MinimumFix;
            axi.Options |= FigureAxialValueOptions.DisperseValues;
        }

        protected virtual void SetPlotAxiAfter(FigureAxi axi)
        {
            // Count labels are printed as integers, with explicit labels placed at the axis
            // minimum and maximum.
            axi.SetInvervalLabels(value => value.ToString("F0"));
            axi.ValueLabels[axi.ValueToRatio(axi.MinimumValue)] = axi.MinimumValue.ToString("F0");
            axi.ValueLabels[axi.ValueToRatio(axi.MaximumValue)] = axi.MaximumValue.ToString("F0");
        }

        /// <summary>
        /// Storing count squared makes the later division by count leave count itself; for 3 plots,
        /// 9 / 3 = 3.
        /// </summary>
        protected virtual bool AddPlot(PointF plot, int count, ref float main, ref float sub)
        {
            main = count * count;
            sub = count;
            return true;
        }

        protected virtual bool AddPlot(double addValue, int count, ref float main, ref float sub)
        {
            // A NaN value is rejected, so it counts neither towards the sum nor towards the
            // divisor.
            if (Double.IsNaN(addValue))
                return false;

            // A main cell that is still NaN is reset to 0 before the first value is added.
            if (Double.IsNaN(main))
                main = 0f;
            main += (float)addValue;
            sub = count * count;
            return true;
        }

        protected virtual bool AddPlot(Tuple<double, double, PointF> addValue, int count, ref float main, ref float sub)
        {
            // A NaN in either component rejects the whole plot, so one value never counts without
            // the other.
            if (Double.IsNaN(addValue.Item1) || Double.IsNaN(addValue.Item2))
                return false;

            if (Double.IsNaN(main))
                main = 0f;
            if (Double.IsNaN(sub))
                sub = 0f;
            if (!Double.IsNaN(addValue.Item1))
                main += (float)addValue.Item1;
            if (!Double.IsNaN(addValue.Item2))
                sub += (float)addValue.Item2;
            return true;
        }
    }
}
