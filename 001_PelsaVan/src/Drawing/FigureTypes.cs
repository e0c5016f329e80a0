/*
 * Flags returned by the figure makers' DrawCore that say which colourings and type legends apply:
 * main colourings use 1 to 4, sub colourings 16 to 64, type legends 256 and 512, and the time
 * scale 4096.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum FigureTypes : int
    {
        Default = 0,

        UseDefaultColoring = 1,
        UsePlotColoring = 2,
        UseLineColoring = 4,

        UseDefaultSubColoring = 16,
        UsePlotSubColoring = 32,
        UseLineSubColoring = 64,

        UsePlotTypes = 256,
        UseLineTypes = 512,

        UseTimeScale = 4096,
    }
}
