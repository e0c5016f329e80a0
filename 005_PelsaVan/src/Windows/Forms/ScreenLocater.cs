/*
 * Extension helpers that map points to monitors, copy screen pixels into images, and move or
 * resize forms and IOnScreen areas by screen coordinates. Screens come from Screen.AllScreens on
 * each call, so none of the results are cached. When no area is given, capture falls back to
 * WindowForms.PrimaryScreen. Several setters work out a delta between where a control's client
 * area is now and where it should be. They then apply that delta to the outer form or IOnScreen,
 * which lets a caller place the inner content rather than the window frame.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PelsaVan.Drawing;

namespace PelsaVan.Windows.Forms {
    public static class ScreenLocater {
        /// <summary>
        /// Hides object's static Equals and ReferenceEquals from editor listings on this static
        /// class; both simply forward to object.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) {
            return object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) {
            return object.ReferenceEquals(objA, objB);
        }
        /// <summary>
        /// Right and Bottom are compared inclusively, so a point on the border between two adjacent
        /// screens matches the first screen listed in AllScreens; null is returned when no screen
        /// contains the point.
        /// </summary>
        public static Screen GetScreen(this Point screenPoint) {
            var screen = Screen.AllScreens.Where(scr =>
                screenPoint.X >= scr.Bounds.Left &&
                screenPoint.X <= scr.Bounds.Right &&
                screenPoint.Y >= scr.Bounds.Top &&
                screenPoint.Y <= scr.Bounds.Bottom).FirstOrDefault();
            return screen;
        }
        public static void CopyFromScreen(this Graphics g, IOnScreen area = null) {
            CopyFromScreen(g, Point.Empty, area);
        }
        /// <summary>
        /// The area's screen position is the copy source and destImagePoint is where it is drawn in
        /// g. A null area means the primary screen.
        /// </summary>
        public static void CopyFromScreen(this Graphics g, Point destImagePoint, IOnScreen area = null) {
            if (area == null) area = WindowForms.PrimaryScreen;
            var point = area.OnScreenPoint;
            var size = area.OnScreenSize;
            g.CopyFromScreen(point.X, point.Y, destImagePoint.X, destImagePoint.Y, size);
        }
        /// <summary>
        /// The bitmap is sized to the area and uses 32bpp ARGB; a null area is resolved here as
        /// well, so the size and the copy both use the same screen.
        /// </summary>
        public static Bitmap PrintScreen(this IOnScreen area) {
            if (area == null) area = WindowForms.PrimaryScreen;

            var size = area.OnScreenSize;
            var image = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Graphics.FromImage(image).CopyFromScreen(area);
            return image;
        }
        public static void CenterLocation(this Form form, Point location) {
            // Half the form's size is taken off, so the form's centre lands on the given point.
            form.Location = location - new Size(form.Size.Width / 2, form.Size.Height / 2);
        }
        /// <summary>
        /// A visible control reports the screen position of its client area's top-left. A hidden
        /// one falls back to Location, which for a child control is relative to its parent rather
        /// than to the screen.
        /// </summary>
        public static Point OnScreenPoint(this Control control) {
            if (control.Visible) {
                var point = control.RectangleToScreen(control.ClientRectangle).Location;
                return point;
            } else {
                return control.Location;
            }
        }
        /// <summary>
        /// Moves the form by the gap between the target and the client area's current screen point,
        /// so the client area, not the frame, ends up at value.
        /// </summary>
        public static void OnScreenPointClient(this Form form, Point value) {
            form.Location = form.Location.Add(value.Minus(form.OnScreenPoint()));
        }
        /// <summary>
        /// Same delta approach as OnScreenPointClient, but the control lies inside the IOnScreen
        /// form, which is the one that gets moved.
        /// </summary>
        public static void OnScreenPoint(this Control control, IOnScreen form, Point value) {
            form.OnScreenPoint = form.OnScreenPoint.Add(value.Minus(control.OnScreenPoint()));
        }
        /// <summary>
        /// Grows the outer form by the gap between the wanted and actual control size: form
        /// 800x600, control 780x540, value 1000x700 gives 1020x760.
        /// </summary>
        public static void OnScreenSizeFilled(this Control control, IOnScreen form, Size value) {
            form.OnScreenSize = form.OnScreenSize + value - control.Size;
        }
        public static void OnScreenBound(this IOnScreen form, Rectangle rect) {
            form.OnScreenPoint = rect.Location;
            form.OnScreenSize = rect.Size;
        }
        public static void OnScreenPoint(this IOnScreen form, int x, int y) {
            form.OnScreenPoint = new Point(x, y);
        }
        public static void OnScreenSize(this IOnScreen form, int width, int height) {
            form.OnScreenSize = new Size(width, height);
        }
        /// <summary>
        /// Only the first screen whose bounds hold the location is examined; if none does, screen
        /// is null and NotEdge is returned.
        /// </summary>
        public static ScreenEdgeKinds IsScreenEdge(this Point location, int edgeWidth, out Screen screen) {
            foreach (var item in Screen.AllScreens) {
                var rect = item.Bounds;
                if (rect.IsInner(location)) {
                    var kind = ScreenEdgeKinds.NotEdge;
                    if (location.X < edgeWidth + rect.Left) {
                        kind = ScreenEdgeKinds.HorizonalEdge;
                    } else if (rect.Right - edgeWidth <= location.X) {
                        kind = ScreenEdgeKinds.Right;
                    } else {
                        // Away from the left and right strips, the position is scaled so the
                        // screen centre is 0 and the half-width maps to 256. For X=480 on a screen
                        // at 0 with width 1920, big is 960 and the level is (480-960)*256/960 =
                        // -128.
                        var big = rect.Width / 2;
                        kind = kind.HorizonalLv(((location.X - rect.X - big) * 256) / big);
                    }
                    if (location.Y < edgeWidth + rect.Top) {
                        kind = kind.Top(true);
                    } else if (rect.Bottom - edgeWidth <= location.Y) {
                        kind = kind.Bottom(true);
                    } else {
                        // The vertical level uses the same scaling as the horizontal one, measured
                        // against half the height.
                        var big = rect.Height / 2;
                        kind = kind.VerticalLv(((location.Y - rect.Y - big) * 256) / big);
                    }
                    screen = item;
                    return kind;
                }
            }
            screen = null;
            return ScreenEdgeKinds.NotEdge;
        }
    }
}
