/*
 * A dialog for editing a list of ColoringTextBox.ColoringArgs entries. Each entry is shown as one
 * table row with a colour label, a check box, a search-pattern label, an UP button and a DEL
 * button. The rows are rebuilt from the _items array by UpdateComponent whenever the list changes.
 * Row edits write straight into the entry objects. Add, Import and Export replace or persist the
 * whole array. OK and Cancel close the dialog with the matching DialogResult.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.IO;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	public class ColoringArgsDialog : DialogFormCore, ISelectionWindow<System.Collections.Generic.IEnumerable<ColoringTextBox.ColoringArgs>>
	{
		readonly OnScreenMove _panel_move;
		void InitializeComponent()
		{
			TableLayoutPanel tabww = new TableLayoutPanel();
			Panel panel = new Panel();
			Button button_ok = new Button();
			Button button_cansel = new Button();
			Button button_add = new Button();
			Button button_import = new Button();
			Button button_export = new Button();
			
			tabww.SuspendLayout();
			_tableLayoutPanel1.SuspendLayout();
			SuspendLayout();
			
			tabww.ColumnCount = 4;
			tabww.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tabww.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
			tabww.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
			tabww.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
			tabww.RowCount = 3;
			tabww.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tabww.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
			tabww.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
			var row_count = tabww.RowCount - 1;
			var line_count = tabww.ColumnCount - 1;
			tabww.Controls.Add(button_add, line_count - 2, row_count);
			tabww.Controls.Add(button_ok, line_count - 1, row_count);
			tabww.Controls.Add(button_cansel, line_count, row_count);
			tabww.Controls.Add(button_import, line_count - 1, row_count - 1);
			tabww.Controls.Add(button_export, line_count, row_count - 1);
			tabww.Controls.Add(panel, 0, 0);
			tabww.SetColumnSpan(panel, tabww.ColumnCount);
			tabww.Dock = DockStyle.Fill;
			tabww.TabIndex = 0;
			
			panel.Controls.Add(_tableLayoutPanel1);
			panel.Dock = DockStyle.Fill;
			panel.TabIndex = 10;
			panel.AutoScroll = true;
			
			_tableLayoutPanel1.ColumnCount = 5;
			_tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
			_tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
			_tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			_tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
			_tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
			_tableLayoutPanel1.Dock = DockStyle.Top;
			
			button_add.Dock = DockStyle.Fill;
			button_add.TabIndex = 0;
			button_add.Text = "Add";
			button_add.Click += ClickAdd;
			
			button_ok.DialogResult = DialogResult.OK;
			button_ok.Dock = DockStyle.Fill;
			button_ok.TabIndex = 1;
			button_ok.Text = "OK";
			button_ok.Click += ClickFinalizing;
			
			button_cansel.DialogResult = DialogResult.Cancel;
			button_cansel.Dock = DockStyle.Fill;
			button_cansel.TabIndex = 2;
			button_cansel.Text = "Cansel";
			button_cansel.Click += ClickFinalizing;
			
			button_import.Dock = DockStyle.Fill;
			button_import.TabIndex = 8;
			button_import.Text = "Import";
			button_import.Click += ClickImport;
			
			button_export.Dock = DockStyle.Fill;
			button_export.TabIndex = 9;
			button_export.Text = "Export";
			button_export.Click += ClickExport;
			
			AcceptButton = button_ok;
			CancelButton = button_cansel;
			Controls.Add(tabww);
			Name = "ColoringArgsDialog";
			
			tabww.ResumeLayout(false);
			_tableLayoutPanel1.ResumeLayout(false);
			ResumeLayout(false);
			
			_panel_move.SetEvent(tabww);
			_panel_move.SetEvent(panel);
		}
		
		readonly TableLayoutPanel _tableLayoutPanel1 = new TableLayoutPanel();
		ColoringTextBox.ColoringArgs[] _items = new ColoringTextBox.ColoringArgs[]{};
		
		public ColoringArgsDialog()
		{
			// This must run before InitializeComponent, because that method calls SetEvent on
			// _panel_move.
			_panel_move = new OnScreenAero(PanelForm);
			InitializeComponent();
		}
		
		public System.Collections.Generic.IEnumerable<ColoringTextBox.ColoringArgs> Item { get {
				return _items.AsEnumerable();
			} set {
				// A null value keeps the current items, but the rows are still rebuilt.
				if(value != null)
					_items = value.Where().ToArray();
				UpdateComponent();
			} }
		/// <summary>
		/// The getter always returns true and the setter ignores its value.
		/// </summary>
		public bool UseStrictSelection {
			get { return true; }
			set {}
		}
		DialogResult ISelectionWindow.DialogResult { get { return DialogResult; } }
		void UpdateComponent()
		{
			// Row 0 gets a null Up. Its slot stays in the Controls array so every control keeps
			// its column index: 0 Label, 1 Check, 2 Pattern, 3 Up, 4 Delete. These match the five
			// column styles.
			var item_controls = _items.Select((arg, i) => new {Index = i, Arg = arg, Label = new Label(), Check = new CheckBox(), Pattern = new Label(), Up = (i == 0 ? null : new Button()), Delete = new Button()}).Select(item => new {
				ItemControl = item,
				Controls = TypeInference.Array<Control>(new Control[] { item.Label, item.Check, item.Pattern, item.Up, item.Delete }),
				Update = TypeInference.Action(() => {
					item.Label.Text = item.Arg.Message;
					item.Label.BackColor = item.Arg.Color;
					// The box shows the inverse of ForText, and CheckedChanged writes the inverse
					// back.
					item.Check.Checked = !item.Arg.ForText;
					item.Pattern.Text = StringExtensions.ReplaceByRegexWithoutTags(StringSearchBox.ToString(item.Arg.Args, null, false), "[\r\n]+", " & ", System.Text.RegularExpressions.RegexOptions.None);
					// Delete stays disabled for any entry whose Message is not blank.
					item.Delete.Enabled = string.IsNullOrWhiteSpace(item.Arg.Message);
				}),
			}).ToArray();
			_tableLayoutPanel1.SuspendLayout();
			_tableLayoutPanel1.Controls.Clear();
			_tableLayoutPanel1.RowStyles.Clear();
			_tableLayoutPanel1.RowCount = item_controls.Length;
			// Each row is 40 px, so three items give 120 px. The enclosing panel scrolls when this
			// exceeds its height.
			_tableLayoutPanel1.Height = 40 * _tableLayoutPanel1.RowCount;
			foreach(var itemcontrols__ in item_controls) {
				_tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
			}
			foreach(var a in item_controls) {
				EventHandler click_up = null;
				EventHandler click_delete = null;
				var item = a.ItemControl;
				var update = a.Update;
				foreach(var b in a.Controls.Where()) {
					b.Dock = DockStyle.Fill;
					b.AutoSize = false;
					b.Cursor = Cursors.Hand;
					b.Margin = new Padding(2, 2, 3, 3);
				}
				item.Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				item.Label.Click += (object _, EventArgs __) => {
					item.Arg.Color = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), item.Arg.Color, item.Arg.Color, this);
					update();
				};
				item.Check.Cursor = Cursors.Arrow;
				item.Check.CheckedChanged += (object _, EventArgs __) => {
					item.Arg.ForText = !item.Check.Checked;
				};
				item.Pattern.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				item.Pattern.Click += (object _, EventArgs __) => {
					item.Arg.Args = GuiSynchronizer.ShowDialogSelectOrDefault(PelsaVan.Windows.Forms.StringSearchBox.Dialog(false), item.Arg.Args, item.Arg.Args, this);
					update();
				};
				if(item.Up != null) {
					item.Up.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
					item.Up.Text = "UP";
					// Swaps this entry's data with the previous row's entry, then refreshes both
					// rows in place. The table is not rebuilt, so the captured indexes stay valid.
					item.Up.Click += click_up = (object _, EventArgs __) => {
						var i = item_controls[item.Index - 1];
						i.ItemControl.Arg.Swap(item.Arg);
						i.Update();
						update();
					};
				}
				if(item.Delete != null) {
					item.Delete.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
					item.Delete.Text = "DEL";
					item.Delete.Click += click_delete = (object _, EventArgs __) => {
						_items = _items.Select((v, i) => i != item.Index ? v : null).Where().ToArray();
						// Deleting shifts later indexes, so the whole table is rebuilt instead of
						// patched.
						UpdateComponent();
					};
				}
				// Null slots are skipped, but i still selects the column, which leaves column 3
				// empty in row 0.
				for(var i = 0; i < a.Controls.Length; ++i) {
					if(a.Controls[i] != null)
						_tableLayoutPanel1.Controls.Add((Control)a.Controls[i], i, item.Index);
				}
				update();
			}
			_tableLayoutPanel1.ResumeLayout(true);
		}
		void ClickFinalizing(object sender, EventArgs e)
		{
			var s = sender as Button;
			// The close reason is taken from the clicked button's DialogResult, OK or Cancel.
			DialogResult = s.DialogResult;
			Close();
		}
		void ClickAdd(object sender, EventArgs e)
		{
			// The colour is chosen first, but if the search dialog returns null, nothing is added
			// and the colour is discarded.
			var color = GuiSynchronizer.ShowDialogSelect(WindowForms.ColorBrowser(), System.Drawing.Color.Red, this);
			var search_arg = GuiSynchronizer.ShowDialogSelect(StringSearchBox.Dialog(false), (StringSearchArgs)null, this);
			if(search_arg == null)
				return;
			_items = _items.ConcatItem(GuiMaker.ColoringArgs(search_arg, color, true)).ToArray();
			UpdateComponent();
		}
		void ClickImport(object sender, System.EventArgs e)
		{
			var file_io = PelsaVan.IO.Files.SerialXml<PelsaVan.Windows.Forms.ColoringTextBox.ColoringArgs[]>("Serialized Object Xml File", null, new string[0]);
			file_io.ResetLastAccess(FileOpenOptions.Select);
			var file = file_io.GetFile(FileOpenOptions.SelectLastAccess);
			if(file != null) {
				// If Load returns null, the current items are kept.
				_items = file_io.Load(file, _items) ?? _items;
				UpdateComponent();
			}
		}
		void ClickExport(object sender, System.EventArgs e)
		{
			var file_io = PelsaVan.IO.Files.SerialXml<PelsaVan.Windows.Forms.ColoringTextBox.ColoringArgs[]>("Serialized Object Xml File", null, new string[0]);
			var file = file_io.GetFile(FileOpenOptions.Override);
			if(file != null) {
				file_io.Save(file, _items, FileOpenOptions.Override);
			}
		}
	}
}
