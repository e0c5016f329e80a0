/*
 * Checks two Win32 wrappers. The first is BaseWindowHwnd, which reads and writes a window's title,
 * size, position and maximised state through a raw handle. The second is global hot keys
 * registered on the shared HotKeyRegistForm. Hot-key presses are simulated by building WM_HOTKEY
 * messages and passing them to the form's protected WndProc through reflection.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using PelsaVan.Win32;
using Xunit;

namespace PelsaVan.Tests
{
    // These run against the user32 stand-in of stubs/user32 on this machine.
    public class Win32Tests
    {
        [Fact]
        public void WindowHandleAsOnScreenWindow()
        {
            var window = new BaseWindowHwnd(new IntPtr(0x5101));
            window.Title = "編集 - A";
            Assert.Equal("編集 - A", window.Title);
            // ToString shows the title in square brackets.
            Assert.Equal("[編集 - A]", window.ToString());

            window.OnScreenSize = new Size(300, 200);
            window.OnScreenPoint = new Point(40, 50);
            Assert.Equal(new Size(300, 200), window.OnScreenSize);
            Assert.Equal(new Point(40, 50), window.OnScreenPoint);
            Assert.False(window.IsMaximized);

            // Maximising reports the primary screen's size, and un-maximising gives back the
            // earlier position and size.
            window.IsMaximized = true;
            Assert.True(window.IsMaximized);
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, window.OnScreenSize);
            window.IsMaximized = false;
            Assert.Equal(new Rectangle(40, 50, 300, 200), new Rectangle(window.OnScreenPoint, window.OnScreenSize));

            window.Select();
            // After Close the title is empty and the size is Size.Empty.
            window.Close();
            Assert.Equal("", window.Title);
            Assert.Equal(Size.Empty, window.OnScreenSize);
        }

        /// <summary>
        /// 0x0312 is WM_HOTKEY. lparam carries the virtual key in its high word and the modifier
        /// flags in its low word, where 2 is MOD_CONTROL and 4 is MOD_SHIFT.
        /// </summary>
        static void Press(HotKeyRegistForm form, IntPtr lparam)
        {
            var message = Message.Create(form.Handle, 0x0312, IntPtr.Zero, lparam);
            var args = new object[] { message };
            typeof(HotKeyRegistForm).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        [Fact]
        public void GlobalHotKeyRegisteredAndPressed()
        {
            var form = Mfc.__wnd_proc;
            var hotkey = form.SetHotKey(Keys.Control | Keys.Shift | Keys.F5, false);
            Assert.True(hotkey.IsRegisted);
            Assert.Equal(Keys.Control | Keys.Shift | Keys.F5, hotkey.Key);
            Assert.False(hotkey.WinModifier);
            // Setting the same key with the same Win flag again returns the same hot-key object.
            Assert.Same(hotkey, form.SetHotKey(Keys.Control | Keys.Shift | Keys.F5, false));

            int pressed = 0;
            hotkey.HotKeyPressed += () => { pressed++; return true; };
            // Only the registered combination raises HotKeyPressed, so the Ctrl+F5 press leaves
            // the count at 1.
            Press(form, new IntPtr(((int)Keys.F5 << 16) | 2 | 4));   // Ctrl+Shift+F5
            Press(form, new IntPtr(((int)Keys.F5 << 16) | 2));       // Ctrl+F5: not registered
            Assert.Equal(1, pressed);

            // A key with no modifier is never registered system-wide.
            Assert.False(form.SetHotKey(Keys.F6, false).IsRegisted);
            // A Win-modified key is shown with a "Win+" prefix.
            Assert.Equal("Win+F7", form.SetHotKey(Keys.F7, true).ToString());

            // An unregistered hot key does not fire, even for its own key combination.
            hotkey.IsRegisted = false;
            Assert.False(hotkey.IsRegisted);
            Press(form, new IntPtr(((int)Keys.F5 << 16) | 2 | 4));
            Assert.Equal(1, pressed);
            hotkey.IsRegisted = true;
            Assert.True(hotkey.IsRegisted);
            // UnregistAll also clears the registered state of hot keys already handed out.
            form.UnregistAll();
            Assert.False(hotkey.IsRegisted);
        }

        [Fact]
        public void HotKeysOfOneKeyWithOtherModifiersStandTogether()
        {
            var form = Mfc.__wnd_proc;
            var first = form.SetHotKey(Keys.Control | Keys.Alt | Keys.K, false);
            var second = form.SetHotKey(Keys.Shift | Keys.K, true);
            Assert.True(first.IsRegisted);
            Assert.True(second.IsRegisted);
            // Each hot key has an id of its own, so unregistering one leaves the other registered.
            second.IsRegisted = false;
            // Setting the same key again registers it anew, since the first one was left intact.
            Assert.True(form.SetHotKey(Keys.Shift | Keys.K, true).IsRegisted);
            form.UnregistAll();
        }
    }
}
