/*
 * Bit flags for axis label formatting, axis value handling and overall figure layout.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum FigureAxialFormatOptions
    {
        Default = 0,
        /// <summary>
        /// ManualAlignment is bit 4 (16), placed above the four No* bits, which occupy 1 to 8.
        /// </summary>
        ManualAlignment = 1 << 4,
        NoLabel = 1,
        NoValueLabel = 1 << 1,
        NoUnitLabel = 1 << 2,
        NoScaleLine = 1 << 3,
    }
    [Flags]
    public enum FigureAxialValueOptions
    {
        Default = 0,

        ReverseValue = 1 << 0,

        /// <summary>
        /// FigureBmpPlotMaker.SetPlotAxi sets DisperseValues together with MinimumFix on its count
        /// axis.
        /// </summary>
        DisperseValues = 1 << 4,
        
        ManualScale = 1 << 15,
        MaximumFix = 1 << 12,
        MinimumFix = 1 << 13,
    }
    [Flags]
    public enum FigureFormatOptions
    {
        Default = 0,
        TitleLocateBottom = 1 << 0,
        NoTitle = 1 << 1,
        /// <summary>
        /// HorizonalLegent is 0, so it is the layout whenever VerticalLegent is absent, and a
        /// HasFlag test on it is always true.
        /// </summary>
        HorizonalLegent = 0,
        VerticalLegent = 1 << 4,
        FloatLegent = 1 << 5,
        NoLegent = 1 << 7,
    }
}
