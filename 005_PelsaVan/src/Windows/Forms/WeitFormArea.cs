/*
 * Adapts a WinForms Form and a WPF Window to a common set of window members: handle, focus, close,
 * maximize state, title, position and size. Each adapter holds a reference to the wrapped window
 * and forwards most calls to it. The two adapters handle position differently. The Form adapter
 * moves the form itself. The WPF adapter offsets the window's render transform through one reused
 * MatrixTransform, so the window's Left and Top stay unchanged. BasePanelFormArea also exposes
 * virtual members and the wrapped form, so subclasses can change how maximizing, placement and
 * adding controls work.
 */
using System;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
using SD = System.Drawing;
using SM = System.Windows.Media;

namespace PelsaVan.Windows.Forms
{
    /// <summary>WinForms の Form を Window に見立てたオブジェクトを表します。</summary>
    internal class BasePanelFormArea : PelsaVanCore.NonElement, IPanel
    {
        private readonly System.Windows.Forms.Form _form;
        /// <summary>
        /// Gives subclasses direct access to the wrapped form, which they need when they override
        /// the virtual members.
        /// </summary>
        protected System.Windows.Forms.Form FormCore { get { return _form; } }

        /// <summary>特定の Window コントロールを表す <see cref="System.Windows.Forms.Form"/> をラップして、<see cref="BasePanelFormArea"/> クラスのインスタンスを初期化します。</summary>
        public BasePanelFormArea(System.Windows.Forms.Form form)
        {
            // A null form is rejected here, so no other member needs to check _form.
            Checker.ArgumentNotNull(form, 1); _form = form;
        }
        /// <summary> ウィンドウ ハンドルを取得する。</summary>
        /// <value>このウィンドウのハンドル。</value>
        public IntPtr Handle { get { return _form.Handle; } }

        /// <summary> ウィンドウにフォーカスを与えて、ユーザーがクリック操作をしなくとも直接触れるように設定する。 </summary>
        public void Select() { _form.Select(); }

        /// <summary> ウィンドウを閉じる。 </summary>
        public void Close() { _form.Close(); }

        /// <summary> ウィンドウが最大化状態であるかどうかを取得したり設定する。 </summary>
        /// <value>
        ///   <see langword="true"/> は最大化されている場合で、<see langword="false"/> はそうでない場合。
        /// </value>
        public virtual bool IsMaximized
        {
            // The base class always reports false and ignores assignments. Only an override can
            // give maximizing a real effect.
            get { return false; }
            set { }
        }
        /// <summary> タイトルバーに表示される文字列を取得したり設定する。 </summary>
        /// <value>文字列。</value>
        public string Title
        {
            get { return _form.Text; }
            set { _form.Text = value; }
        }

        /// <summary> 画面上の位置を取得したり設定する。 </summary>
        /// <value>座標。</value>
        public virtual SD::Point OnScreenPoint
        {
            // For a top-level form, Location is in screen coordinates. For a form hosted inside
            // another control, it is relative to that parent.
            get { return _form.Location; }
            set { _form.Location = value; }
        }

        /// <summary> 画面上の大きさを取得したり設定する。 </summary>
        /// <value>大きさ。</value>
        public virtual SD::Size OnScreenSize
        {
            get { return _form.Size; }
            set { _form.Size = value; }
        }

        /// <summary> <see cref="Title"/> を返す。</summary>
        public override string ToString()
        {
            return NumberFormatOptions.ToCatched(Title, "[]");
        }
        /// <summary>
        /// Virtual so that a subclass can place the control somewhere other than the form's own
        /// Controls collection.
        /// </summary>
        public virtual void AddControl(System.Windows.Forms.Control control) { _form.Controls.Add(control); }
    }

    /// <summary> WPF の Window を表します。 </summary>
    internal class BaseWindowArea : PelsaVanCore.NonElement, IWindow
    {
        private readonly IntPtr _handle;
        private readonly System.Windows.Window _window;
        /// <summary>
        /// One MatrixTransform is created per adapter and reused by every OnScreenPoint assignment.
        /// </summary>
        private readonly SM.MatrixTransform _matrix = new SM.MatrixTransform();

        /// <summary>特定の Window コントロールを表す <see cref="System.Windows.Window"/> をラップして、<see cref="BaseWindowArea"/> クラスのインスタンスを初期化します。</summary>
        public BaseWindowArea(System.Windows.Window window)
        {
            Checker.ArgumentNotNull(window, 1);
            _window = window;
            // The handle is captured once, at construction. WindowInteropHelper gives IntPtr.Zero
            // if the native window does not exist yet, and this stored value is never read again
            // from the helper.
            _handle = new System.Windows.Interop.WindowInteropHelper(_window).Handle;
        }

        /// <summary> ウィンドウ ハンドルを取得する。</summary>
        /// <value>このウィンドウのハンドル。</value>
        public IntPtr Handle { get { return _handle; } }

        /// <summary> ウィンドウにフォーカスを与えて、ユーザーがクリック操作をしなくとも直接触れるように設定する。 </summary>
        public void Select() { _window.Focus(); }

        /// <summary> ウィンドウを閉じる。 </summary>
        public void Close() { _window.Close(); }

        /// <summary> ウィンドウが最大化状態であるかどうかを取得したり設定する。 </summary>
        /// <value>
        ///   <see langword="true"/> は最大化されている場合で、<see langword="false"/> はそうでない場合。
        /// </value>
        public bool IsMaximized
        {
            get { return _window.WindowState == System.Windows.WindowState.Maximized; }
            set
            {
                // Assigning false only restores Normal when the window is maximized. A minimized
                // window stays minimized.
                if (value)
                    _window.WindowState = System.Windows.WindowState.Maximized;
                else if (_window.WindowState == System.Windows.WindowState.Maximized)
                    _window.WindowState = System.Windows.WindowState.Normal;
            }
        }

        /// <summary> タイトルバーに表示される文字列を取得したり設定する。 </summary>
        /// <value>文字列。</value>
        public string Title
        {
            get { return _window.Title; }
            set { _window.Title = value; }
        }

        /// <summary> 画面上の位置を取得したり設定する。 </summary>
        /// <value>座標。</value>
        public SD::Point OnScreenPoint
        {
            get
            {
                // Reads the offsets of whatever RenderTransform is currently set, not the window's
                // Left and Top. Fractional offsets are truncated, so an OffsetX of 10.7 comes back
                // as 10.
                var pt = new SD::Point((int)_window.RenderTransform.Value.OffsetX, (int)_window.RenderTransform.Value.OffsetY);
                return pt;
            }
            set
            {
                // Matrix is a struct, so the code copies it, edits the copy and assigns it back.
                // Setting the point to (10, 20) gives OffsetX 10 and OffsetY 20 and leaves the
                // scale and skew values as they were.
                var m = _matrix.Matrix;
                m.OffsetX = value.X;
                m.OffsetY = value.Y;
                _matrix.Matrix = m;
                // Assigning the shared transform replaces any other RenderTransform the window had
                // before.
                _window.RenderTransform = _matrix;
            }
        }

        /// <summary> 画面上の大きさを取得したり設定する。 </summary>
        /// <value>大きさ。</value>
        public SD::Size OnScreenSize
        {
            get
            {
                // Width and Height are WPF device-independent units, and casting them to int drops
                // the fraction.
                var sz = new SD::Size((int)_window.Width, (int)_window.Height);
                return sz;
            }
            set
            {
                _window.Width = value.Width;
                _window.Height = value.Height;
            }
        }

        /// <summary> <see cref="Title"/> を返す。</summary>
        public override String ToString()
        {
            return NumberFormatOptions.ToCatched(Title, "[]");
        }
    }

}
