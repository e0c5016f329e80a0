/*
 * Wraps three screen-level things (the mouse pointer, the process console and one display monitor)
 * as window-like objects with a title, a position and a size. BaseCursor and BaseWindowConsole
 * forward each property straight to the static Cursor and Console APIs, so they hold no state of
 * their own. Every console instance shares one static lock when redirecting standard input or
 * output. BaseWindowScreen wraps a single Screen and is read-only: its getters report the
 * monitor's working area, and its setters throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
using SD = System.Drawing;

namespace PelsaVan.Windows.Forms
{
    internal sealed class BaseCursor : PelsaVanCore.NonElement, IOnScreen
    {
        internal BaseCursor() { }

        /// <summary>
        /// The title is the fixed text "Cursor", and the setter discards whatever is assigned.
        /// </summary>
        public string Title { get { return "Cursor"; } set { } }

        /// <summary> 画面上の位置を取得したり設定する。 </summary>
        /// <value>座標。</value>
        public SD::Point OnScreenPoint
        {
            // Cursor.Position is in screen coordinates, so setting it moves the pointer itself,
            // not any window.
            get { return Cursor.Position; }
            set { Cursor.Position = value; }
        }

        /// <summary> 画面上の大きさを取得したり設定する。 </summary>
        /// <value>大きさ。</value>
        public SD::Size OnScreenSize
        {
            // Reports the size of the cursor image that is current at the time of the call;
            // assigning a size has no effect.
            get { return Cursor.Current.Size; }
            set { }
        }

        /// <inheritdoc cref="BasePanelFormArea.ToString"/>
        public override String ToString()
        {
            return NumberFormatOptions.ToCatched(Title, "[]");
        }
    }

    /// <summary>コンソール ウィンドウを表します。</summary>
    internal sealed class BaseWindowConsole : PelsaVanCore.NonElement, IConsoleWindow
    {
        /// <summary>
        /// The lock object is static, so replacing Out or In is serialized across every console
        /// instance, not just within one.
        /// </summary>
        private static readonly object __lock_key = new object();

        #region TextWriter

        public TextWriter Out
        {
            get
            {
                return Console.Out;
            }
            set
            {
                // A null writer is ignored, which leaves the current Console.Out in place.
                if (value != null)
                    lock (__lock_key)
                        Console.SetOut(value);
            }
        }
        public TextReader In
        {
            get { return Console.In; }
            set
            {
                // A null reader is ignored in the same way, and the existing Console.In stays
                // active.
                if (value != null)
                    lock (__lock_key)
                        Console.SetIn(value);
            }
        }

        #endregion

        public void ResetIO()
        {
        }

        #region SD::Color

        /// <inheritdoc cref="Console.ForegroundColor"/>
        public SD::Color ForegroundColor
        {
            // The colour is converted between ConsoleColor and System.Drawing.Color by extension
            // methods in both directions, so only colours that the console palette can show
            // survive a round trip.
            get
            { return Console.ForegroundColor.ToColor(); }
            set
            { Console.ForegroundColor = value.ToByteColor(); }
        }

        /// <inheritdoc cref="Console.BackgroundColor"/>
        public SD::Color BackgroundColor
        {
            get { return Console.BackgroundColor.ToColor(); }
            set { Console.BackgroundColor = value.ToByteColor(); }
        }

        #endregion
        public SD::Font Font
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Closes through Close and then always returns DialogResult.None, since there is no dialog
        /// whose result could be reported.
        /// </summary>
        public DialogResult CloseWeit()
        {
            Close();
            return DialogResult.None;
        }

        /// <inheritdoc cref="BaseWindowArea.Select"/>
        public void Select()
        {
            //コンソール "に" フォーカスを合わせることはできない。基本的に、コンソールからフォーカスを奪うことの方が多い。
        }

        /// <inheritdoc cref="BaseWindowArea.Close"/>
        public void Close()
        {
            // Application.ExitThread ends the message loop on the calling thread and closes that
            // thread's windows, so what actually closes depends on which thread calls this.
            Application.ExitThread();
        }

        /// <inheritdoc cref="BasePanelFormArea.Handle"/>
        public IntPtr Handle
        {
            get
            {
                // The handle is looked up fresh on each read, and it is IntPtr.Zero when the
                // process has no main window.
                var handle = Process.GetCurrentProcess().MainWindowHandle;
                return handle;
            }
        }

        /// <inheritdoc cref="BaseWindowArea.IsMaximized"/>
        public bool IsMaximized
        {
            get { return false; }
            set { }
        }

        /// <inheritdoc cref="BasePanelFormArea.Title"/>
        public string Title
        {
            get { return Console.Title; }
            set { Console.Title = value; }
        }
        /// <inheritdoc cref="BaseWindowArea.OnScreenPoint"/>
        public SD::Point OnScreenPoint
        {
            // Console.WindowLeft and WindowTop give the console window's position inside the
            // screen buffer, measured in character cells rather than pixels.
            get { return new SD::Point(Console.WindowLeft, Console.WindowTop); }
            set
            {
                Console.WindowLeft = value.X;
                Console.WindowTop = value.Y;
            }
        }
        /// <inheritdoc cref="BaseWindowArea.OnScreenSize"/>
        public SD::Size OnScreenSize
        {
            // Width and height are counted in columns and rows. Setting a value larger than the
            // buffer or the largest possible window raises ArgumentOutOfRangeException from
            // Console.
            get { return new SD::Size(Console.WindowWidth, Console.WindowHeight); }
            set
            {
                Console.WindowWidth = value.Width;
                Console.WindowHeight = value.Height;
            }
        }

        /// <inheritdoc cref="BasePanelFormArea.ToString"/>
        public override String ToString()
        {
            return NumberFormatOptions.ToCatched(Title, "[]");
        }
    }

    /// <summary> ディスプレイ画面を表します。 </summary>
    internal sealed class BaseWindowScreen : PelsaVanCore.NonElement, IOnScreen
    {
        private readonly Screen _screen;

        /// <summary> スクリーンを指定して、<see cref="BaseWindowScreen"/> クラスのインスタンスを初期化します。</summary>
        /// <param name="screen">対象のスクリーン。</param>
        /// <exception cref="ArgumentNullException"><paramref name="screen" /> は <c>null</c> です。</exception>
        internal BaseWindowScreen(Screen screen)
        {
            // The constructor rejects a null screen, so every later member can read _screen
            // without checking it.
            _screen = Checker.ShouldNotBeNull(screen, 1);
        }

        /// <inheritdoc cref="BasePanelFormArea.Title"/>
        /// <exception cref="NotSupportedException">要求は対応していない。</exception>
        public string Title
        {
            get { return _screen.DeviceName; }
            // Each setter on this type throws NotSupportedException, because a monitor's name and
            // bounds cannot be changed from here.
            set { throw Checker.NotSupported(1); }
        }
        /// <inheritdoc cref="BaseWindowArea.OnScreenPoint"/>
        /// <exception cref="NotSupportedException">要求は対応していない。</exception>
        public SD::Point OnScreenPoint
        {
            // WorkingArea leaves out taskbars and docked windows, so this location and the size
            // below can differ from the monitor's full Bounds.
            get { return _screen.WorkingArea.Location; }
            set { throw Checker.NotSupported(1); }
        }
        /// <inheritdoc cref="BaseWindowArea.OnScreenSize"/>
        /// <exception cref="NotSupportedException">要求は対応していない。</exception>
        public SD::Size OnScreenSize
        {
            get { return _screen.WorkingArea.Size; }
            set { throw Checker.NotSupported(1); }
        }
        /// <inheritdoc cref="BasePanelFormArea.ToString"/>
        public override string ToString()
        {
            return _screen.DeviceName;
        }

    }

}
