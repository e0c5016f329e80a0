/*
 * Moves an IOnScreen with the mouse. Mouse down caches the window position and the cursor
 * position, each move during a drag adds the cursor's travel to the cached position and writes it
 * to the window, and mouse up ends the drag. Subclasses hook into down and move and can freeze the
 * cached points through CashChangable. SetEvent wires these steps to a control's mouse events,
 * with tolerance for leaving the control and for right-button drags.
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

        public class OnScreenMove : NonElement
        {
            readonly IOnScreen _form;
            bool _draging;
            Point _form_point = Point.Empty;
            Point _cursor_point = Point.Empty;
            public OnScreenMove(IOnScreen form) : base()
            {
                Checker.ArgumentNotNull(form);
                _form = form;
            }

            protected Point FormPointCash => _form_point;
            protected Point CursorPointCash => _cursor_point;
            protected virtual bool CashChangable => true;
            protected virtual void OnMouseDowned() { }
            protected virtual void OnMouseMoved() { _form.OnScreenPoint = _form_point; }


            public void OnMouseDown()
            {
                if (CashChangable)
                {
                    _form_point = _form.OnScreenPoint;
                    _cursor_point = Cursor.Position;
                }
                OnMouseDowned();
                _draging = true;
            }
            public void OnMouseMove()
            {
                if (!_draging) return;
                if (CashChangable)
                {
                    // Example: window at (100,100) and cursor at (500,300) at mouse down; the
                    // cursor at (510,295) moves the window to (110,95).
                    _form_point = _form_point.Add(Cursor.Position.Minus(_cursor_point));
                    _cursor_point = Cursor.Position;
                }
                OnMouseMoved();
            }
            public void OnMouseUp()
            {
                _draging = false;
            }
            public void SetEvent(Control control)
            {
                Checker.ArgumentNotNull(control);
                // A right-button press starts a drag whose release is ignored once, so the window
                // follows the cursor with no button held until the next press ends the drag.
                bool ignore_once_right = false;

                // Leave tolerance: set to 16 on mouse down, raised by 1 per move up to 16, and
                // lowered by 2 per leave. A leave that keeps it at 0 or above counts as a move.
                // Right after mouse down, the ninth leave without moves takes it to -2 and ends
                // the drag. Both counters are kept per SetEvent call.
                int ignore_count_leave_max = 16;
                int ignore_count_leave = 0;
                control.MouseDown += (a, e) =>
                {
                    if (_draging) { OnMouseUp(); return; }
                    if (e.Button == MouseButtons.Right) { ignore_once_right = true; }
                    ignore_count_leave = ignore_count_leave_max;
                    OnMouseDown();

                };
                control.MouseUp += (a, __) =>
                {
                    if (ignore_once_right) { ignore_once_right = false; return; }
                    OnMouseUp();
                };
                control.MouseMove += (a, __) =>
                {
                    ignore_count_leave = Math.Min(ignore_count_leave_max,ignore_count_leave+1);
                    OnMouseMove();
                };
                control.MouseLeave += (a, __) =>
                {
                    ignore_count_leave-=2;
                    if (ignore_count_leave >= 0) { OnMouseMove(); return; }
                    OnMouseUp();
                };
            }
            public override string ToString() { return _form.Title + @"Move"; }
        }
}
