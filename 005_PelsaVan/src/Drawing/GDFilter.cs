/*
 * Per-pixel callback that receives the coordinates and the ARGB bytes by ref, so an implementation
 * can rewrite each channel in place.
 */
namespace PelsaVan.Drawing
{
    public delegate void FilterMethod(int x, int y, ref byte a, ref byte r, ref byte g, ref byte b);
}
