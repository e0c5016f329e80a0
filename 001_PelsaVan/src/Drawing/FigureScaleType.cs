/*
 * Numbers each channel a figure can carry. Each sub channel is its main channel plus 16; for
 * example, X = 1 becomes SubX = 17, and LineColor = 14 becomes LineSubColor = 30.
 */
namespace PelsaVan.Drawing
{
    public enum FigureScaleType : int
    {
        Default = 0,

        // Axial Figure Data.
        X = 1,
        Y = 2,
        Z = 3,
        Color = 4,

        PlotType = 5,
        PlotSize = 6,
        PlotColor = 7,

        LineStartX = 8,
        LineStartY = 9,
        LineEndX = 10,
        LineEndY = 11,
        LineType = 12,
        LineWidth = 13,
        LineColor = 14,

        Time = 15,

        Sub = 16,
        SubX = 17,
        SubY = 18,
        SubZ = 19,
        SubColor = 20,

        PlotSubType = 21,
        PlotSubSize = 22,
        PlotSubColor = 23,

        LineSubStartX = 24,
        LineSubStartY = 25,
        LineSubEndX = 26,
        LineSubEndY = 27,
        LineSubType = 28,
        LineSubWidth = 29,
        LineSubColor = 30,

        SubTime = 31,
        /// <summary>
        /// TypeMask is 31, the same value as SubTime, and its low five bits cover every channel
        /// number listed here.
        /// </summary>
        TypeMask = 31,
    }
}
