/*
 * Signature for a colouring function that maps a main ratio and a sub ratio to ARGB bytes through
 * out parameters.
 */
using PelsaVan.Text;

namespace PelsaVan.Drawing
{
    public delegate void ColoringMethod(float ratio, float ratioSub, out byte a, out byte r, out byte g, out byte b);
}
