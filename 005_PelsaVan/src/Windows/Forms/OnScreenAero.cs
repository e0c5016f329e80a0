/*
 * Adds edge snapping to window dragging. While the cursor is at a screen edge during a drag, the
 * window is marked maximized. At the left or right edge it also fills the matching half of that
 * screen's working area. Moving off the edge restores the size captured at mouse down and resumes
 * the ordinary move.
 */
namespace PelsaVan.Windows.Forms
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Drawing;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Windows.Forms;
    using global::System.ComponentModel;
    using global::System.Collections;

    using global::PelsaVan.Drawing;
    using global::PelsaVan.ComponentModel;
    using global::PelsaVan.ComponentModel.PelsaVanCore;

    public class OnScreenAero : OnScreenMove
    {
        readonly IWindow _window;
        bool _maximized;

        int _edge_width = 1;
        /// <summary>
        /// Negative widths are raised to 0.
        /// </summary>
        public int EdgeWidth { get { return _edge_width; } set { _edge_width = Math.Max(value, 0); } }

        public OnScreenAero(IWindow window) : base(window)
        {
            Checker.ArgumentNotNull(window);
            _window = window;
        }

        Size _form_size = Size.Empty;
        /// <summary>
        /// While snapped, the base class stops updating its cached points. The first move off the
        /// edge puts the window back where the drag left it, and the next move adds all cursor
        /// travel since the snap.
        /// </summary>
        protected override bool CashChangable => !_maximized;
        /// <summary>
        /// The size is captured only when not snapped, so a drag begun while snapped keeps the size
        /// from before the snap.
        /// </summary>
        protected override void OnMouseDowned() { if (CashChangable) { _form_size = _window.OnScreenSize; } }
        protected override void OnMouseMoved()
        {
            Screen current;
            var edge = ScreenLocater.IsScreenEdge(Cursor.Position,EdgeWidth, out current);

            if (GuiMaker.IsEdge(edge))
            {
                _window.IsMaximized = true;
                _maximized = true;

                // Top and bottom edges only set IsMaximized; size and location are left to the
                // window.
                if (GuiMaker.Top(edge) || GuiMaker.Bottom(edge)) { return; }

                var screenArea = current.WorkingArea;
                if (GuiMaker.Left(edge)) { screenArea = screenArea.DivX(2, 0); }
                else if (GuiMaker.Right(edge)) { screenArea = screenArea.DivX(2, 1); }

                // Left and right use the first and second of two parts from DivX.
                _window.OnScreenSize = screenArea.Size;
                _window.OnScreenPoint = screenArea.Location;
            }
            else
            {
                _window.IsMaximized = false;
                _maximized = false;
                // Runs on every move away from an edge, each time setting the size taken at mouse
                // down.
                _window.OnScreenSize = _form_size;
                base.OnMouseMoved();
            }

        }
        public override string ToString() { return _window.Title + @"Aero"; }
    }

}
