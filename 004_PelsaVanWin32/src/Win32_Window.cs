/*
 * Wraps native window handles and system-wide hotkeys in managed objects. BaseWindowHwnd passes
 * each property read or write for its one stored handle to Mfc, so nothing is cached and every
 * read reflects the window at that moment. GlobalHotKey holds a key, a Win flag and its handlers.
 * A hidden HotKeyRegistForm registers each hotkey through Mfc._RegisterHotKey, stores it under the
 * lParam that WM_HOTKEY will carry, and runs its handlers from WndProc. A hotkey counts as
 * registered only while its _owner points at a form, and the form sets and clears that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using VARTYPE = System.UInt16;

namespace PelsaVan.Win32
{
    internal sealed class BaseWindowHwnd : PelsaVan.ComponentModel.PelsaVanCore.NonElement, PelsaVan.Windows.Forms.IWindow, System.Windows.Forms.IWin32Window, PelsaVan.Windows.Forms.IOnScreen
    {
        private readonly IntPtr _hwnd;

        internal BaseWindowHwnd(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        public IntPtr Handle { get { return _hwnd; } }

        public bool IsMaximized
        {
            get
            {
                var window_bounds = Mfc.GetWindowBounds(_hwnd);

                // True only when the window's bounds exactly equal some screen's full Bounds, so a
                // window even one pixel smaller or offset reads as not maximized.
                var all = System.Windows.Forms.Screen.AllScreens.Any(scr => scr.Bounds == window_bounds);

                return all;
            }
            set
            {
                Mfc.Show(_hwnd, value ? ShowOption.Maximize : ShowOption.Restore);
            }
        }

        public void Select()
        {
            Mfc.SetForeground(_hwnd);
        }

        public void Close()
        {
            Mfc.Close(_hwnd);
        }

        public string Title
        {
            get { return Mfc.GetWindowText(_hwnd); }
            set { Mfc.SetWindowText(_hwnd, value); }
        }
        public System.Drawing.Point OnScreenPoint
        {
            get
            {
                var point = Mfc.GetWindowBounds(_hwnd).Location;

                return point;
            }
            set
            {
                // Moves the window but keeps its size: the current size is read back first, then
                // the whole rectangle is written.
                Mfc.SetWindowBounds(_hwnd, new System.Drawing.Rectangle(value, this.OnScreenSize));
            }
        }
        public System.Drawing.Size OnScreenSize
        {
            get
            {
                var size = Mfc.GetWindowBounds(_hwnd).Size;

                return size;
            }
            set
            {
                // Mirrors the OnScreenPoint setter: the current location is read and kept while
                // only the size changes.
                Mfc.SetWindowBounds(_hwnd, new System.Drawing.Rectangle(this.OnScreenPoint, value));
            }
        }

        public override string ToString()
        {
            return "[" + this.Title + "]";
        }
    }

    /// <summary>
    /// Four ints in sequential layout, in the same order as the native RECT's left, top, right and
    /// bottom.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LpRect
    {
        private int _x;
        private int _y;
        private int _goal_x;
        private int _goal_y;

        /// <summary>
        /// 返回零矩形（X:0,Y:0,Width:0,Height:0）
        /// </summary>
        public static LpRect ZeroRect()
        {
            return new LpRect() { _x = 0, _y = 0, _goal_x = 0, _goal_y = 0 };
        }

        public int X { get { return _x; } }

        public int Y { get { return _y; } }

        /// <summary>
        /// 矩形右边缘的X值（注意：包括该点，类似于[x,x']）
        /// </summary>
        public int EndX { get { return _goal_x; } }

        /// <summary>
        /// 矩形下边缘的Y值（注意：包括该点，类似于[x,x']）
        /// </summary>
        public int EndY { get { return _goal_y; } }

        /// <summary>
        /// Width is the plain difference, e.g. X 10 and EndX 110 give 100.
        /// </summary>
        public int Width { get { return _goal_x - _x; } }

        public int Height { get { return _goal_y - _y; } }
    }

    /// <summary>
    /// 实现了一个系统级调用的全局快捷键。
    /// </summary>
    public class GlobalHotKey : PelsaVan.ComponentModel.PelsaVanCore.NonElement
    {
        /// <summary>
        /// key为快捷键列表中的按键。
        /// ModifierKeys表示加减组合。
        /// modifierWindows用于设置是否是windows系统快捷键。所谓win系统快捷键，表示类似 win+R/win+E/win+D/ 等快捷键。
        /// 注意：win快捷键至少要有一个win系统加减。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="modifierWindows"></param>
        internal GlobalHotKey(Keys key, bool modifierWindows)
        {
            _key = key;
            _modifier_windows = modifierWindows;
            _owner = null;
            _hot_key_pressed = null;
        }

        /// <summary>
        /// Setting true asks Mfc.__wnd_proc to register this hotkey, and setting false asks the
        /// current owner to drop it. Either request can fail quietly, so read the property back to
        /// learn the outcome. Setting the value it already has does nothing.
        /// </summary>
        public bool IsRegisted
        {
            get
            {
                return _owner != null;
            }
            set
            {
                if (value && _owner == null) Mfc.__wnd_proc.Regist(this);
                if (!value && _owner != null) _owner.Unregist(this);
            }
        }

        private readonly Keys _key;

        public Keys Key
        {
            get { return _key; }
        }

        private readonly bool _modifier_windows;

        public bool WinModifier
        {
            get { return _modifier_windows; }
        }

        /// <summary>
        /// Set by HotKeyRegistForm.Regist on success and cleared by Unregist; IsRegisted is derived
        /// from it.
        /// </summary>
        internal HotKeyRegistForm _owner;            

        private Func<bool> _hot_key_pressed;

        public event Func<bool> HotKeyPressed
        {
            add
            {
                // Lock-free add: the combined delegate is stored only if the field still holds the
                // delegate that was read. Otherwise the loop retries, so concurrent subscribers
                // are not lost.
                Func<bool> origin, result;
                do
                {
                    origin = _hot_key_pressed;
                    result = origin + value;
                } while (Interlocked.CompareExchange(ref _hot_key_pressed, result, origin) != origin);
            }
            remove
            {
                // Same retry loop for removal; removing a handler that was never added leaves the
                // list unchanged.
                Func<bool> origin, result;
                do
                {
                    origin = _hot_key_pressed;
                    result = origin - value;
                } while (Interlocked.CompareExchange(ref _hot_key_pressed, result, origin) != origin);
            }
        }

        /// <summary>
        /// Returns false when no handler is attached. With several handlers, all of them run and
        /// the last one's result decides whether WndProc treats the message as handled.
        /// </summary>
        public bool OnHotKeyPressed()
        {
            return _hot_key_pressed != null && _hot_key_pressed();
        }

        public override string ToString()
        {
            return (_modifier_windows ? "Win+" : "") + _key;
        }
    }

    /// <summary>
    /// 在WndProc中触发已注册的快捷键，提供消息源。
    /// </summary>
    internal class HotKeyRegistForm : System.Windows.Forms.Form
    {
        private const int WM_HOTKEY = 0x0312;

        /// <summary>
        /// Builds the value Windows puts in WM_HOTKEY's lParam: modifier flags in the low word and
        /// the virtual-key code in the high word. For Ctrl+Alt+A the modifiers are 2|1 = 3 and the
        /// key is 0x41, giving 0x00410003. That value is also the dictionary key WndProc looks up.
        /// </summary>
        private static IntPtr ToKeyLParam(Keys key, bool modifierWindows)
        {
            uint l = 0;
            l |= ToModifier(key, modifierWindows);
            l |= ToUInt(key) << 16;

            var u = new IntPtr((int)l);

            return u;
        }

        /// <summary>
        /// Maps Keys modifier bits to the Win32 MOD_ALT (1), MOD_CONTROL (2), MOD_SHIFT (4) and
        /// MOD_WIN (8) flags. The Win flag comes only from the separate bool, because Keys has no
        /// Windows modifier flag.
        /// </summary>
        private static uint ToModifier(Keys key, bool modifierWindows)
        {
            uint modifier = 0;
            if ((key & Keys.Control) != 0) modifier |= 2;
            if ((key & Keys.Shift) != 0) modifier |= 4;
            if ((key & Keys.Alt) != 0) modifier |= 1;
            if (modifierWindows) modifier |= 8;

            return modifier;
        }

        /// <summary>
        /// Keeps the low byte, which is the virtual-key code, and drops the modifier bits that Keys
        /// stores higher up: Keys.Control|Keys.A is 0x20041 and yields 0x41.
        /// </summary>
        private static uint ToUInt(Keys key)
        {
            uint intval = ((uint)key) & 0xff;
            return intval;
        }

        private static int ToID(Keys key, bool modifierWindows)
        {
            // The id keeps the virtual-key code in the low byte and the modifier flags above it,
            // and forces the top two bits of 16, landing in 0xC000–0xCFFF, so each key and
            // modifier set has its own id.
            int intval = (int)(ToModifier(key, modifierWindows) << 8 | ToUInt(key)) | 0xc000;
            // For Ctrl+Alt+A this is 0x300 | 0x41 | 0xC000 = 0xC341.
            return intval;
        }

        public HotKeyRegistForm()
        {
            // A fully transparent form kept out of the taskbar, used only as the window whose
            // handle receives WM_HOTKEY.
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            _hot_keys = new Dictionary<IntPtr, GlobalHotKey>();
        }

        ~HotKeyRegistForm()
        {
            this.UnregistAll();
        }

        private Dictionary<IntPtr, GlobalHotKey> _hot_keys;

        protected sealed override void WndProc(ref System.Windows.Forms.Message m)
        {
            try
            {
                // A hotkey message is swallowed only when a matching hotkey's handlers return
                // true. Otherwise it goes to the base handler, and so does a message whose handler
                // throws, with the exception discarded.
                if (m.Msg == WM_HOTKEY && _hot_keys.ContainsKey(m.LParam) && _hot_keys[m.LParam].OnHotKeyPressed()) return;
            }
            catch (Exception)
            {
            }
            base.WndProc(ref m);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Hotkeys are released before the base close handling runs, so none stay registered
            // against the closed form's handle.
            this.UnregistAll();
            base.OnClosed(e);
        }

        /// <summary>
        /// Returns the hotkey already stored for the same key and Win flag instead of making a
        /// second one. A newly created hotkey is returned even if registration failed, so callers
        /// should check IsRegisted. The nested lock in Regist is fine because Monitor locks are
        /// reentrant on the same thread.
        /// </summary>
        public GlobalHotKey SetHotKey(Keys key, bool modifierWindows)
        {
            lock (_hot_keys)
            {
                var lparam = ToKeyLParam(key, modifierWindows);

                if (_hot_keys.ContainsKey(lparam))
                {
                    return _hot_keys[lparam];
                }
                else
                {
                    var hotkey = new GlobalHotKey(key, modifierWindows);
                    this.Regist(hotkey);
                    return hotkey;
                }
            }
        }

        /// <summary>
        /// Does nothing when no hotkey with this key and Win flag is stored.
        /// </summary>
        public void RemoveHotKey(Keys key, bool modifierWindows)
        {
            lock (_hot_keys)
            {
                var lparam = ToKeyLParam(key, modifierWindows);

                if (_hot_keys.ContainsKey(lparam))
                {
                    this.Unregist(_hot_keys[lparam]);
                }
            }
        }

        public void Regist(GlobalHotKey hotkey)
        {
            lock (_hot_keys)
            {
                if (hotkey == null) throw new ArgumentNullException();

                var modifier = ToModifier(hotkey.Key, hotkey.WinModifier);

                // A hotkey with no modifier at all is refused, and one already owned by any form
                // is left alone.
                if (hotkey.IsRegisted || modifier == 0) return;

                var lparam = ToKeyLParam(hotkey.Key, hotkey.WinModifier);
                var key_ulong = ToID(hotkey.Key, hotkey.WinModifier);
                var key_raw = ToUInt(hotkey.Key);

                // The dictionary entry and _owner are set only after the native registration
                // succeeds, so a failed call leaves no trace.
                var success = Mfc._RegisterHotKey(this.Handle, key_ulong, modifier, key_raw);
                if (success)
                {
                    _hot_keys.Add(lparam, hotkey);
                    hotkey._owner = this;
                }
            }
        }
        public void Unregist(GlobalHotKey hotkey)
        {
            lock (_hot_keys)
            {
                if (hotkey == null) throw new ArgumentNullException();

                // Unregistration uses the id built by ToID; if the native call fails, _owner and
                // the dictionary entry remain.
                var key_id = ToID(hotkey.Key, hotkey.WinModifier);

                var success = Mfc._UnregisterHotKey(this.Handle, key_id);
                if (success)
                {
                    hotkey._owner = null;

                    var lparam = ToKeyLParam(hotkey.Key, hotkey.WinModifier);

                    if (_hot_keys.ContainsKey(lparam))
                    {
                        _hot_keys.Remove(lparam);
                    }
                }
            }
        }

        public void UnregistAll()
        {
            // The values are copied to an array first because each IsRegisted = false reaches
            // Unregist, which removes entries from _hot_keys while the loop runs.
            var all = _hot_keys.Values.ToArray();
            foreach (var item in all)
            {
                item.IsRegisted = false;
            }
        }
    }
}
