/*
 * Provides the menu set for a grid page of string cells. Each text-value file format is bound to
 * import and export of the grid rows, and cut, copy and paste go through the clipboard in the
 * default text format. Colour dialogs, an index-bar toggle and status-bar labels work on the grid,
 * and application settings forward straight to it. Cut relies on Copy, which records a clipboard
 * failure in _copyFailed so that Cut can leave the cells untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.IO;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	public class MatrixGridMenuSet : MenuSetWithData<MatrixGridView>
	{
		protected override IEnumerable<IOBinder> CreateBinders()
		{
			// Every text-value format from Files becomes a binder, and each binder reads or writes
			// the grid as a sequence of string arrays, one per row.
			return Files.TextValueIO().Select(io => io.Bind<IEnumerable<string[]>>(ImportData, ExportData));
		}
		private IEnumerable<string[]> ExportData()
		{
			return Content.Items.Rows().Select(Enumerable2.ToArrayCast<string>);
		}
		private bool ImportData(IEnumerable<string[]> data)
		{
			// Import replaces the whole item collection, and _expanding picks the kind of grid
			// that is built; it always reports success.
			Content.Items = Collections.Generic.Containers.ToGridCollection(data, _expanding);

			return true;
		}

		public static TabForm.IContentsFactory PageFactory(bool expand)
		{
			// The page title becomes "Expanding Grid" or "Size Fixed Grid".
			return TabForm.PageFactory(
				(expand ? "Expanding" : "Size Fixed") + " Grid",
				(pageInfo, arg) => {
					var menu = new MatrixGridMenuSet(pageInfo, expand);

					// If Open fails and arg is not null, arg is treated as the grid data itself; a
					// null arg, or a file request that found no file, leaves the grid as built.
					var marker = arg as string;
					// The two marker strings are requests to open a file, so they are never turned
					// into grid data themselves.
					if (!menu.Open(arg) && (arg != null) && marker != MenuSetCore.ExpectFileOpen && marker != MenuSetCore.ExpectLastFileOpen) {
						menu.Content.Items = Collections.Generic.Containers.ToGridCollection(arg, expand);
					}

					return menu;
				},
				true);
		}

		protected MatrixGridMenuSet(PageInfo page, bool expand) : base(page)
		{
			_expanding = expand;
		}

		private const int
			__i_paste_as = 69;

		[MenuStripItem(65, 16, "Edit", -1, -1, Shortcut = Keys.Control | Keys.X), ContextStripItem(1, 0)]
		virtual public void Cut()
		{
			// The flag is reset first so that a failure from an earlier copy cannot block this
			// cut; if the clipboard write fails, the selected cells keep their values.
			_copyFailed = false;
			Copy();
			if (_copyFailed) {
				return;
			}

			// clear
			var m1 = Content.Items;
			var r1 = Content.SelectionIndexRange;
			// Right and Bottom are exclusive, so a selection with Left 2 and Width 3 clears
			// columns 2, 3 and 4, refreshing each cell as it goes.
			for (int c = r1.Left; c < r1.Right; ++c) {
				for (int r = r1.Top; r < r1.Bottom; ++r) {
					m1[c, r] = null;
					Content.RefleshCell(c, r);
				}
			}
		}

		[ContextStripItem(2, 0), MenuStripItem(66, 16, -1, -1, Shortcut = Keys.Control | Keys.C)]
		virtual public void Copy()
		{
			var tvf = GetDefaultFileType<ITextValueIO>();
			var matrix = Content.Items;
			var r1 = Content.SelectionIndexRange;

			var rows = Enumerable.Range(r1.Top, r1.Height);
			var range_c = Enumerable.Range(r1.Left, r1.Width);


			var sb = StaticStringBuilder.Take();
			var tr = tvf.MakeWriter(sb.ToWriter());

			// Each selected row is written as one record, with null cells written as empty
			// strings; a negative column index writes the row index in place of a cell.
			tr.WriteValues(rows
				.Select(r =>
					range_c
						.Select(c => (c >= 0) ? (matrix[c, r] ?? "") : r.ToString())
					)
				);

			try {
				Clipboard.Clear();
				// The clipboard is marked as CSV when the default format's extensions include
				// "csv", and as plain text otherwise.
				Clipboard.SetText(sb.ToString(), (tvf.Extensions.Contains("csv") ? TextDataFormat.CommaSeparatedValue : TextDataFormat.Text));
			}
			catch (Exception ex) {
				// The exception is logged and not rethrown, so only Cut sees the failure, through
				// this flag.
				_copyFailed = true;
				Console.WriteLine(ex.Message);
			}
		}

		[ContextStripItem(3, 0), MenuStripItem(67, 16, -1, -1, Shortcut = Keys.Control | Keys.V)]
		virtual public void Paste()
		{
			var tvf = GetDefaultFileType<ITextValueIO>();
			// The same format Copy writes, so a csv copy can be pasted back.
			var format = tvf.Extensions.Contains("csv") ? TextDataFormat.CommaSeparatedValue : TextDataFormat.Text;

			if (!Clipboard.ContainsText(format)) {
				return;
			}

			string text = null;

			try {
				text = Clipboard.GetText(format);
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}

			if (text == null) {
				return;
			}

			// The text is split into lines, and each line is then split into values by the default
			// format.
			var values = tvf.Sprit(text.SplitToLines()).ToArray();
			var t = Content.SelectionIndexRange;

			var m2 = Content.Items;
			int r = t.Top;

			// Pasting starts at the selection's top-left cell. A one-cell-wide selection takes
			// every value in a row, while a wider one drops values past its right edge; rows
			// follow the same rule with Height. For example, with a selection 3 wide at column 2,
			// the row a,b,c,d fills columns 2 to 4 with a, b, c and drops d.
			foreach (var row in values) {
				int c = t.Left;

				foreach (var val in row) {
					// A negative start column stops the row before any cell is written.
					if (c < 0) {
						break;
					}
					else {
						m2[c, r] = val;
						Content.RefleshCell(c, r);
					}

					c++;

					if ((t.Width > 1) && (c == t.Right)) {
						break;
					}
				}

				r++;

				if ((t.Height > 1) && (r == t.Bottom)) {
					break;
				}
			}
		}
		
		
		private const int __cell_color = 1;

		/// <summary>
		/// Each colour item opens a colour browser and passes the current colour both as the start
		/// value and as the fallback value.
		/// </summary>
		[MenuStripItem(1, __cell_color, "CellColor", 32, -1)]
		public void Background()
		{
			var color = ControlBackColor;
			ControlBackColor = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), color, color, PageInfo.Window);
		}
		[MenuStripItem(2, __cell_color, 32, -1)]
		public void Text()
		{
			var color = CellForeColor;
			CellForeColor = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), color, color, PageInfo.Window);
		}
		[MenuStripItem(3, __cell_color, 32, -1)]
		public void Selected()
		{
			var color = CellSelectionBackColor;
			CellSelectionBackColor = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), color, color, PageInfo.Window);
		}
		[MenuStripItem(4, __cell_color, 32, -1)]
		public void SelectedText()
		{
			var color = CellSelectionForeColor;
			CellSelectionForeColor = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), color, color, PageInfo.Window);
		}

		[MenuStripItem(8, 32, -1, -1)]
		public void BackColor()
		{
			var color = Content.BackColor;
			Content.BackColor = GuiSynchronizer.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), color, color, PageInfo.Window);
		}

		/// <summary>
		/// This flag shows or hides the grid's index control, and it is marked exportable as a
		/// value.
		/// </summary>
		[MenuStripItem(2057, 32, -1, -1, ValueExportable = true)]
		public bool DataIndexBar {
			get { return Content.IsIndexControlVisible; }
			set { Content.IsIndexControlVisible = value; }
		}


		#region ApplicationSetting

		/// <summary>
		/// These settings read and write the grid directly, so importing a setting changes the
		/// visible colours at once.
		/// </summary>
		[ApplicationSetting]
		public Color ControlBackColor {
			get { return Content.BackColor; }
			set { Content.BackColor = value; }
		}

		[ApplicationSetting]
		public Color CellBackColor {
			get { return Content.CellBackColor; }
			set { Content.CellBackColor = value; }
		}
		[ApplicationSetting]
		public Color CellForeColor {
			get { return Content.CellForeColor; }
			set { Content.CellForeColor = value; }
		}

		[ApplicationSetting]
		public Color CellSelectionBackColor {
			get { return Content.CellSelectionBackColor; }
			set { Content.CellSelectionBackColor = value; }
		}

		[ApplicationSetting]
		public Color CellSelectionForeColor {
			get { return Content.CellSelectionForeColor; }
			set { Content.CellSelectionForeColor = value; }
		}

		#endregion

		#region StatusLabel

		[StatusStripItem(8)]
		public void IndexRangeChanged(ToolStripStatusLabel label)
		{
			// When the label is null, no handlers are attached.
			if (label == null) {
				return;
			}

			Action<Control> clear = _ => { label.Text = "-"; };

			PageInfo.SettingImporting += clear;
			PageInfo.SettingExporting += clear;
			// While settings are being imported or exported the label shows "-", and afterwards it
			// shows what was done.
			PageInfo.SettingImported += menu => { label.Text = "Setting Imported"; };
			PageInfo.SettingExported += menu => { label.Text = "Setting Exported"; };

			Content.IndexRangeChanged += () => {
				var size = Content.IndexRange;
				// For example, a grid 4 wide and 3 high shows "Size: 4 x 3".
				label.Text = "Size: " + size.Width + " x " + size.Height;
			};
		}

		[StatusStripItem(7)]
		public void SelectionIndexRangeChanged(ToolStripStatusLabel label)
		{
			if (label == null) {
				return;
			}

			Action<Control> clear = _ => { label.Text = "-"; };

			PageInfo.SettingImporting += clear;
			PageInfo.SettingExporting += clear;
			PageInfo.SettingImported += clear;
			PageInfo.SettingExported += clear;

			Content.SelectionIndexRangeChanged += (_, __) => {
				var index = Content.SelectionIndexRange;
				// A selection at X 2, Y 5 shows "| 2, 5 Selected" when it covers one cell, and "|
				// 2, 5 (3 x 2) Selected" when it covers a 3 by 2 block.
				label.Text = "| " + index.X + ", " + index.Y + ((index.Width * index.Height) <= 1 ? "" : " (" + index.Width + " x " + index.Height + ")") + " Selected";
			};
		}

		#endregion

		public override string ToString()
		{
			return "Matrix";
		}


		private const int
			indexEdit = 16;

		/// <summary>
		/// This value is fixed when the menu set is built and is used for every import.
		/// </summary>
		private readonly bool _expanding;

		private bool _copyFailed;
	}
}
