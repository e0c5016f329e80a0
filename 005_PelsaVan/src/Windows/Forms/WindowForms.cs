/*
 * Static entry points that create the library's windows, screen wrappers, tab windows and
 * selection dialogs. It also links a ValueWatcher<bool> in both directions to a control's Visible,
 * Enabled or Checked state. Each SetSync method copies control changes into the watcher and
 * watcher changes back into the control. It then takes the control's current state as the starting
 * value and records the control with Bind, so that a second call returns false. Forms and WPF
 * windows bound for visibility get a closing handler that hides them instead of closing them. The
 * splash window is kept in one static field, and showing a new splash hides the old one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Drawing;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms {
    public static class WindowForms {
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) {
            return object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) {
            return object.ReferenceEquals(objA, objB);
        }
        public static IConsoleWindow Console {
            get { return Consoles.__default; }
        }
        /// <summary>
        /// The ConsoleForm is wrapped in a ConsoleSynchronizer, and the synchronizer is what
        /// callers get; a null title keeps the form's default text.
        /// </summary>
        public static IConsoleWindow ConsoleImitation(string title = null, string nextCheck = "\u3000>", ADialogSyncCallback callBack = null, IWin32Window owner = null, TextWriter switchWriter = null, TextReader switchReader = null) {
            var window = new ConsoleForm(nextCheck, switchWriter, switchReader);
            if (title != null) window.Text = title;
            var screen = new ConsoleSynchronizer(window, callBack, owner);
            return screen;
        }
        /// <summary>
        /// The default of -1 and any index outside AllScreens both give the primary screen; with
        /// two screens, index 2 returns the primary screen. A new wrapper is made on each call.
        /// </summary>
        public static IOnScreen Screen(int index = -1) {
            var screens = System.Windows.Forms.Screen.AllScreens;
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            if (0 <= index && index < screens.Length) screen = screens[index];
            return new BaseWindowScreen(screen);
        }
        public static IOnScreen PrimaryScreen {
            get { return WindowForms.Screen(); }
        }
        public static IOnScreen DeskTop {
            get { return new BaseWindowScreens(); }
        }
        /// <summary>
        /// Unlike PrimaryScreen and DeskTop, which build a new object on each get, the cursor
        /// wrapper is a single shared instance.
        /// </summary>
        private static readonly IOnScreen __cursor = new BaseCursor();
        public static IOnScreen Cursor {
            get { return __cursor; }
        }
        public static IPanel WindowArea(this Form form) {
            Checker.ArgumentNotNull(form);
            return new BasePanelFormArea(form);
        }
        public static IWindow WindowArea(Window window) {
            Checker.ArgumentNotNull(window);
            return new BaseWindowArea(window);
        }

        public static ImageViewForm ImageView(this MetaImageBuilder image, string text = null, string title = null, bool clickClose = false) {
            var window = new ImageViewForm(image, text, clickClose);
            if (title != null) window.Text = title;
            return window;
        }
        public static ImageViewForm ImageView(this Image image, string text = null, string title = null, bool clickClose = false) {
            var window = new ImageViewForm(image, text, clickClose);
            if (title != null) window.Text = title;
            return window;
        }
        public static ImageViewForm VersionView(Image image, string name = null, bool clickClose = false) {
            var writer_0 = new StringWriter();
            var writer_1 = new StringWriter();
            writer_0.WriteInformation(null, AssemblyInfoFormats.VersionFull | AssemblyInfoFormats.CopyRight);
            if (name != null) {
                writer_1.WriteLine(name);
                writer_1.WriteLine();
            }
            writer_1.WriteInformation(null, AssemblyInfoFormats.VersionFull | AssemblyInfoFormats.AllInformation | AssemblyInfoFormats.Link);
            writer_1.WriteLine();
            writer_1.WriteLine();
            writer_1.WriteLine("Including :");
            foreach (var item in ModuleInfoExtensions.GetAssemblies(CompilerOptions.TreatExternalsAsComponents)) {
                writer_1.WriteInformation(item, AssemblyInfoFormats.VersionFull | AssemblyInfoFormats.LineInformations | AssemblyInfoFormats.CopyRight);
                writer_1.WriteLine();
            }

            return ImageView(image, writer_1.ToString(), writer_0.ToString(), clickClose);
        }
        public static DialogFormCore Frame() {
            return new FrameForm();
        }
        /// <summary>
        /// MatrixGridView and TextEditor pick from this list by position through the indices below,
        /// so reordering it changes which page they open.
        /// </summary>
        private static IEnumerable<TabForm.IContentsFactory> DefaultPages() {
            yield return MatrixGridMenuSet.PageFactory(true);
            yield return MatrixGridMenuSet.PageFactory(false);
            yield return ColoringTextMenuSet.PageFactory();
        }
        public static TabForm TabPages(TabForm.IContentsFactory @default = null, bool allowOtherPagesCreation = true, params TabForm.IContentsFactory[] creationAdditionalList) {
            var items = Enumerable.Empty<TabForm.IContentsFactory>();
            if (allowOtherPagesCreation) {
                items = DefaultPages();
                if (creationAdditionalList != null) {
                    items = items.Concat(creationAdditionalList);
                }
            }

            var window = new TabForm(items);
            if (@default!=null) {
                window.AddPage(@default);
            }
            return window;
        }

        public static TabForm TabPage (Func<PageInfo,Control> contentsMaker, string name = null, bool useFile = false) {
            Checker.ArgumentNotNull(contentsMaker);
            // With a name, one factory is used both as the opening page and as a creatable page
            // type, so the user can open more of it. Without a name, nothing is creatable and the
            // maker is added directly as a single page.
            if (name != null) {
                var factory = TabForm.PageFactory(name, (page, _)=>contentsMaker(page), useFile:useFile);
                var window = TabPages(factory, true, factory);
                return window;
            } else {
                var window = TabPages(null, false);
                window.AddPage(contentsMaker);
                return window;
            }
        }
        public static TabForm TabPage<T> (Func<PageInfo, T> contentsMaker, string name = null, bool useFile = false) where T : MenuSetCore {
            Checker.ArgumentNotNull(contentsMaker);
            if (name != null) {
                var factory = TabForm.PageFactory(name, (page, _)=>contentsMaker(page), useFile:useFile);
                var window = TabPages(factory, true, factory);
                return window;
            } else {
                var window = TabPages(null, false);
                window.AddPage(contentsMaker);
                return window;
            }
        }

        /// <summary>
        /// Positions in DefaultPages: 0 is the matrix grid factory built with true, 1 the one built
        /// with false, 2 the colouring text page.
        /// </summary>
        private static int __expand_matrix = 0;
        private static int __non_expand_matrix = 1;
        private static int __text_editor = 2;
        public static TabForm MatrixGridView(object matrix = null, bool expand = true, bool otherPages = false)  {
            var window = TabPages(null, otherPages);
            // With otherPages the TabForm already holds DefaultPages, so the page is named by
            // index. Otherwise its list is empty and the factory itself is taken from a fresh
            // DefaultPages array.
            if (otherPages) {
                window.AddNewPage(expand ? __expand_matrix : __non_expand_matrix, matrix);
            } else {
                var factories = DefaultPages().ToArray();
                window.AddNewPage(factories[expand ? __expand_matrix : __non_expand_matrix], matrix);
            }
            return window;
        }
        public static TabForm TextEditor(object text = null, bool otherPages = false)  {
            var window = TabPages(null, otherPages);
            if (otherPages) {
                window.AddNewPage(__text_editor, text);
            } else {
                var factories = DefaultPages().ToArray();
                window.AddNewPage(factories[__text_editor], text);
            }
            return window;
        }

        public static ISelectionWindow<FileInfo> FileBrowser(IFileKind filter) {
            return new FileBrowserForm(filter);
        }
        public static ISelectionWindow<IEnumerable<FileInfo>> FilesBrowser(IFileKind filter) {
            return new FileBrowserForm(filter, multiSelect: true);
        }
        public static ISelectionWindow<KeyValuePair<IFileKind, FileInfo>> FileBrowser(IFileKind defalutFilter, IEnumerable<IFileKind> otherFilters) {
            Checker.ArgumentNotNull(otherFilters);
            return new FileBrowserForm(defalutFilter, otherFilters);
        }
        public static ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>> FilesBrowser(IFileKind defalutFilter, IEnumerable<IFileKind> otherFilters) {
            Checker.ArgumentNotNull(otherFilters);
            return new FileBrowserForm(defalutFilter, otherFilters, true);
        }
        /// <summary>
        /// The cast picks the IEnumerable overload; without it the params overload would call
        /// itself.
        /// </summary>
        public static ISelectionWindow<KeyValuePair<IFileKind, FileInfo>> FileBrowser(IFileKind defalutFilter, params IFileKind[] otherFilters) {
            var wondow = FileBrowser(defalutFilter, (IEnumerable<IFileKind>)otherFilters);
            return wondow;
        }
        public static ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>> FilesBrowser(IFileKind defalutFilter, params IFileKind[] otherFilters)  {
            var wondow = FilesBrowser(defalutFilter, (IEnumerable<IFileKind>)otherFilters);
            return wondow;
        }
        public static ISelectionWindow<DirectoryInfo> FolderBrowser(IEnumerable<DirectoryInfo> roots = null) {
            return new FolderBrowserForm(roots);
        }
        public static ISelectionWindow<Color> ColorBrowser() {
            return new ColorBrowserForm();
        }
        public static ISelectionWindow<bool> Check(string checkString = null) {
            return new CheckForm(checkString);
        }
        public static ISelectionWindow<string> TextInput(bool multilLine = false) {
            return new TextInputForm(multilLine);
        }
        public static ISelectionWindow<decimal> ValueInput(decimal min, decimal max, int decimalPlace = 0, ValueWatcher<decimal> sync = null) {
            return new ValueInputForm(min, max, decimalPlace, sync);
        }

        /// <summary>
        /// Bound objects that are a Form or Window lose the closing canceler, and the binding set
        /// is cleared. The handlers added by the SetSync methods stay attached.
        /// </summary>
        public static void UnbindClosingCanceler(this ValueWatcher<bool> value) {
            Checker.NotNull(value);
            value.UnbindAll(obj => {
                obj.Cash().TypeSwitch<object>()
                   .Case<Form>(form => form.FormClosing -= FormClosingCanseler)
                   .Case<Window>(window => window.Closing -= WindowClosingCanseler);
            });
        }
        /// <summary>
        /// Returns false without changes if the control is already bound, so handlers are never
        /// attached twice.
        /// </summary>
        public static bool SetSyncVisible(this ValueWatcher<bool> value, UIElement control) {
            Checker.NotNull(value);
            Checker.ArgumentNotNull(control);
            if (value.IsBinding(control)) {
                return false;
            }
            var window = control as Window;
            if (window != null) {
                // Removing before adding keeps exactly one canceler on the window even if an
                // earlier binding was undone.
                window.Closing -= WindowClosingCanseler;
                window.Closing += WindowClosingCanseler;
            }
            control.IsVisibleChanged += (_, __) => value.Value = control.IsVisible;
            // False maps to Collapsed, not Hidden, so the element gives up its layout space.
            value.ValueChanged += () => control.Visibility = (value.Value) ? Visibility.Visible : Visibility.Collapsed;
            // Assigned after both handlers are attached, so the watcher starts from the control's
            // state; an unchanged value raises nothing.
            value.Value = control.IsVisible;
            value.Bind(control);
            return true;
        }
        public static bool SetSyncVisible(this ValueWatcher<bool> value, Control control) {
            Checker.NotNull(value);
            Checker.ArgumentNotNull(control);
            if (value.IsBinding(control)) {
                return false;
            }
            var form = control as Form;
            if (form != null) {
                form.FormClosing -= FormClosingCanseler;
                form.FormClosing += FormClosingCanseler;
            }
            control.VisibleChanged += (_, __) => value.Value = control.Visible;
            value.ValueChanged += () => control.Visible = value.Value;
            value.Value = control.Visible;
            value.Bind(control);
            return true;
        }
        public static bool SetSyncEnabled(this ValueWatcher<bool> value, Control control) {
            Checker.NotNull(value);
            Checker.ArgumentNotNull(control);
            if (value.IsBinding(control)) {
                return false;
            }
            control.EnabledChanged += (_, __) => value.Value = control.Enabled;
            value.ValueChanged += () => control.Enabled = value.Value;
            value.Value = control.Enabled;
            value.Bind(control);
            return true;
        }
        public static bool SetSyncEnabled(this ValueWatcher<bool> value, ToolStripItem strip) {
            Checker.NotNull(value);
            Checker.ArgumentNotNull(strip);
            if (value.IsBinding(strip)) {
                return false;
            }
            strip.EnabledChanged += (_, __) => value.Value = strip.Enabled;
            value.ValueChanged += () => strip.Enabled = value.Value;
            value.Value = strip.Enabled;
            value.Bind(strip);
            return true;
        }
        /// <summary>
        /// Only ToolStripMenuItem and ToolStripButton carry Checked; any other strip gets false and
        /// no binding. CheckOnClick lets a click toggle the state, which then flows into the
        /// watcher.
        /// </summary>
        public static bool SetSyncChecked(this ValueWatcher<bool> value, ToolStripItem strip) {
            Checker.NotNull(value);
            Checker.ArgumentNotNull(strip);
            if (value.IsBinding(strip)) {
                return false;
            }
            var menu = strip as ToolStripMenuItem;
            if (menu != null) {
                menu.CheckOnClick = true;
                menu.CheckedChanged += (_, __) => value.Value = menu.Checked;
                value.ValueChanged += () => menu.Checked = value.Value;
                value.Value = menu.Checked;
                value.Bind(strip);
                return true;
            }
            var button = strip as ToolStripButton;
            if (button != null) {
                button.CheckOnClick = true;
                button.CheckedChanged += (_, __) => value.Value = button.Checked;
                value.ValueChanged += () => button.Checked = value.Value;
                value.Value = button.Checked;
                value.Bind(strip);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every close request is turned into a hide. Hiding fires VisibleChanged, so a bound
        /// watcher becomes false and the form can be shown again later.
        /// </summary>
        private static void FormClosingCanseler(object sender, FormClosingEventArgs e) {
            e.Cancel = true;
            var form = sender as Form;
            if (form != null) {
                form.Visible = false;
            }
        }
        /// <summary>
        /// Same as FormClosingCanseler for WPF windows, collapsing the window instead of closing
        /// it.
        /// </summary>
        private static void WindowClosingCanseler(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            var window = sender as Window;
            if (window != null) {
                window.Visibility = Visibility.Collapsed;
            }
        }

        private static Form _splash = null;
        public static void ShowSplashWindow() {
            // TransparencyKey equals the back colour, so pixels of that colour are see-through;
            // the form is borderless, 70% opaque and sized to the logo.
            var splash = new Form();
            var bitmap = Resources.Logo.Image;
            splash.BackgroundImage = bitmap;
            splash.StartPosition = FormStartPosition.CenterScreen;
            splash.FormBorderStyle = FormBorderStyle.None;
            splash.AllowTransparency = true;
            splash.Opacity = 0.7f;
            splash.TransparencyKey = splash.BackColor;
            splash.ClientSize = bitmap.Size;

            // Any earlier splash is hidden before the field is replaced, so only one is tracked at
            // a time.
            DeleteSplashWindow();
            splash.Show();
            _splash = splash;
        }
        public static void DeleteSplashWindow() {
            // The field is taken and cleared first, so repeated calls do nothing. The splash is
            // only hidden, and errors go to Inform instead of propagating.
            var splash = _splash; _splash = null;
            try {
                if (splash != null && splash.Visible) {
                    splash.Visible = false;
                }
            } catch (Exception ex) {
                ex.Inform();
            }
        }
    }
}
