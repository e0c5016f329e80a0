/*
 * Image viewer dialog that stretches an Image over a picture box as its background, with an
 * optional caption laid on top. It reports the pointer position in image pixels, the colour of the
 * bitmap pixel under a mouse-up, and the zoom percentage. SetImage is the entry point for new
 * content and resets size, bitmap and builder state, so a MetaImageBuilder must be stored after it
 * runs. Load and save go through binders whose chosen binder and file become the current binding,
 * and the menu also copies and pastes through the clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Data;
using PelsaVan.Drawing;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Runtime;

namespace PelsaVan.Windows.Forms
{
    public class ImageViewForm : DialogFormCore
    {
        /// <summary>
        /// Binders for every image file IO plus one for metafile builders; their Load and Save
        /// return the binder-file pair kept in _bind_info.
        /// </summary>
        readonly IEnumerable<IOBinder> _binders;

        /// <summary>
        /// Window size applied in OnLoad: the image size, or a larger size when the caption has
        /// several lines.
        /// </summary>
        Size _initial_size;
        /// <summary>
        /// Stays 1 by 1 while no image is shown, so the divisions in picturebox_location,
        /// OnSizeChanged and SizeRatioFix keep a nonzero divisor.
        /// </summary>
        Size _img_size;
        /// <summary>
        /// Set only when the shown image is a Bitmap; it gates the pixel readout and the bitmap
        /// copy.
        /// </summary>
        Bitmap _bmp;
        /// <summary>
        /// Builder behind a metafile image, used by copy and by the metafile binder; every
        /// SetImage(Image) call clears it.
        /// </summary>
        MetaImageBuilder _meta;

        readonly Label _label;
        readonly OnScreenMove _panel_move;

        /// <summary>
        /// The chained constructor calls SetImage, which clears _meta, so the builder can only be
        /// stored after it has run.
        /// </summary>
        public ImageViewForm(MetaImageBuilder meta, string text, bool clickClose) : this(meta.Finalize(), text, clickClose)
        {
            _meta = meta;
        }

        /// <summary>
        /// Binder and file from the last load or save; the default pair (both null) when there is
        /// none, as after a paste.
        /// </summary>
        KeyValuePair<IOBinder, FileInfo> _bind_info;
        public ImageViewForm(Image image, string text, bool clickClose)
        {
            Checker.ArgumentNotNull(image, 1);
            InitializeComponent();

            SetImage(image);

            // Read after SetImage, which may have replaced the picture box backdrop with one
            // derived from the bitmap.
            var background = pictureBox_main.BackColor;
            _initial_size = _img_size;
            if (text != null)
            {
                _label = new Label();
                _label.Text = text;
                // XOR with 0xFFFFFF inverts red, green and blue but keeps alpha, so a white
                // FFFFFFFF backdrop gives black text.
                _label.ForeColor = Color.FromArgb(0xFFFFFF ^ background.ToArgb());
                // ARGB 0 is fully transparent, so the picture shows through the label.
                _label.BackColor = Color.FromArgb(0);
                _label.TextAlign = ContentAlignment.MiddleCenter;
                _label.Dock = DockStyle.Fill;
                if (text.Contains("\n"))
                {
                    // A multi-line caption enlarges the window rather than the font: an image of
                    // 100x50 with a preferred label size of 200x30 gives scale = max(2, 0.6) = 2,
                    // and the initial size becomes 100x50 × 3 = 300x150.
                    var scale = Math.Max(
                        _label.PreferredWidth / (float)_img_size.Width,
                        _label.PreferredHeight / (float)_img_size.Height);
                    _initial_size = _img_size.Mul(scale * 1.5f).ToSize();
                }
                else
                {
                    // A single line scales the font so the text would fit the image, then halves
                    // it: an image of 200x100 with a preferred size of 50x20 gives min(4, 5) = 4,
                    // so a 9-point font becomes 18 points.
                    var font_scale = Math.Min(
                        _img_size.Width / (float)_label.PreferredWidth,
                        _img_size.Height / (float)_label.PreferredHeight);

                    _label.Font = _label.Font.ChangeSize(_label.Font.Size * font_scale / 2f);
                }
                // The label docks over the whole picture box and hides its mouse events, so it
                // forwards them; the pixel readout is forwarded only for bitmaps.
                if(_bmp != null)_label.MouseUp += pictureBox_main_MouseUp;
                _label.MouseMove += pictureBox_main_MouseMove;
                _label.AutoSize = false;
                pictureBox_main.Controls.Add(_label);
            }
            _panel_move = new OnScreenMove(PanelClient);
            _panel_move.SetEvent(statusStrip_main);
            

            // The canSave lambdas are evaluated at save time, so they see whatever image or
            // builder is current then; each binder loads through SetImage.
            _binders = Files.ImagesIO().ConcatItem().Select(io => io.Bind(SetImage, () => DataImage, canSave: () => DataImage != null)).ConcatInFirst(
                Files.MetaImage().Bind(SetImage, () => _meta, canSave: () => _meta != null));

            // Without a caption the picture box takes the click.
            if (clickClose)
                (_label ?? (Control)pictureBox_main).Click += (_, __) => Close();
        }

        public Image DataImage
        {
            get { return pictureBox_main.BackgroundImage; }
        }
        /// <summary>
        /// The result is false when the finalized image is null or its size cannot be read; the
        /// builder is still stored.
        /// </summary>
        public bool SetImage(MetaImageBuilder meta)
        {
            Checker.ArgumentNotNull(meta, 1);
            var res = SetImage(meta.Finalize());
            _meta = meta;
            return res;
        }
        /// <summary>
        /// Returns false for a null image, or for an image whose Size throws, in which case the
        /// exception message becomes the window caption.
        /// </summary>
        public bool SetImage(Image image)
        {
            // Reset first so that a null or failed image leaves no stale bitmap, builder or size
            // behind.
            _img_size = new Size(1, 1);
            _bmp = null;
            _meta = null;
            if (image == null)
            {
                pictureBox_main.BackgroundImage = null;
                return false;
            }

            var background = this.BackColor;
            _bmp = image as Bitmap;
            if (_bmp != null)
            {
                pictureBox_main.MouseUp += pictureBox_main_MouseUp;
                background = Colors.BackColor(_bmp, background);
            }
            else
            {
                pictureBox_main.MouseUp -= pictureBox_main_MouseUp;
                _toolStripStatusLabel_argb.Visible = false;
                _toolStripStatusLabel_argb_value.Visible = false;
            }

            // On failure the picture box keeps its previous image and backdrop.
            try { _img_size = image.Size; }
            catch (Exception e) { this.Text = e.Message; return false; }

            pictureBox_main.BackColor = background;
            pictureBox_main.BackgroundImage = image;
            return true;
        }
        /// <summary>
        /// Null when nothing is bound, or when the bound binder's Base is not an
        /// IFileIO&lt;Image&gt;.
        /// </summary>
        public IFileIO<Image> CurrentImageIO
        {
            get {
                if (_bind_info.Key == null)
                    return null;
                return _bind_info.Key.Base as IFileIO<Image>;
            }
        }
        /// <summary>
        /// The file is reported only together with an image IO, so a file bound through another
        /// binder yields null.
        /// </summary>
        public FileInfo CurrentImageFile
        {
            get
            {
                if (CurrentImageIO == null) return null;
                return _bind_info.Value;
            }
        }

        protected OnScreenMove PanelMove { get { return _panel_move; } }

        /// <summary>
        /// Client height below the picture box, which is the status strip band: 406 − 376 = 30 at
        /// the designed size.
        /// </summary>
        protected override int InValidClientBottom
        {
            get { return ClientSize.Height - pictureBox_main.Height; }
        }

        /// <summary>
        /// Maps control coordinates to image pixels because the image is stretched: a
        /// 192-pixel-wide image in a 384-wide box maps ex 100 to x 50.
        /// </summary>
        void picturebox_location(int ex, int ey, out int x, out int y)
        {
            x = (int)(ex * _img_size.Width / (double)pictureBox_main.Width);
            y = (int)(ey * _img_size.Height / (double)pictureBox_main.Height);
        }
        private void pictureBox_main_MouseUp(object sender, MouseEventArgs e)
        {
            int x, y;
            picturebox_location(e.X, e.Y, out x, out y);
            if (_bmp != null && 0 <= x && x < _bmp.Width && 0 <= y && y < _bmp.Height)
            {
                var argb = _bmp.GetPixel(x, y);

                _toolStripStatusLabel_argb_value.Text = argb.A.ToString("X2") + " " + argb.R.ToString("X2") + " " + argb.G.ToString("X2") + " " + argb.B.ToString("X2");
                // A channel sum below 0x180 (an average below 128) shows the text in the colour
                // itself; brighter colours use their RGB inverse, so white FFFFFFFF appears black.
                if (argb.R + argb.G + argb.B < 0x180)
                    _toolStripStatusLabel_argb_value.ForeColor = argb;
                else
                    _toolStripStatusLabel_argb_value.ForeColor = Color.FromArgb(argb.ToArgb() ^ 0xffffff);
            }
        }
        private void pictureBox_main_MouseMove(object sender, MouseEventArgs e)
        {
            int x, y;
            picturebox_location(e.X, e.Y, out x, out y);
            _toolStripStatusLabel_location.Text = x + " x " + y;
        }


        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // While fixed mode is on, every resize reapplies the fitting ratio.
            if (IsSizeRatioFixed)
            {
                SizeRatioFix();
            }
            if(pictureBox_main==null)return;
            // On-screen size as a percentage of the image size: a 384-wide box showing a 192-wide
            // image reads 200%.
            var xrate = (int)(100d * pictureBox_main.Width / _img_size.Width);
            var yrate = (int)(100d * pictureBox_main.Height / _img_size.Height);
            _toolStripStatusLabel_size_per.Text = "("+xrate+"% x "+yrate+"%)";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Widths of 16 or less, such as the 1 by 1 placeholder, are not applied.
            if (_initial_size.Width > 16)
                PanelClient.OnScreenSize = _initial_size;
        }
        private void _toolStripStatusLabel_close_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// NaN asks for the largest ratio that keeps the image inside the current on-screen size:
        /// 400x300 with a 200x200 image gives min(2, 1.5) = 1.5 and a size of 300x300.
        /// </summary>
        public void SizeRatioFix(float sizeRatio = float.NaN)
        {
            if (float.IsNaN(sizeRatio))
            {
                var size = PanelClient.OnScreenSize;
                sizeRatio = Math.Min(
                    size.Width / (float)_img_size.Width, 
                    size.Height / (float)_img_size.Height);
            }
            PanelClient.OnScreenSize = _img_size.Mul(sizeRatio).Round();
        }
        /// <summary>
        /// Fixed mode is stored in the percentage label's border: any style other than Flat means
        /// fixed.
        /// </summary>
        public bool IsSizeRatioFixed
        {
            get {
                var cash = TypeInference.Cash(_toolStripStatusLabel_size_per);
                return cash.IfNotNull((label) => label.BorderStyle != Border3DStyle.Flat, false);
            }
        }
        private void _toolStripStatusLabel_size_per_Click(object sender, EventArgs e)
        {
            // Turning fixed mode on snaps the view to actual size with ratio 1; turning it off
            // restores the Flat border.
            if (_toolStripStatusLabel_size_per.BorderStyle == Border3DStyle.Flat)
            {
                _toolStripStatusLabel_size_per.BorderSides = ToolStripStatusLabelBorderSides.All;
                _toolStripStatusLabel_size_per.BorderStyle = Border3DStyle.Sunken;
                SizeRatioFix(1);
                // Written after SizeRatioFix, so a size change raised by that call cannot leave
                // the percentage text showing.
                _toolStripStatusLabel_size_per.Text = "Size = " + _img_size;
            }
            else
            {
                _toolStripStatusLabel_size_per.BorderSides = ToolStripStatusLabelBorderSides.None;
                _toolStripStatusLabel_size_per.BorderStyle = Border3DStyle.Flat;
            }
        }
        /// <summary>
        /// The optional parameters let this serve both as the CheckedChanged handler and as a
        /// direct call after load, save or paste.
        /// </summary>
        void FileNameSet(object sender = null, EventArgs e = null)
        {
            Text = fileNameToolStripMenuItem.Checked ? (_bind_info.Value == null ? "NoName" : _bind_info.Value.Name) : "";
        }
        private void toolStripSplitButton_menu_ButtonClick(object sender, EventArgs e)
        {
            toolStripSplitButton_menu.ShowDropDown();
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Loading does nothing while no image is shown.
            if (DataImage == null)
                return;
            try
            {
                _bind_info = _binders.Load();
                FileNameSet();
            }
            catch (Exception ace)
            {
                MessageBox.Show(this, "Can't Load The File.\n" + ace.Message, ace.GetType().Name);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DataImage == null)
                return;

            // With no file yet this goes to Save As, passing Backup as the sender so it is merged
            // into the save options.
            if (_bind_info.Value == null){
                saveAsToolStripMenuItem_Click(FileOpenOptions.Backup, e);
                return;
            }
            try{
                _bind_info.Key.SaveData(_bind_info.Value, FileOpenOptions.Backup);
            }catch (Exception ace){
                MessageBox.Show(this, "Can't Save This Image.\n" + ace.Message, ace.GetType().Name);
            }
        }
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DataImage == null)
                return;
            try
            {
                // From the menu the sender is the menu item, which gives Backup2 alone; from Save
                // the options become Backup2 | Backup.
                _bind_info = _binders.Save(FileOpenOptions.Backup2 | (sender is FileOpenOptions ? (FileOpenOptions)sender : FileOpenOptions.Backup2));
                FileNameSet();
            }
            catch (Exception ace)
            {
                MessageBox.Show(this, "Can't Save This Image.\n" + ace.Message, ace.GetType().Name);
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // A bitmap goes to the clipboard directly, and a builder supplies an
                // enhanced-metafile buffer; any other case, including a null buffer, falls through
                // to the generic message below.
                if (_bmp != null){
                    Clipboard.SetImage(_bmp);
                    return;
                }
                else if (_meta != null){
                    var buffer = _meta.GetBuffer();
                    if (buffer != null){
                        Clipboard.SetData(DataFormats.EnhancedMetafile, buffer);
                        return;
                    }
                }
            }
            catch (Exception ace)
            {
                MessageBox.Show(this, "Can't Copy This Image.\n" + ace.Message, ace.GetType().Name);
                // Returning here ensures that only one message box appears.
                return;
            }
            MessageBox.Show(this, "Can't Copy This Image.");
        }
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clipboard.GetImage returns null when the clipboard holds no image, and SetImage then
            // clears the view.
            SetImage(Clipboard.GetImage());
            // Dropping the binding makes a later Save go to Save As and makes the caption show
            // NoName.
            _bind_info = default(KeyValuePair<IOBinder, FileInfo>);
            FileNameSet();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The picture box fills the client above a 30-pixel status strip and stretches its
        /// background image. The strip lays out its items right to left, so the X close label sits
        /// at the far right, and the Close menu item shares the X label's handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusStrip_main = new System.Windows.Forms.StatusStrip();
            this._toolStripStatusLabel_close = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripSplitButton_menu = new System.Windows.Forms.ToolStripSplitButton();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._toolStripStatusLabel_argb_value = new System.Windows.Forms.ToolStripStatusLabel();
            this._toolStripStatusLabel_argb = new System.Windows.Forms.ToolStripStatusLabel();
            this._toolStripStatusLabel_location = new System.Windows.Forms.ToolStripStatusLabel();
            this._toolStripStatusLabel_size_per = new System.Windows.Forms.ToolStripStatusLabel();
            this.pictureBox_main = new System.Windows.Forms.PictureBox();
            this.fileNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip_main.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_main)).BeginInit();
            this.SuspendLayout();
            // 
            // statusStrip_main
            // 
            this.statusStrip_main.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolStripStatusLabel_close,
            this.toolStripSplitButton_menu,
            this._toolStripStatusLabel_argb_value,
            this._toolStripStatusLabel_argb,
            this._toolStripStatusLabel_location,
            this._toolStripStatusLabel_size_per});
            this.statusStrip_main.Location = new System.Drawing.Point(0, 379);
            this.statusStrip_main.Name = "statusStrip_main";
            this.statusStrip_main.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.statusStrip_main.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.statusStrip_main.Size = new System.Drawing.Size(384, 27);
            this.statusStrip_main.TabIndex = 1;
            this.statusStrip_main.Text = "statusStrip_main";
            // 
            // _toolStripStatusLabel_close
            // 
            this._toolStripStatusLabel_close.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this._toolStripStatusLabel_close.BorderStyle = System.Windows.Forms.Border3DStyle.RaisedOuter;
            this._toolStripStatusLabel_close.Name = "_toolStripStatusLabel_close";
            this._toolStripStatusLabel_close.Size = new System.Drawing.Size(20, 22);
            this._toolStripStatusLabel_close.Text = "X";
            this._toolStripStatusLabel_close.Click += new System.EventHandler(this._toolStripStatusLabel_close_Click);
            // 
            // toolStripSplitButton_menu
            // 
            this.toolStripSplitButton_menu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButton_menu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator1,
            this.fileNameToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripSeparator2,
            this.closeToolStripMenuItem});
            this.toolStripSplitButton_menu.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButton_menu.Name = "toolStripSplitButton_menu";
            this.toolStripSplitButton_menu.Size = new System.Drawing.Size(55, 25);
            this.toolStripSplitButton_menu.Text = "&Menu";
            this.toolStripSplitButton_menu.ButtonClick += new System.EventHandler(this.toolStripSplitButton_menu_ButtonClick);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.copyToolStripMenuItem.Text = "&Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.pasteToolStripMenuItem.Text = "&Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(189, 6);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.loadToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.loadToolStripMenuItem.Text = "&Load";
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.saveToolStripMenuItem.Text = "&Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt)
                        | System.Windows.Forms.Keys.S)));
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.saveAsToolStripMenuItem.Text = "Save&As";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(189, 6);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.closeToolStripMenuItem.Text = "&Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this._toolStripStatusLabel_close_Click);
            // 
            // _toolStripStatusLabel_argb_value
            // 
            this._toolStripStatusLabel_argb_value.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this._toolStripStatusLabel_argb_value.Name = "_toolStripStatusLabel_argb_value";
            this._toolStripStatusLabel_argb_value.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._toolStripStatusLabel_argb_value.Size = new System.Drawing.Size(80, 22);
            this._toolStripStatusLabel_argb_value.Text = "00 00 00 00";
            // 
            // _toolStripStatusLabel_argb
            // 
            this._toolStripStatusLabel_argb.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Left) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this._toolStripStatusLabel_argb.Name = "_toolStripStatusLabel_argb";
            this._toolStripStatusLabel_argb.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._toolStripStatusLabel_argb.Size = new System.Drawing.Size(45, 22);
            this._toolStripStatusLabel_argb.Text = "ARGB";
            // 
            // _toolStripStatusLabel_location
            // 
            this._toolStripStatusLabel_location.Name = "_toolStripStatusLabel_location";
            this._toolStripStatusLabel_location.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._toolStripStatusLabel_location.Size = new System.Drawing.Size(53, 22);
            this._toolStripStatusLabel_location.Text = "--- x ---";
            // 
            // _toolStripStatusLabel_size_per
            // 
            this._toolStripStatusLabel_size_per.Name = "_toolStripStatusLabel_size_per";
            this._toolStripStatusLabel_size_per.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._toolStripStatusLabel_size_per.Size = new System.Drawing.Size(99, 22);
            this._toolStripStatusLabel_size_per.Text = "(100% x 100%)";
            this._toolStripStatusLabel_size_per.Click += new System.EventHandler(this._toolStripStatusLabel_size_per_Click);
            // 
            // pictureBox_main
            // 
            this.pictureBox_main.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox_main.BackColor = System.Drawing.Color.White;
            this.pictureBox_main.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_main.Cursor = System.Windows.Forms.Cursors.Cross;
            this.pictureBox_main.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_main.Name = "pictureBox_main";
            this.pictureBox_main.Size = new System.Drawing.Size(384, 376);
            this.pictureBox_main.TabIndex = 0;
            this.pictureBox_main.TabStop = false;
            this.pictureBox_main.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_main_MouseMove);
            // 
            // fileNameToolStripMenuItem
            // 
            this.fileNameToolStripMenuItem.CheckOnClick = true;
            this.fileNameToolStripMenuItem.Name = "fileNameToolStripMenuItem";
            this.fileNameToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.fileNameToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
            this.fileNameToolStripMenuItem.Text = "FileName";
            this.fileNameToolStripMenuItem.CheckedChanged += this.FileNameSet;
            // 
            // ImageViewForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 406);
            this.Controls.Add(this.statusStrip_main);
            this.Controls.Add(this.pictureBox_main);
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "ImageViewForm";
            this.statusStrip_main.ResumeLayout(false);
            this.statusStrip_main.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_main)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components = null;

        private StatusStrip statusStrip_main;
        private ToolStripStatusLabel _toolStripStatusLabel_close;
        private ToolStripStatusLabel _toolStripStatusLabel_location;
        private ToolStripStatusLabel _toolStripStatusLabel_argb_value;
        private ToolStripStatusLabel _toolStripStatusLabel_argb;
        private PictureBox pictureBox_main;
        private ToolStripStatusLabel _toolStripStatusLabel_size_per;
        private ToolStripSplitButton toolStripSplitButton_menu;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem fileNameToolStripMenuItem;
    }
}
