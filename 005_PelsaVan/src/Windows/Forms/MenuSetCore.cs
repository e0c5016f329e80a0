/*
 * Builds the menu layer shared by the program's pages. The base class hooks a page's menu strip,
 * status strip, context menu, settings import and export, and Alt-key menu toggling. It also adds
 * a screen-capture camera whose timer repeats captures while video mode is on. Menu and tool strip
 * entries are declared as attributes on public methods and properties, positioned by the index
 * constants. A generic subclass creates the content control itself and copies console text into a
 * status label until the page closes. The data subclass adds opening and saving through a list of
 * IOBinder entries and keeps one current binder-and-file pair, from which Save, the page title and
 * the last-access setting are derived.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing;
using PelsaVan;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.IO;
using PelsaVan.Reflection;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace PelsaVan.Windows.Forms
{
    public abstract class MenuSetCore : NonElement
    {
        /// <summary>
        /// Special string arguments recognised by MenuSetWithData.Open(object): accept a new empty
        /// page without loading anything, show an open-file dialog, or reopen the last accessed
        /// file.
        /// </summary>
        public const string ExpectNewPage = "#NEW EMPTY PAGE";
        public const string ExpectFileOpen = "#EXPECTS TO OPEN FILE";
        public const string ExpectLastFileOpen = "#EXPECTS TO OPEN LAST FILE";
        protected MenuSetCore(PageInfo/*!*/ page, Control/*!*/ content)
        {
            Checker.ArgumentNotNull(page, 1);
            Checker.ArgumentNotNull(content, 1);

            this._page = page;
            this._content = content;
            // The menu and status controls are captured once here; KeyDown, MenuBar and StatusBar
            // later toggle their visibility directly.
            this._menu = page.GetMenuControl(StripPlace.Menu);
            this._status = page.GetMenuControl(StripPlace.Status);
            this._page.SetToolStripVisualizersLabels(__s_visual, "Tools");
            this._page.AddMenu(this);
            {
                // The context menu is attached only when the page supplies one for
                // indexContextMain; otherwise the content control keeps whatever it had.
                ContextMenuStrip content_menu = page.GetContextMenu(indexContextMain);
                if (content_menu != null)
                {
                    this._content.ContextMenuStrip = content_menu;
                }
            }
            // Import reads the menu control's settings from a file derived from the menu and this
            // set, then this object's own settings, and only then runs the SettingImported hook,
            // so overrides see the loaded values.
            this._page.SettingImported += (Control menu) =>
            {
                ApplicationSettingValues.Import(menu, ApplicationSettingValues.ToFile(menu, this));
                ApplicationSettingValues.Import(this);
                this.SettingImported();
            };
            // Export mirrors the import order: the SettingExporting hook runs first, so overrides
            // can update values before they are written.
            this._page.SettingExporting += (Control menu) =>
            {
                this.SettingExporting();
                ApplicationSettingValues.Export(this);
                ApplicationSettingValues.Export(menu, ApplicationSettingValues.ToFile(menu, this));
            };
            this.PageInfo.Loaded += () =>
            {
                // Key handling is attached only if the content sits inside a Form once the page
                // has loaded. KeyPreview lets the form see keys before the focused child does. The
                // delegates are kept in locals so the same instances can be removed when the page
                // closes.
                if (this._content.TopLevelControl is Form form)
                {
                    var key_down = new KeyEventHandler(this.KeyDown);
                    var key_up = new KeyEventHandler(this.KeyUp);
                    form.KeyPreview = true;
                    form.KeyDown += key_down;
                    form.KeyUp += key_up;
                    this.PageInfo.Closed += () =>
                    {
                        form.KeyDown -= key_down;
                        form.KeyUp -= key_up;
                    };
                }
            };
            // The timer starts disabled. While video mode is on, each 50 ms tick calls CameraTake,
            // which gives about 20 captures per second. It is stopped and disposed when the page
            // closes.
            var timer = new System.Windows.Forms.Timer()
            {
                Enabled = false,
            };
            timer.Tick += (_, __) => 
            {
                this.CameraTake();
            };
            timer.Interval = 50;
            this.PageInfo.Closed += () =>
            {
                timer.Enabled = false;
                timer.Dispose();
            };
            // Switching video on also switches auto save on, so every captured frame is written to
            // a file; switching it off disables both.
            this._take_video.ValueChanged += () =>
            {
                this._auto_save.Value = this._take_video.Value;
                timer.Enabled = this._take_video.Value;
            };

            // The title is the trimmed type name from ToString followed by the page index; for
            // example, "Text" with index 2 gives "Text2".
            this.PageInfo.Title = this.ToString() + this.PageInfo.Index;
        }
        protected internal Control Content
        {
            get
            {
                return this._content;
            }
        }
        protected PageInfo PageInfo
        {
            get
            {
                return this._page;
            }
        }
        protected virtual void SettingImported()
        {
        }
        protected virtual void SettingExporting()
        {
        }
        /// <summary>
        /// Returning true marks the key as handled and skips the base Alt-key menu logic in
        /// KeyDown.
        /// </summary>
        protected virtual bool CatchKeyDown(KeyEventArgs e)
        {
            return false;
        }
        protected virtual void CatchKeyUp(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Non-null only while the menu was shown temporarily by Alt and must hide again when it
        /// loses focus; KeyDown also reads it as the sign that the next Alt press should return
        /// focus to the content.
        /// </summary>
        private EventHandler _delete_menu;
        private void KeyUp(object sender, KeyEventArgs e)
        {
            this.CatchKeyUp(e);
        }
        /// <summary>
        /// Trace with the menu hidden: Alt shows and focuses the menu and stores a Leave handler. A
        /// second Alt focuses the content, the menu's Leave fires, and the handler hides the menu
        /// and clears itself. If the menu was already visible, it is only focused and no handler is
        /// stored.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            if (this.CatchKeyDown(e)) return;
            // Keys.Menu is the Alt key; every other key falls through unhandled.
            if (e.KeyValue != (int)Keys.Menu) return;
            if (this._delete_menu == null)
            {
                var flag = this._menu.Visible;
                this._menu.Visible = true;
                this._menu.Focus();
                if (!flag)
                {
                    this._delete_menu = (_, __) =>
                    {
                        this._menu.Visible = false;
                        this._menu.Leave -= this._delete_menu;
                        this._delete_menu = null;
                    };
                    this._menu.Leave += this._delete_menu;
                }
            }
            else
            {
                this._content.Focus();
            }
        }


        /// <summary>
        /// Positioned one slot before ExportSetting within the File group.
        /// </summary>
        [MenuStripItem(indexFileSetting - 1, indexFile)]
        public void ImportSetting()
        {
            this._page.ImportSetting();
        }
        [MenuStripItem(indexFileSetting, indexFile)]
        public void ExportSetting()
        {
            this._page.ExportSetting();
        }
        [MenuStripItem(indexFileExit, indexFile, "File",
            Shortcut = Keys.F4 | Keys.Alt)]
        [StatusStripItem(0, Text = "X")]
        public void Exit()
        {
            this._page.ClosePage();
        }

        [MenuStripItem(0x0201, indexVisual)]
        public void ChangeTransparency()
        {
            var form = this.PageInfo.Window;
            if (form != null)
            {
                // The dialog works in transparency, opacity being its complement: it offers 0 to
                // 0.8 with two decimals, preset to the current 1 - Opacity. Choosing 0.25 sets
                // Opacity to 0.75. Nothing happens when the page has no window.
                form.Opacity = 1 - OperationInfoConverter.ToDouble(WindowForms.ValueInput(0m, 0.8m, 2, this.PageInfo.WindowTransparency).
                    ShowDialogSelectOrDefault(1 - (decimal)form.Opacity, 1 - (decimal)form.Opacity, this.PageInfo.Window));
            }
        }
        [MenuStripItem(0x0202, indexVisual)]
        public ValueWatcher<bool> BlackTransparent
        {
            get
            {
                return this.PageInfo.WindowBlackTransparent;
            }
        }
        [MenuStripItem(0x0203, indexVisual)]
        public ValueWatcher<bool> WhiteTransparent
        {
            get
            {
                return this.PageInfo.WindowWhiteTransparent;
            }
        }
        [MenuStripItem(0x0204, indexVisual)]
        public ValueWatcher<bool> TopMost
        {
            get
            {
                return this.PageInfo.WindowTopMost;
            }
        }


        /// <summary>
        /// Each set owns its own capture frame and image viewer; the viewer starts out showing the
        /// logo.
        /// </summary>
        private readonly DialogFormCore _frame = WindowForms.Frame();
        private readonly ImageViewForm _camera_view = WindowForms.ImageView(Resources.Logo.Image, null, null, false);
        [MenuStripItem(0x0401, indexVisual,
            Shortcut = Keys.PrintScreen | Keys.Control | Keys.Alt)]
        [ToolStripItem(1, 0, Text = "Frame", BaseText = "CameraStrip")]
        public DialogFormCore CameraFrame
        {
            get
            {
                return this._frame;
            }
        }

        [ToolStripItem(2, 0, Text = "Take")]
        [MenuStripItem(0x0402, indexVisual, Shortcut = Keys.PrintScreen | Keys.Control)]
        public void CameraTake()
        {
            // When the frame is open, only its client panel is captured; otherwise the whole page
            // is captured.
            var screen = this._frame.Visible ?
                ScreenLocater.PrintScreen(this._frame.PanelClient) :
                ScreenLocater.PrintScreen(this._page);
            this._camera_view.SetImage(screen);
            if (this.CameraAutoSave.Value)
            {
                // Auto save uses the viewer's current image IO and file when they are set, and
                // otherwise JPEG into output/camera/camera.jpeg under the desktop. A timestamp
                // down to milliseconds is appended to the base name, so video frames taken 50 ms
                // apart get distinct files.
                var io = this._camera_view.CurrentImageIO ?? __image_io;
                var file = (this._camera_view.CurrentImageFile ?? __image_file).
                    ChangeName((name, ext) => name + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss.fff") + ext, FileExtensionOptions.Single);
                io.Save(file, screen, FileOpenOptions.Backup);
            }
        }
        [ToolStripItem(3, 0, Text = "Image")]
        [MenuStripItem(0x0403, indexVisual)]
        public ImageViewForm CameraImage
        {
            get
            {
                return this._camera_view;
            }
        }
        private readonly ValueWatcher<bool> _auto_save = new ValueWatcher<bool>();
        [MenuStripItem(0x0404, indexVisual)]
        [ToolStripItem(4, 0, Text = "AutoSave")]
        public ValueWatcher<bool> CameraAutoSave
        {
            get
            {
                return this._auto_save;
            }
        }

        private readonly ValueWatcher<bool> _take_video = new ValueWatcher<bool>();
        [ToolStripItem(5, 0, Text = "●")]
        [MenuStripItem(0x0405, indexVisual)]
        public ValueWatcher<bool> CameraTakeVideo
        {
            get
            {
                return this._take_video;
            }
        }


        [MenuStripItem(indexInnerCoreLast - 1, indexVisual, __s_visual,
            Shortcut = Keys.LButton | Keys.MButton | Keys.Back | Keys.Shift | Keys.Alt,
            ValueExportable = true)]
        public bool MenuBar
        {
            get
            {
                return this._menu.Visible;
            }
            set
            {
                // Setting the bar explicitly drops any pending Alt auto-hide handler, so the
                // chosen visibility is not undone when the menu loses focus.
                this._menu.Visible = value;
                this._menu.Leave -= this._delete_menu;
                this._delete_menu = null;
            }
        }
        [MenuStripItem(indexInnerCoreLast, indexVisual,
            Shortcut = Keys.LButton | Keys.MButton | Keys.Back | Keys.Alt,
            ValueExportable = true)]
        public bool StatusBar
        {
            get
            {
                return this._status.Visible;
            }
            set
            {
                this._status.Visible = value;
            }
        }


        [MenuStripItem(indexInnerCoreLast, indexSeparator, "Help")]
        public void Version()
        {
            WindowForms.VersionView(this.VersionImageImpl(), this.VersionNameImpl(), true).ShowDialogLocated(this._page.Window, false);
        }
        protected virtual Image VersionImageImpl()
        {
            return Resources.Logo.Image;
        }
        protected virtual string VersionNameImpl()
        {
            // Removes "MenuSet" first and then any remaining "Menu" from the type string to name
            // the version dialog.
            return this.GetType().ToTypeString().Replace("MenuSet", "").Replace("Menu", "");
        }


        public override string ToString()
        {
            // Removes every "Menu", "Set" and "Core" from the type string; for example,
            // "TextMenuSet" becomes "Text". The constructor uses this text for the page title and
            // the file dialogs use it in their captions.
            return this.ToTypeString().Replace("Menu", "").Replace("Set", "").Replace("Core", "");
        }

        private static readonly IFileIO<Image> __image_io = Files.Image(ImageFormat.Jpeg);
        private static readonly FileInfo __image_file = Files.DeskTop.GetRelativeFile("./output/camera/camera.jpeg");
        protected const int indexInnerCoreLast = 0x0808;
        protected const int indexSeparator = 0x40;
        private const string __s_visual = "Visual";
        protected const int indexContextMain = 0;
        protected const int indexFile = 0x00;
        protected const int indexFileSetting = 0x0802;
        protected const int indexFileExit = 0x1001;
        protected const int indexVisual = 0x020;
        protected const int indexToolCamera = 0;
        protected const int indexHelp = 0x040;
        private readonly Control _menu;
        private readonly Control _status;
        private readonly PageInfo _page;
        private readonly Control _content;
    }

    public abstract class MenuSetCore<TControl> : MenuSetCore
        where TControl : Control, new()
    {
        protected new TControl Content
        {
            get
            {
                // The cast holds because the only constructor passes a new TControl() to the base.
                return (TControl)base.Content;
            }
        }
        protected MenuSetCore(PageInfo page) : base(page, new TControl()) 
        {
            // The subscription is removed on close, so a closed page no longer receives console
            // text updates.
            Consoles.OriginalObserver.TextChanged += this.UpdateMessage;
            this.PageInfo.Closed += () =>
            {
                Consoles.OriginalObserver.TextChanged -= this.UpdateMessage;
            };
        }
        /// <summary>
        /// The text is read on the calling thread and then assigned through Invoke on the content
        /// control's UI thread. Any exception, such as Invoke on a control without a handle, is
        /// ignored and the label keeps its previous text.
        /// </summary>
        private void UpdateMessage(PelsaVan.Text.StringChangedRanges range, IndexRange __)
        {
            try
            {
                var text = Consoles.OriginalObserver.Text;
                Content.Invoke((Action)(() =>
                {
                    this._message.Text = text;
                }));
            }
            catch (Exception)
            {
            }
        }

        [StatusStripItem(260)]
        public ToolStripStatusLabel Message
        {
            get
            {
                return this._message;
            }
        }
        private readonly ToolStripStatusLabel _message = new ToolStripStatusLabel();
    }


    public abstract class MenuSetWithData<TControl> : MenuSetCore<TControl>
        where TControl : Control, new() 
    {
        protected abstract IEnumerable<IOBinder> CreateBinders();

        protected MenuSetWithData(PageInfo page) : base(page)
        {
            var file_types = this.CreateBinders();
            // The binders are created once, during construction; a null sequence is rejected
            // before FileTypes is built.
            Checker.ArgumentNotNull(file_types, 1);
            this._file_types = file_types.Where().ToArrayCast<IOBinder>().ToReadOnlyCollection();
        }
        protected ReadOnlyCollection<IOBinder> FileTypes
        {
            get
            {
                return this._file_types;
            }
        }
        private readonly ReadOnlyCollection<IOBinder> _file_types;
        /// <summary>
        /// Holds a null binder and a null file until an open or save succeeds; CurrentFile reports
        /// null whenever the binder is null.
        /// </summary>
        private KeyValuePair<IOBinder, FileInfo> _current = default;
        public TKind GetDefaultFileType<TKind>() where TKind : class, IFileKind
        {
            // Looks through FileTypes and then the current binder, and returns the first whose
            // Base is a TKind, or null if none is.
            var value = this.FileTypes.ConcatItem(this.CurrentFileType).Where().
                Select(kind => kind.Base as TKind).Where().FirstOrDefault();
            return value;
        }
        public IOBinder CurrentFileType
        {
            get
            {
                return this._current.Key;
            }
        }
        public FileInfo CurrentFile
        {
            get
            {
                return this.CurrentFileType == null ? null : this._current.Value;
            }
        }

        [ApplicationSetting]
        public string LastAccessFileName
        {
            get
            {
                // The value is stored relative to the executable's directory. It prefers the open
                // file over the remembered one, and a null assignment is ignored so the remembered
                // file is not cleared.
                var file = this.CurrentFile ?? this._last_access_file;
                return file == null ? null : Files.ExeFile.Directory.GetRelativePath(file);
            }
            set
            {
                if (value == null) return;
                this._last_access_file = Files.ExeFile.Directory.GetRelativeFile(value);
            }
        }
        public FileInfo LastAccessFile
        {
            get
            {
                var file = this._current.Value ?? this._last_access_file;
                return file;
            }
        }
        private FileInfo _last_access_file;

        /// <summary>
        /// Order of checks: an existing path string or FileInfo is opened with extension checking,
        /// then the three sentinel strings are tested. Any other non-null argument is offered to
        /// each binder until one accepts it. That last branch returns false even when a binder
        /// accepts.
        /// </summary>
        public bool Open(object arg)
        {
            if (this.OpenFile(arg as string, true) || this.OpenFile(arg as FileInfo, true))
            {
                return true;
            }
            else if (arg is string && arg.ToString() == MenuSetCore.ExpectNewPage)
            {
                return true; /*accept no do*/
            }
            else if (arg is string && arg.ToString() == MenuSetCore.ExpectFileOpen)
            {
                return this.OpenCore();
            }
            else if (arg is string && arg.ToString() == MenuSetCore.ExpectLastFileOpen && this.LastAccessFile != null)
            {
                // Reached only when a last accessed file is known; otherwise the argument falls
                // through to the binders.
                return this.OpenFile(this.LastAccessFile, true);
            }
            else if (arg != null)
            {
                foreach (var kind in this.FileTypes)
                {
                    if (kind.SetData(arg)) break;
                }
            }
            return false;
        }
        public bool OpenFile(string filePath, bool checkType = false)
        {
            if (filePath == null) return false;
            // Missing files return false before any binder is chosen or any dialog appears.
            if (!File.Exists(filePath)) return false;
            var bol = this.OpenFile(filePath.ToFile(), checkType);
            return bol;
        }
        public bool OpenFile(FileInfo file, bool checkType = false)
        {
            if (file == null || !file.Exists) return false;
            // OpenFile has already rejected a null or nonexistent file, so MakeFilePair only has
            // to choose a binder.
            var pair = this.MakeFilePair(file, checkType);
            var bol = this.OpenCore(pair);
            return bol;
        }
        private bool OpenCore()
        {
            // Shows a file dialog over all binders, preset to the current file and binder; a
            // cancelled dialog is expected to yield an empty pair, which OpenCore rejects.
            var pair = this.FileTypes.GetFile(FileOpenOptions.Select, this.CurrentFile, "Select Open File " + this.ToString(), this.CurrentFileType);
            var bol = this.OpenCore(pair);
            return bol;
        }
        /// <summary>
        /// On success the pair becomes current, the title becomes the file name and CheckClose is
        /// cleared. A false LoadAndSet leaves the state untouched, and an exception is reported
        /// through Checker.Inform and returns false.
        /// </summary>
        private bool OpenCore(KeyValuePair<IOBinder, FileInfo> pair)
        {
            if (pair.Key == null || pair.Value == null) return false;
            try
            {
                var result = pair.Key.LoadAndSet(pair.Value);
                if (!result) return false;
                {
                    this._current = pair;
                    this.PageInfo.Title = pair.Value.Name;
                    this.PageInfo.CheckClose.Value = false;
                    return true;
                }
            }
            catch (Exception exc)
            {
                Checker.Inform(exc);
            }
            return false;
        }

        private KeyValuePair<IOBinder, FileInfo> MakeFilePair(FileInfo file, bool checkType)
        {
            if (file == null) return default;
            var type = this.CurrentFileType;
            // Without checkType, an existing current binder is reused whatever the extension.
            // Otherwise the extension is matched without its dot (".txt" is tested as "txt"), with
            // the current binder tried first. If nothing matches, the current binder is used, or
            // else the first binder.
            if (checkType || type == null)
            {
                type = this.FileTypes.ConcatInFirst(new[] { type }).Where().Where(kind => kind.Base.Extensions.Contains(file.Extension.TrimStart('.'))).
                    FirstOrDefault(type ?? this.FileTypes.FirstOrDefault());
            }
            if (type == null) return default;
            var pair = TypeInference.Cash(file).WithKey(type);
            return pair;
        }

        protected virtual FileOpenOptions SaveOption
        {
            get
            {
                return FileOpenOptions.Backup;
            }
        }
        /// <summary>
        /// Unlike OpenFile, this does not require the file to exist, so it can create new files.
        /// </summary>
        public bool Save(FileInfo file, bool checkType = false)
        {
            var pair = this.MakeFilePair(file, checkType);
            var bol = this.SaveCore(pair);
            return bol;
        }
        /// <summary>
        /// A successful save makes this pair current, so a later Save writes to the same file with
        /// the same binder; a failed save leaves the previous pair in place.
        /// </summary>
        private bool SaveCore(KeyValuePair<IOBinder, FileInfo> pair)
        {
            if (pair.Key == null || pair.Value == null) return false;
            try
            {
                pair.Key.SaveData(pair.Value, this.SaveOption);
                {
                    this._current = pair;
                    this.PageInfo.Title = pair.Value.Name;
                    this.PageInfo.CheckClose.Value = false;
                    return true;
                }
            }
            catch (Exception exc)
            {
                Checker.Inform(exc);
            }
            return false;
        }
        [MenuStripItem(indexFile + 2, indexFile, Shortcut = Keys.Control | Keys.O)]
        public virtual void Open()
        {
            this.OpenCore();
        }
        [MenuStripItem(indexFile + 3, indexFile, Shortcut = Keys.Control | Keys.S)]
        public virtual void Save()
        {
            // With nothing opened or saved yet, the current pair is empty and SaveCore returns
            // false, so the Save As dialog is shown instead; a failed write also falls back to it.
            if (this.SaveCore(this._current)) 
            {
                return;
            }
            this.SaveAs();
        }
        [MenuStripItem(indexFile + 4, indexFile)]
        public virtual void SaveAs()
        {
            // SaveOption (Backup by default) is combined with the Save flag for the dialog and
            // file request.
            var pair = this.FileTypes.GetFile(FileOpenOptions.Save | this.SaveOption, this.CurrentFile, "Select Save File " + this.ToString(), this.CurrentFileType);
            this.SaveCore(pair);
        }
    }
}
