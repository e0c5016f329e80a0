/*
 * Presents all screens together as one desktop-sized IOnScreen. Its point is the smallest left and
 * top over every screen, its size reaches to the largest right and bottom, and every setter
 * throws. The screen list is read once in the constructor, so later display changes are not seen.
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
    using global::System.IO;

    using global::PelsaVan.Drawing;
    using global::PelsaVan.ComponentModel;
    using global::PelsaVan.ComponentModel.PelsaVanCore;

        internal sealed class BaseWindowScreens : NonElement, IOnScreen
        {
            readonly Screen[] _screens;

            internal BaseWindowScreens() : base()
            {
                _screens = Screen.AllScreens;
            }

            /// <summary>
            /// With two screens the title reads "2 Screens".
            /// </summary>
            public string Title { get { return _screens.Length + @" Screens"; } set { throw new NotImplementedException(); } }
            public Point OnScreenPoint
            {
                get
                {
                    // Example: screens at (0,0) sized 1920x1080 and at (-1280,0) sized 1280x1024
                    // give the point (-1280,0).
                    var point = new Point
                    (
                        _screens.Select(s => s.Bounds.Left).Min(),
                        _screens.Select(s => s.Bounds.Top).Min()
                    );
                    return point;
                }
                set { throw new NotImplementedException(); }
            }
            public Size OnScreenSize
            {
                get
                {
                        var point0 = OnScreenPoint;

                    // For the same screens the largest right and bottom are 1920 and 1080, so the
                    // size is 3200x1080, measured from the point above.
                    var point1 = new Point
                    (
                        _screens.Select(s => s.Bounds.Right).Max(),
                        _screens.Select(s => s.Bounds.Bottom).Max()
                    );
                    
                    var sieze = new Size
                    (
                        point1.X - point0.X,
                        point1.Y - point0.Y
                    );
                    return sieze;
                }
                set { throw new NotImplementedException(); }
            }
            public override string ToString() { return "DeskTop"; }
        }
}
