/*
 * Extension methods for showing forms and dialogs. ShowDialogLocated picks where a modal form
 * appears, and the ShowSync overloads start a dialog in the background and return a synchronizer.
 * ShowDialogSelect and its variants run a selection window and return the chosen item, and
 * ParentControl climbs the control tree to the first ancestor of a given type. Two synchronizer
 * subclasses follow: one adds a typed selected item, the other a console form's colours, font and
 * text streams. Like FormSynchronizer, they send property writes through Invoke and read the form
 * directly.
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
    using global::System.Xml;

    using global::PelsaVan.Drawing;
    using global::PelsaVan.ComponentModel;
    using global::PelsaVan.ComponentModel.PelsaVanCore;

        public static class GuiSynchronizer
        {
            [EditorBrowsable(EditorBrowsableState.Never)]
            new public static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
            [EditorBrowsable(EditorBrowsableState.Never)]
            new public static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

            /// <summary>
            /// Cases are tried in order: explicit bounds, then random placement, then a
            /// CenterParent form with no owner, then a plain show with or without an owner. The
            /// bounds and random cases show the form without its owner. The first three cases leave
            /// the form's StartPosition changed.
            /// </summary>
            public static DialogResult ShowDialogLocated(this Form form, IWin32Window owner=null,bool random=false,Rectangle? bounds=null)
            { 
                if (bounds != null)
                { 
                    form.StartPosition = FormStartPosition.Manual;
                    form.Size = bounds.Value.Size; 
                    form.Location = bounds.Value.Location; 
                    return form.ShowDialog(); 
                }
                if (random)
                {
                    // Each screen is picked with a chance proportional to its free area, which is
                    // the working area minus the form's size, at least 0 each way. A random offset
                    // inside that free area then keeps the form within the working area, or at its
                    // top left corner when the form is larger.
                    Random rand = new Random();
                    var screens = Screen.AllScreens;
                    Func<Screen, Size> free = scr => new Size(Math.Max(0, scr.WorkingArea.Width - form.Width), Math.Max(0, scr.WorkingArea.Height - form.Height));
                    // r is drawn from 0 up to, but not including, the total free area, and each
                    // screen's area is subtracted until r drops to 0 or below. Example: free areas
                    // of 100 and 300 give a total of 400; r = 250 leaves 150 after the first
                    // screen and -150 after the second, so the second is picked. When the form is
                    // larger than every working area the total is 0, r is 0, and the first screen
                    // is used.
                    int r = rand.Next(screens.Select(scr =>
                    {
                            var s = free(scr);
                        return s.Width*s.Height;
                    }).Sum());
                    foreach (var screen in Screen.AllScreens)
                    {
                        var s = free(screen);
                        r -= s.Width * s.Height;
                        if(r<=0)
                        {
                            form.StartPosition = FormStartPosition.Manual;
                            // Random.Next(0) returns 0, so a zero free width or height puts the
                            // form on that edge of the working area.
                            s = new Size(rand.Next(s.Width) , rand.Next(s.Height) );
                            form.Location = screen.WorkingArea.Location + s;
                            return form.ShowDialog();
                        }
                    }
                }
                // Without an owner there is no parent to centre on, so the form is centred on the
                // screen instead.
                if (form.StartPosition == FormStartPosition.CenterParent && owner == null)
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                    return form.ShowDialog();
                }
                if (owner == null)
                {
                    return form.ShowDialog();
                }
                else
                {
                    var r = form.ShowDialog(owner);
                    return r;
                }
            }
            public static IDialogSynchronizer ShowSync(this CommonDialog form,ADialogSyncCallback callBack=null,IWin32Window owner=null)
            {
                return new DialogSynchronizer(form, owner, callBack);
            }

            public static IWindowSynchronizer ShowSync(this Form form,ADialogSyncCallback callBack=null, IWin32Window owner = null, bool random = false, Rectangle? bounds = null)
            {
                return new FormSynchronizer(form, callBack, owner, random, bounds);
            }
            /// <summary>
            /// The search starts at the parent, so the control itself is never returned.
            /// </summary>
            public static IWindow ParentWindow(this Control control)
            {
                var a= ParentControl<IWindow>(control.Parent);
                return a;
            }
            
            public static T ParentControl<T>(this Control control) where T:class
            {
                // Returns the control when it is a T; otherwise it climbs one Parent and repeats,
                // giving null once the chain ends.
                var a = control.Cash().TypeSwitch().Case((T cast) => cast).Default(() => control == null ? null : ParentControl<T>(control.Parent));
                return a;
            }
            /// <summary>
            /// The same item serves as the starting selection and as the result when the dialog
            /// isn't confirmed.
            /// </summary>
            public static T ShowDialogSelect<T>(this ISelectionWindow<T> windowForm,T defaultItem = default(T), IWin32Window owner = null,string title=null,bool random=false,Rectangle? bounds=null) { return ShowDialogSelectOrDefault(windowForm, defaultItem,defaultItem, owner,title,random,bounds); }
            public static T ShowDialogSelectOrDefault<T>(this ISelectionWindow<T> windowForm, T initialItem = default(T), T defaultResultItem = default(T), IWin32Window owner = null,string title=null, bool random=false, Rectangle? bounds=null)
            {
                Checker.ArgumentNotNull(windowForm);
                // The window must also be a Form, because it is shown as one.
                Checker.ArgumentTrue(windowForm is Form);
                var window = windowForm as Form;
                windowForm.Item = initialItem;
                if(title!=null)windowForm.Title=title;
                var r = window.ShowDialogLocated(owner,random,bounds);
                // Any result other than OK, such as Cancel from closing the window, returns
                // defaultResultItem instead of the window's item.
                if (r != DialogResult.OK) { return defaultResultItem; }
                return windowForm.Item;
            }
            public static bool ShowTrueOrFalseDialog(this string checkString,IWin32Window owner = null)
            {
                // Starts at false and falls back to false, so only a confirmed true selection
                // returns true.
                var a = WindowForms.Check(checkString).ShowDialogSelect(false,owner);
                return a;
            }

            public static IProgressControl ToValid(this IProgressControl prog)
            {
                // A null progress control is replaced by ProgressControlNull.Null, so callers can
                // use the result without a null check.
                return prog ?? ProgressControlNull.Null;
            }
            public static IProgressControl ProgressControl(IWin32Window owner = null, bool random = false, Rectangle? bounds = null)
            {
                return new ProgressControlTopLevel(owner,random,bounds);
            }


        }

        /// <summary>
        /// Adds the selection window's item. Reads go straight to the window, while writes go
        /// through Invoke and are dropped while the window is hidden.
        /// </summary>
        internal class FormSynchronizer<T> : FormSynchronizer, IWindowSynchronizer<T>
        {

            private readonly ISelectionWindow<T> _window;

            internal FormSynchronizer(ISelectionWindow<T> window, ADialogSyncCallback callBack = null, IWin32Window owner = null, bool random = false, Rectangle? bounds = null)
                : base((Form)window, callBack, owner, random, bounds)
            {
                _window = window;
            }

            public T Item { get { return _window.Item; } set { Invoke(() => _window.Item = value); } }
            public DialogResult DialogResult => _window.DialogResult;
            public bool UseStrictSelection { get { return _window.UseStrictSelection; } set { Invoke(() => _window.UseStrictSelection=value); } }
        }
        /// <summary>
        /// Runs a console form in the background; its text streams can be replaced per synchronizer
        /// without touching the form.
        /// </summary>
        internal sealed class ConsoleSynchronizer : FormSynchronizer, IConsoleWindow
        {
            private TextWriter _out = null;
            private TextReader _in = null;
            private readonly ConsoleForm _form;

            internal ConsoleSynchronizer(ConsoleForm form, ADialogSyncCallback callBack = null, IWin32Window owner = null, bool random = false, Rectangle? bounds = null) : base(form,callBack,owner,random,bounds)
            {
                _form = form;
            }
            /// <summary>
            /// Runs directly on the calling thread, not through Invoke; the wait is in
            /// milliseconds.
            /// </summary>
            public string ReadLine(int waitTimeMs) { return _form.ConsoleReadLine(waitTimeMs); }

            /// <summary>
            /// An assigned writer or reader takes precedence until ResetIO, or a null assignment,
            /// brings back the form's own.
            /// </summary>
            public TextWriter Out { get { return _out ?? _form.Out; } set { _out = value; } }
            public TextReader In { get { return _in ?? _form.In; } set { _in = value; } }
            public void ResetIO() { _out = null; _in = null; }

            public Color ForegroundColor { get { return _form.ConsoleForeColor; } set { Invoke(() => _form.ConsoleForeColor = value); } }
            public Color BackgroundColor { get { return _form.ConsoleBackColor; } set { Invoke(() => _form.ConsoleBackColor = value); } }
            public Font Font { get { return _form.ConsoleFont; } set { Invoke(() => _form.ConsoleFont = value); } }

        }
}
