/*
 * Exercises the WinForms workbench end to end. Tabbed TabForm windows come from the WindowForms
 * factories, and menu sets build their strip items from attributes on their members. Further tests
 * cover the MatrixGridView grid with its file and clipboard handling, settings export and import,
 * value watchers and binders, text editors, the macro recorder, dialogs, the progress window and
 * screen helpers. Blocking dialogs are answered by WhenShown, which must be set up before the call
 * that shows them. Forms and items are found by walking the control tree with All and the strip
 * items with Items. Most tests show a form, pump messages with Application.DoEvents, and close the
 * form in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;
using Xunit;

namespace PelsaVan.Tests
{
    public class WorkbenchTests
    {
        /// <summary>
        /// Depth-first pre-order walk: each child is yielded before its own descendants.
        /// </summary>
        static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (var d in All(c))
                    yield return d;
            }
        }

        /// <summary>
        /// Walks strip items in the same order, descending into drop-down sub-items.
        /// </summary>
        static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                var drop = item as ToolStripDropDownItem;
                if (drop != null)
                    foreach (var sub in Items(drop.DropDownItems))
                        yield return sub;
            }
        }

        /// <summary>
        /// Matches the full item text, including any '&amp;' mnemonic. First throws when nothing
        /// matches, which fails the test.
        /// </summary>
        static ToolStripItem Item(ToolStrip strip, string text)
        {
            return Items(strip.Items).First(i => i.Text == text);
        }

        // Runs the action on the first form of type T shown after this call, once a modal loop
        // is running.
        static void WhenShown<T>(Action<T> action) where T : Form
        {
            // Narrows the general overload to forms of type T and casts each match.
            WhenShown(f => f is T, f => action((T)f));
        }

        static void WhenShown(Func<Form, bool> which, Action<Form> action)
        {
            // Forms already open are recorded so the wait ignores them. The timer ticks every 50
            // ms only while a message loop runs, such as the modal loop of the dialog that is
            // awaited. It stops before acting, so the action runs once.
            var before = Application.OpenForms.Cast<Form>().ToList();
            var timer = new Timer() { Interval = 50 };
            timer.Tick += (_, __) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !before.Contains(f) && which(f));
                if (form == null)
                    return;
                timer.Stop();
                action(form);
            };
            timer.Start();
        }

        sealed class Counter : IIOValue<int>
        {
            public int Value { get; set; }
        }

        /// <summary>
        /// Clicks the first button anywhere under root whose text matches exactly.
        /// </summary>
        static void Press(Control root, string text)
        {
            All(root).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// Clicks adds 1, 10 and 100 for the three commands, so a total of 111 shows that each ran
        /// once.
        /// </summary>
        public class ProbeMenu : MenuSetCore<TextBox>
        {
            public ProbeMenu(PageInfo page) : base(page) { }
            public int Clicks;
            public ToolStripStatusLabel Label;

            [MenuStripItem(1, 0x50, "Probe")]
            public void ShowGridLines() { Clicks += 1; }
            [MenuStripItem(0x102, 0x50)]
            public bool Flag { get; set; }
            [ToolStripItem(1, 7, Text = "Go", BaseText = "ProbeStrip")]
            public void Go() { Clicks += 10; }
            [ContextStripItem(5, 0)]
            public void Nudge() { Clicks += 100; }
            /// <summary>
            /// The status handler is given its label. It keeps the label and writes "ready", which
            /// the test reads back.
            /// </summary>
            [StatusStripItem(5)]
            public void Status(ToolStripStatusLabel label) { Label = label; label.Text = "ready"; }
        }

        /// <summary>
        /// Creates a tab form with one grid page. LastCore returns the menu set the factory just
        /// built, and data is handed to the new page unchanged.
        /// </summary>
        static MatrixGridMenuSet GridPage(out TabForm form, object data = null)
        {
            var factory = MatrixGridMenuSet.PageFactory(true);
            form = WindowForms.TabPages(null, false);
            form.AddNewPage(factory, data);
            return (MatrixGridMenuSet)factory.LastCore;
        }

        [Fact]
        public void TabbedWorkbenchMakesSplitsAndMergesPages()
        {
            var form = WindowForms.TabPage(p => new TextBox() { Text = "note" }, "Notes");
            form.Show();
            Application.DoEvents();
            try
            {
                var tabs = All(form).OfType<TabControl>().First();
                Assert.NotNull(form.CurrentControl());
                // A new form has two tabs: the page and one carrying the "NEW Notes" button.
                // Pressing that button adds a page, making three tabs with the selection still at
                // index 1.
                Assert.Equal(2, tabs.TabCount);
                tabs.SelectedIndex = 1;
                Application.DoEvents();
                Press(form, "NEW Notes");
                Assert.Equal(3, tabs.TabCount);
                Assert.Equal(1, tabs.SelectedIndex);

                // The forms open beforehand are recorded so that the window created by Divide can
                // be told apart.
                var before = Application.OpenForms.OfType<TabForm>().ToList();
                Item(tabs.ContextMenuStrip, "&Divide Form").PerformClick();
                Application.DoEvents();
                Assert.Equal(2, tabs.TabCount);
                var other = Application.OpenForms.OfType<TabForm>().Single(f => !before.Contains(f));
                Assert.Equal(2, All(other).OfType<TabControl>().First().TabCount);

                // Combine takes the split pages back, leaving three tabs with "New" last, and
                // closes the other window.
                Item(tabs.ContextMenuStrip, "&Combine Form").PerformClick();
                Application.DoEvents();
                Assert.Equal(3, tabs.TabCount);
                Assert.Equal("New", tabs.TabPages[2].Text);
                Assert.DoesNotContain(other, Application.OpenForms.OfType<TabForm>());
            }
            finally
            {
                form.Close();
            }
            Assert.DoesNotContain(form, Application.OpenForms.OfType<TabForm>());
        }

        [Fact]
        public void ChangedPageAsksBeforeClosingAndTheLastPageClosesTheWindow()
        {
            // The factory receives the page's PageInfo, which is kept for setting the title and
            // change flag and for closing.
            PageInfo info = null;
            var closed = 0;
            var form = WindowForms.TabPage(p =>
            {
                info = p;
                p.Closed += () => closed++;
                return new TextBox();
            });
            form.Show();
            Application.DoEvents();
            var tabs = All(form).OfType<TabControl>().First();
            info.Title = "Memo";
            // Marking the page changed adds "*" to its tab title and makes closing it ask first.
            info.CheckClose.Value = true;
            Assert.Equal("Memo*", tabs.TabPages[0].Text);
            Assert.Same(form, info.Window);

            var grid = info.AddPage(MatrixGridMenuSet.PageFactory(true));
            Assert.IsType<MatrixGridMenuSet>(grid);
            Assert.Equal(2, tabs.TabCount);
            tabs.SelectedIndex = 1;
            // The unchanged grid page closes without any question.
            Item(tabs.ContextMenuStrip, "Close &Page").PerformClick();
            Assert.Equal(1, tabs.TabCount);

            // The answer is set up before ClosePage because the question blocks in a modal loop.
            // "No" keeps the page and raises no Closed event.
            WhenShown(f => true, f => Press(f, "No"));
            Assert.False(info.ClosePage());
            Assert.Equal(1, tabs.TabCount);
            Assert.Equal(0, closed);

            // "Yes" closes the page and raises Closed once. As it was the last page, the window
            // itself closes once messages are pumped.
            WhenShown(f => true, f => Press(f, "Yes"));
            Assert.True(info.ClosePage());
            Assert.Equal(1, closed);
            Application.DoEvents();
            Assert.DoesNotContain(form, Application.OpenForms.OfType<TabForm>());
        }

        [Fact]
        public void PageSettingsAreExportedAndImportedThroughItsMenu()
        {
            ProbeMenu menu = null;
            var form = WindowForms.TabPage(p => menu = new ProbeMenu(p));
            form.Show();
            Application.DoEvents();
            try
            {
                var strip = All(form).OfType<MenuStrip>().Single();
                var bar = (ToolStripMenuItem)Item(strip, "&Menu Bar");
                Assert.True(menu.MenuBar);
                bar.PerformClick();
                Assert.False(menu.MenuBar);
                // The setting is exported with the menu bar off. After the bar is turned on again,
                // Import restores it to off, including the item's check mark.
                Item(strip, "&Export Setting").PerformClick();
                bar.PerformClick();
                Assert.True(menu.MenuBar);
                Item(strip, "&Import Setting").PerformClick();
                Assert.False(bar.Checked);
                Assert.False(menu.MenuBar);
                // The test ends by turning the bar back on and exporting again, so the saved
                // setting has the bar shown.
                bar.PerformClick();
                Item(strip, "&Export Setting").PerformClick();
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void GridPageShowsAMatrix()
        {
            var form = WindowForms.MatrixGridView(new[,] { { "a", "b" }, { "c", "d" } });
            form.Show();
            Application.DoEvents();
            try
            {
                var grid = All(form).OfType<MatrixGridView>().Single();
                var view = All(grid).OfType<DataGridView>().Single();
                // Grid column 0 holds the row index, so the matrix's first column shows in column
                // 1, headed "A", and column 2 is headed "B".
                Assert.Equal("a", view[1, 0].Value);
                Assert.Equal("d", view[2, 1].Value);
                Assert.Equal("B", view.Columns[2].HeaderText);
                Assert.Equal("Matrix" + form.CurrentControl().TabIndex, ((TabPage)form.CurrentControl().Parent).Text);
                // Every row of a longer table can be scrolled to.
                grid.Items = PelsaVan.Collections.Generic.Containers.ToGridCollection(Enumerable.Range(0, 30).Select(i => new[] { i.ToString(), "x", "y" }).ToArray(), true);
                grid.IndexOffset = 100;
                Assert.Contains("29", Enumerable.Range(0, view.RowCount).Select(r => view[1, r].Value));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void GridPageCopiesAndPastesThroughTheClipboard()
        {
            TabForm form;
            var menu = GridPage(out form);
            form.Show();
            Application.DoEvents();
            try
            {
                var view = All(form).OfType<DataGridView>().Single();
                var grid = All(form).OfType<MatrixGridView>().Single();
                // Items is indexed by column and then row, and data column 0 is shown in grid
                // column 1.
                grid.Items[0, 0] = "1";
                grid.Items[0, 1] = "3";
                view.ClearSelection();
                view[1, 0].Selected = true;
                view[1, 1].Selected = true;
                menu.Cut();
                // Depending on the data the clipboard receives, the cut cells may be found only in
                // the comma-separated format, so that format is read as a fallback.
                var text = Clipboard.GetText();
                if (text.Length == 0)
                    text = Clipboard.GetText(TextDataFormat.CommaSeparatedValue);
                Assert.Equal(new[] { "1", "3" }, text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                Assert.True(string.IsNullOrEmpty(grid.Items[0, 0]));
                view.ClearSelection();
                view[1, 2].Selected = true;
                // Pasting from the selected cell at row 2 writes the two lines down into rows 2
                // and 3.
                menu.Paste();
                Assert.Equal("1", grid.Items[0, 2]);
                Assert.Equal("3", grid.Items[0, 3]);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void GridControlShowsRowsAndSelection()
        {
            using (var form = new Form() { Size = new Size(400, 300) })
            {
                var v = new MatrixGridView() { Dock = DockStyle.Fill };
                form.Controls.Add(v);
                form.Show();
                var changes = 0;
                v.IndexRangeChanged += () => changes++;
                v.Items = PelsaVan.Collections.Generic.Containers.ToGridCollection(new[] { new[] { "1", "2" }, new[] { "3", "4" } }, true);
                Application.DoEvents();
                Assert.Equal("2", v.Items[1, 0]);
                Assert.True(v.IndexRange.Width >= 1);
                Assert.True(changes > 0);
                var view = All(v).OfType<DataGridView>().Single();
                view.ClearSelection();
                view[1, 1].Selected = true;
                // SelectionIndexRange is in data coordinates, so grid cell (1,1) is data cell
                // (0,1).
                Assert.Equal(new Rectangle(0, 1, 1, 1), v.SelectionIndexRange);
            }
        }

        [Fact]
        public void GridControlShowsAFixedSizeGrid()
        {
            using (var form = new Form() { Size = new Size(400, 300) })
            {
                var v = new MatrixGridView() { Dock = DockStyle.Fill };
                form.Controls.Add(v);
                form.Show();
                // With false the grid keeps a fixed size: row 1 shows empty cells, but only one
                // row counts as valid.
                v.Items = PelsaVan.Collections.Generic.Containers.ToGridCollection(new[] { new[] { "1", "2" } }, false);
                Application.DoEvents();
                var view = All(v).OfType<DataGridView>().Single();
                Assert.Equal("2", view[2, 0].Value);
                Assert.Equal("", view[2, 1].Value);
                Assert.Equal(1, v.Items.ValidRowCount);
            }
        }

        [Fact]
        public void GridColoursKeepTheirContrastWithinEachStyle()
        {
            using (var v = new MatrixGridView())
            {
                // The second colour sets the cell text and the fourth the selected text, as the
                // next two checks show.
                v.ChangeCellColor(Color.White, Color.Black, Color.Navy, Color.White);
                Assert.Equal(Color.Black.ToArgb(), v.CellForeColor.ToArgb());
                Assert.Equal(Color.White.ToArgb(), v.CellSelectionForeColor.ToArgb());
                // A nearly white text colour is not taken as given but altered, keeping the text
                // readable.
                v.ChangeCellColor(fore: Color.FromArgb(250, 250, 250));
                Assert.NotEqual(Color.FromArgb(250, 250, 250).ToArgb(), v.CellForeColor.ToArgb());
            }
        }

        [Fact]
        public void GridSelectionOfWholeRowsCoversTheDataColumnsOnly()
        {
            using (var form = new Form() { Size = new Size(400, 300) })
            {
                var v = new MatrixGridView() { Dock = DockStyle.Fill };
                form.Controls.Add(v);
                form.Show();
                v.Items = PelsaVan.Collections.Generic.Containers.ToGridCollection(new[] { new[] { "1", "2" }, new[] { "3", "4" } }, true);
                Application.DoEvents();
                var view = All(v).OfType<DataGridView>().Single();
                view.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                view.ClearSelection();
                view.Rows[1].Selected = true;
                // A whole-row selection spans every column except the index column.
                Assert.Equal(new Rectangle(0, 1, view.ColumnCount - 1, 1), v.SelectionIndexRange);
                view.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
                view.ClearSelection();
                view.Columns[1].Selected = true;
                // A whole-column selection of grid column 1 covers data column 0 over four rows.
                Assert.Equal(new Rectangle(0, 0, 1, 4), v.SelectionIndexRange);
            }
        }

        [Fact]
        public void PageStripsAreBuiltFromAttributes()
        {
            ProbeMenu menu = null;
            var form = WindowForms.TabPage(p => menu = new ProbeMenu(p));
            form.Show();
            Application.DoEvents();
            try
            {
                var strip = All(form).OfType<MenuStrip>().Single();
                var probe = (ToolStripMenuItem)Item(strip, "&Probe");
                // Item texts come from the member names split into words with a mnemonic, and a
                // separator appears between the two members.
                Assert.Equal(new[] { "&Show Grid Lines", "", "&Flag" }, probe.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.IsType<ToolStripSeparator>(probe.DropDownItems[1]);
                probe.DropDownItems[0].PerformClick();
                ((ToolStripMenuItem)probe.DropDownItems[2]).PerformClick();
                // Each item runs its member: the method adds 1, the Go tool button adds 10, and
                // the context item adds 100. The bool property becomes a check item that the click
                // sets to true.
                Assert.True(menu.Flag);

                var file = (ToolStripMenuItem)Item(strip, "&File");
                Assert.Contains("&Exit", file.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

                var tool = All(form).OfType<ToolStrip>().Single(t => t.Name == "ProbeStrip");
                Item(tool, "&Go").PerformClick();
                Assert.Equal("ready", menu.Label.Text);
                Assert.Contains(menu.Label, All(form).OfType<StatusStrip>().Single().Items.Cast<ToolStripItem>());

                var context = All(form).OfType<TextBox>().Single().ContextMenuStrip;
                Item(context, "&Nudge").PerformClick();
                Assert.Equal(111, menu.Clicks);

                // The menu has a check item named after the tool strip, and clicking it hides the
                // strip.
                var shown = (ToolStripMenuItem)Item(strip, "ProbeStrip");
                Assert.True(shown.Checked);
                shown.PerformClick();
                Assert.False(tool.Visible);
            }
            finally
            {
                form.Close();
            }
        }

        public class Target
        {
            public void ShowGridLines() { }
            public bool Lines { get; set; }
        }

        [Fact]
        public void StripItemTakesItsTextAndCheckFromTheMember()
        {
            var target = new Target();
            // Without an explicit text, the item text is built from the member name:
            // "ShowGridLines" becomes "&Show Grid Lines".
            var item = new MenuStripItemAttribute(1).MakeItem(target, typeof(Target).GetMethod("ShowGridLines"));
            Assert.Equal("&Show Grid Lines", item.Text);
            var check = (ToolStripMenuItem)new MenuStripItemAttribute(2).MakeItem(target, typeof(Target).GetProperty("Lines"));
            check.PerformClick();
            Assert.True(target.Lines);
            // Given an existing item as the third argument, MakeItem returns null instead of a new
            // item.
            Assert.Null(new MenuStripItemAttribute(3).MakeItem(target, typeof(Target).GetMethod("ShowGridLines"), item));
        }

        [Fact]
        public void StripPathsRunFromTheRootToThePlace()
        {
            var menu = new MenuStripItemAttribute(1, 1, "CellColor", 32);
            // PlaceItems runs from the root down to the item, so the last constructor argument
            // comes first: 32, then 1 named "CellColor", then 1.
            Assert.Equal(new[] { 32, 1, 1 }, menu.PlaceItems.Select(p => p.Index));
            Assert.Equal("CellColor", menu.PlaceItems[1].Name);
            var context = new ContextStripItemAttribute(2, 4, "Sub", 0);
            Assert.Equal(new[] { 0, 4, 2 }, context.PlaceItems.Select(p => p.Index));
            Assert.Equal(StripPlace.Context, context.BaseStrip);
            var tool = new ToolStripItemAttribute(1, "●", 123, "Macro");
            // ToString joins the strip base and the names along the path with dots.
            Assert.Equal("Menu.File.Exit", new MenuStripItemAttribute(4, "Exit", 0, "File").ToString());
            Assert.Equal("ToolBottom.Macro.●", tool.ToString());
            Assert.Equal("X", new StatusStripItemAttribute(0, "X").Text);
            // A StripIndex name loses its leading space but keeps the trailing one, and two
            // indexes are equal when their numbers match, whatever their names.
            Assert.Equal("Open ", new StripIndex(3, " Open ").Name);
            Assert.Equal(new StripIndex(3, "a"), new StripIndex(3, "b"));
        }

        [Fact]
        public void FileBackedPageOpensAndSavesFiles()
        {
            var dir = Path.Combine(Path.GetTempPath(), "wb" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "t.csv");
            File.WriteAllText(file, "a,b\r\nc,d\r\n");
            TabForm form;
            var menu = GridPage(out form);
            form.Show();
            try
            {
                // Opening sets the current file and renames the page's tab after it. Save under a
                // new name switches both to that name.
                Assert.True(menu.OpenFile(file, true));
                Assert.Equal("t.csv", menu.CurrentFile.Name);
                Assert.Equal("t.csv", form.CurrentControl().Parent.Text);
                var grid = All(form).OfType<MatrixGridView>().Single();
                Assert.Equal("d", grid.Items[1, 1]);
                var copy = new FileInfo(Path.Combine(dir, "u.csv"));
                Assert.True(menu.Save(copy));
                Assert.True(File.Exists(copy.FullName));
                Assert.Equal("u.csv", menu.CurrentFile.Name);
                Assert.Equal("u.csv", form.CurrentControl().Parent.Text);
                // A missing file makes OpenFile return false.
                Assert.False(menu.OpenFile(Path.Combine(dir, "none.csv")));
            }
            finally
            {
                form.Close();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void GridPageSavesTheFileItOpenedWithAnAddedRow()
        {
            var file = Path.Combine(Path.GetTempPath(), "wb" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, "a,b\r\nc,d\r\n");
            TabForm form;
            var menu = GridPage(out form);
            form.Show();
            try
            {
                Assert.True(menu.OpenFile(file, true));
                Application.DoEvents();
                // The added row is written as a third comma-separated line when the file is saved
                // over.
                All(form).OfType<MatrixGridView>().Single().AddRow(new[] { "e", "f" });
                Assert.True(menu.Save(new FileInfo(file)));
                Assert.Equal(new[] { "a,b", "c,d", "e,f" }, File.ReadAllLines(file));
            }
            finally
            {
                form.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void GridPageReadsATsvFileAsTsv()
        {
            var file = Path.Combine(Path.GetTempPath(), "wb" + Guid.NewGuid().ToString("N") + ".tsv");
            File.WriteAllText(file, "a\tb\r\nc\td\r\n");
            TabForm form;
            var menu = GridPage(out form);
            try
            {
                // A .tsv file is read with tab separators, so "d" lands in cell (1,1).
                Assert.True(menu.OpenFile(file, true));
                Assert.Equal("d", All(form).OfType<MatrixGridView>().Single().Items[1, 1]);
            }
            finally
            {
                form.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void GridPageWithoutFileTakesNoMarkerAsData()
        {
            TabForm form;
            // The ExpectLastFileOpen marker is given as page data with no file to open, and it
            // must not end up as a cell value.
            var menu = GridPage(out form, MenuSetCore.ExpectLastFileOpen);
            try
            {
                var grid = All(form).OfType<MatrixGridView>().Single();
                Assert.True(string.IsNullOrEmpty(grid.Items[0, 0]));
                Assert.NotNull(menu.GetDefaultFileType<ITextValueIO>());
            }
            finally
            {
                form.Close();
            }
        }

        public class Settings
        {
            /// <summary>
            /// Only properties marked with ApplicationSetting are saved and restored, so Plain
            /// comes back as 0.
            /// </summary>
            [ApplicationSetting]
            public int N { get; set; }
            [ApplicationSetting]
            public string S { get; set; }
            public int Plain { get; set; }
            public override string ToString() { return "WorkbenchTests"; }
        }

        [Fact]
        public void SettingsAreSavedAndRestored()
        {
            var s = new Settings() { N = 7, S = "x", Plain = 3 };
            ApplicationSettingValues.Export(s);
            var t = new Settings();
            ApplicationSettingValues.Import(t);
            Assert.Equal(7, t.N);
            Assert.Equal("x", t.S);
            Assert.Equal(0, t.Plain);

            using (var panel = new Panel() { Name = "panel" })
            {
                var box = new TextBox() { Name = "box", Text = "saved" };
                panel.Controls.Add(box);
                // ToFile gives the path that the panel's control values are exported to and
                // imported from, which restores the box's "saved" text.
                var path = ApplicationSettingValues.ToFile(panel, s);
                ApplicationSettingValues.Export(panel, path);
                box.Text = "changed";
                ApplicationSettingValues.Import(panel, path);
                Assert.Equal("saved", box.Text);
            }
        }

        [Fact]
        public void WatchersValidateAndBindBothWays()
        {
            // The function clamps values to zero or more. -5 becomes 0, which equals the current
            // value, so no ValueChanged event is raised.
            var w = new ValueWatcherFunc<int>(0, v => Math.Max(0, v));
            var seen = 0;
            w.ValueChanged += () => seen++;
            w.Value = -5;
            Assert.Equal(0, w.Value);
            Assert.Equal(0, seen);
            w.Value = 3;
            Assert.Equal(1, seen);
            // Once Changable is false, writes are ignored and the value stays 3.
            w.Changable = false;
            w.Value = 9;
            Assert.Equal(3, w.Value);

            // Text above MaxValue is clamped to 10, and the text is rewritten to match.
            var binder = new ValueTextBinderInt() { MaxValue = 10 };
            binder.Text = "42";
            Assert.Equal(10, binder.Value);
            Assert.Equal("10", binder.Text);

            var check = new ValueWatcher<bool>();
            var item = new ToolStripMenuItem();
            // The first sync returns true and a repeated sync with the same item returns false.
            // After syncing, the value drives Checked and a click flips the value back.
            Assert.True(check.SetSyncChecked(item));
            Assert.False(check.SetSyncChecked(item));
            check.Value = true;
            Assert.True(item.Checked);
            item.PerformClick();
            Assert.False(check.Value);

            using (var strip = new ToolStrip())
            {
                var box = new ToolStripValueTextBox<int>(binder);
                strip.Items.Add(box);
                binder.Value = 4;
                Assert.Equal("4", box.Text);
            }
        }

        [Fact]
        public void EditorsReplaceAndReportChanges()
        {
            // An editor that holds its text in memory and reports each edit as a
            // StringChangedRanges through TextChanged.
            var e = new TextEditorCash();
            e.SetTextAndSelection("abc", IndexRange.Invalid);
            StringChangedRanges changed = null;
            e.TextChanged += (c, _) => changed = c;
            e.Replace(new IndexRange(1, 1), "X");
            Assert.Equal("aXc", e.Text);
            Assert.Equal("X", changed.Ranges.Single().TextInResult);
            e.Replace(StringSearchArgs.FromPattern("[a-c]", StringSearchOptions.UseRegex), StringEditArgs.FromPattern("Y", default(StringEditOptions)));
            Assert.Equal("YXY", e.Text);

            using (var box = new TextBox())
            {
                var onBox = new TextEditorBox<TextBox>(box);
                onBox.SetTextAndSelection("hello", new IndexRange(1, 2));
                Assert.Equal("hello", box.Text);
                Assert.Equal("el", onBox.SelectedText);
                onBox.Replace(new IndexRange(0, 1), "J");
                Assert.Equal("Jello", box.Text);
                var typed = 0;
                onBox.TextChanged += (c, _) => typed++;
                // Typing into the box is reported later, so messages are pumped for up to 20 times
                // 10 ms until the event arrives.
                box.Text = "typed";
                for (var i = 0; i < 20 && typed == 0; ++i)
                {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                }
                Assert.Equal(1, typed);
                Assert.Equal("typed", onBox.Text);
            }
        }

        [Fact]
        public void LineKeeperKeepsTheLineCount()
        {
            var e = new TextEditorCash();
            e.SetTextAndSelection("x\ny", IndexRange.Invalid);
            var keeper = new TextLineKeeper(e);
            // The keeper holds the text at two lines. With the default it keeps "a" from the three
            // inserted lines; with CorrectAfter false it keeps "c".
            keeper.Replace(new IndexRange(0, 1), "a\nb\nc");
            Assert.Equal("a\ny", e.Text.Replace("\r", ""));
            keeper.Replace(new IndexRange(0, 3), "q");
            Assert.Equal(2, e.Text.Split('\n').Length);

            var front = new TextEditorCash();
            front.SetTextAndSelection("x\ny", IndexRange.Invalid);
            var forward = new TextLineKeeper(front) { CorrectAfter = false };
            forward.Replace(new IndexRange(0, 1), "a\nb\nc");
            Assert.Equal("c\ny", front.Text);
            // Passing null as the text leaves the current text as it is.
            forward.SetTextAndSelection(null, IndexRange.Invalid);
            Assert.Equal("c\ny", forward.Text);
        }

        [Fact]
        public void MacroRecorderRecordsAndReplaysEdits()
        {
            var e = new TextEditorCash();
            e.SetTextAndSelection("abcabc", IndexRange.Invalid);
            var rec = new TextMacroRecorder(e);
            // Trace: "abcabc" becomes "aXYcabc", then "aXYccabcc" after every "c" is doubled. The
            // replace limited to (0,3) only turns the first "a" into "A".
            rec.Replace(new IndexRange(1, 1), "XY");
            rec.Replace(StringSearchArgs.FromPattern("c", default(StringSearchOptions)), StringEditArgs.FromPattern("cc", default(StringEditOptions)));
            rec.InvokeReplace(StringSearchArgs.FromPattern("a", default(StringSearchOptions)), StringEditArgs.FromPattern("A", default(StringEditOptions)), null, new IndexRange(0, 3));
            Assert.Equal("AXYccabcc", e.Text);
            Assert.Contains("CreateSearchArgs", rec.MacroEditor.Text);

            // With recording off and the text reset, replaying the recorded macro must produce the
            // same result.
            rec.Record.Value = false;
            e.SetTextAndSelection("abcabc", IndexRange.Invalid);
            Assert.True(rec.InvokeMacro(null, null), rec.MacroEditor.Text);
            Assert.Equal("AXYccabcc", rec.Text);
        }

        [Fact]
        public void ReplaceDialogReplacesThroughItsButtons()
        {
            var dialog = StringReplaceBox.Dialog();
            var e = new TextEditorCash();
            e.SetTextAndSelection("one two one", IndexRange.Invalid);
            var seen = new List<string>();
            // The callback receives the search arguments of each replace run by the box, which is
            // how the pattern "one" is recorded.
            dialog.ReplaceBox.SetEditor(e, (s, r) => seen.Add(s.Pattern));
            dialog.Show();
            Application.DoEvents();
            try
            {
                dialog.ReplaceBox.SearchBox.SetPattern("one");
                dialog.ReplaceBox.EditBox.SetPattern("1");
                // The button is found by the caption stored in ReplaceInterface.Data.
                Press(dialog, ReplaceInterface.Data.ReplaceAll);
                Assert.Equal("1 two 1", e.Text);
                Assert.Equal(new[] { "one" }, seen);
            }
            finally
            {
                dialog.Close();
            }
        }

        [Fact]
        public void SearchHelpersBuildPatterns()
        {
            // Mode 0 escapes the text, mode 1 turns each run of whitespace into \s+, and mode 2
            // generalises the text into letter and word-character classes with counts.
            Assert.Equal(@"a\.b", StringSearchBox.CreateRegexPattern("a.b", 0));
            Assert.Equal("([a-z][_a-z0-9]{4})", StringSearchBox.CreateRegexPattern("ab_12", 2));
            Assert.Equal("[a-z]{3}", StringSearchBox.CreateRegexPattern("abc", 2));
            Assert.Equal(@"a\s+b", StringSearchBox.CreateRegexPattern("a  b", 1));

            // The number code "i*10" with the counter starting at 1 gives 10 and then 20.
            var edit = StringEditBox.CreateArguments(@"n\@1", StringEditOptions.UseNumberTag, null, "i*10", new Counter() { Value = 1 });
            Assert.Equal("n10 n20", "x x".Replace(StringSearchArgs.FromPattern("x", default(StringSearchOptions)), edit));

            // The dialog is answered by typing into its first text box and pressing OK, which is
            // set up before the blocking call.
            WhenShown<SelectForm>(f =>
            {
                All(f).OfType<TextBox>().First().Text = "needle";
                Press(f, "OK");
            });
            var args = StringSearchBox.Dialog().ShowDialogSelectOrDefault(null, null);
            Assert.Equal("needle", args.Pattern);
        }

        [Fact]
        public void PlacesWithTheFilesFlagAskForTheFiles()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "places-" + Guid.NewGuid().ToString("N") + ".txt"));
            File.WriteAllText(file.FullName, "ab ab");
            KeyValuePair<TextEditor, IndexRange>[] places = null;
            Exception failure = null;
            // On an STA thread the files are asked for through the system's file dialog.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    WhenShown(f => true, f =>
                    {
                        All(f).OfType<ComboBox>().Single(c => c.Text == "").Text = file.FullName;
                        Press(f, "Open");
                    });
                    var io = Files.Text(System.Text.Encoding.UTF8).Base;
                    // With the Files flag and no editors given, Places asks for files through the
                    // dialog and yields one editor per opened file.
                    places = new TextEditor[0].Places(StringSearchPlaces.CoreString | StringSearchPlaces.Files, null, new[] { io }).ToArray();
                }
                catch (Exception e) { failure = e; }
            });
            thread.IsBackground = true;
            // The system file dialog needs an STA thread. The 20 second Join keeps the test from
            // hanging if the dialog is never answered.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(20000));
            Assert.Null(failure);
            Assert.Equal("ab ab", places.Single().Key.Text);
        }

        [Fact]
        public void SelectionDialogsGiveTheChosenValue()
        {
            // Values outside 0 to 100 are clamped, so 150 becomes 100.
            var w = WindowForms.ValueInput(0m, 100m, 1);
            w.Item = 150m;
            Assert.Equal(100m, w.Item);

            // OK answers true and "Cansel" answers false.
            WhenShown<SelectForm>(f => Press(f, "OK"));
            Assert.True("Go on?".ShowTrueOrFalseDialog());
            WhenShown<SelectForm>(f => Press(f, "Cansel"));
            Assert.False("Go on?".ShowTrueOrFalseDialog());

            var text = WindowForms.TextInput();
            WhenShown<SelectForm>(f =>
            {
                All(f).OfType<TextBox>().Single().Text = "typed";
                Press(f, "OK");
            });
            Assert.Equal("typed", text.ShowDialogSelectOrDefault("start", "none"));
            WhenShown<SelectForm>(f => Press(f, "Cansel"));
            // Cancelling returns the given default, "none".
            Assert.Equal("none", WindowForms.TextInput(true).ShowDialogSelectOrDefault("start", "none"));
        }

        [Fact]
        public void ProgressWindowNestsAndCancels()
        {
            var p = GuiSynchronizer.ProgressControl();
            p.Start("job");
            p.StepLength = 4;
            p.Step = 1;
            // Steps of the sub-progress do not change the parent's step, which stays at 1.
            var sub = p.SubProgress(2);
            sub.Step = 1;
            Assert.Equal(1, p.Step);
            System.Threading.Thread.Sleep(1200);
            var form = Application.OpenForms.OfType<Form>().LastOrDefault(f => f.GetType().Name == "ProgressForm");
            Assert.NotNull(form);
            string[] texts = null;
            // The progress form is reached only through Invoke, which runs the code on the form's
            // own thread.
            form.Invoke((Action)(() => texts = All(form).OfType<Label>().Select(l => l.Text).ToArray()));
            Assert.Equal(2, texts.Length);
            Assert.Contains(texts, t => t.StartsWith("job") && t.Contains("/ 4"));
            form.Invoke((Action)(() => Press(form, "Cancel")));
            // After Cancel, the next step change throws OperationCanceledException.
            Assert.Throws<OperationCanceledException>(() => p.Step = 2);
            // ToValid turns null into a progress object whose Step can be set without effect.
            GuiSynchronizer.ToValid(null).Step = 2;
        }

        [Fact]
        public void ScreenGeometryFindsEdgesAndCentres()
        {
            Screen screen;
            // The result is masked with CheckEdge to leave only the edge flags, and (0,0) is
            // expected to be the top-left edge of a screen.
            Assert.Equal(ScreenEdgeKinds.TopLeft, new Point(0, 0).IsScreenEdge(1, out screen) & ScreenEdgeKinds.CheckEdge);
            Assert.NotNull(screen);
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, WindowForms.PrimaryScreen.OnScreenSize);
            Assert.Same(WindowForms.Cursor, WindowForms.Cursor);
            using (var form = new Form() { StartPosition = FormStartPosition.Manual, Size = new Size(200, 100) })
            {
                // Centring a 200 by 100 form on (500,500) gives 500-100 = 400 and 500-50 = 450.
                form.CenterLocation(new Point(500, 500));
                Assert.Equal(new Point(400, 450), form.Location);
                var area = form.WindowArea();
                area.OnScreenPoint = new Point(10, 20);
                Assert.Equal(new Point(10, 20), form.Location);
            }
        }

        [Fact]
        public void ConsoleWindowWrapsTheConsole()
        {
            var console = WindowForms.Console;
            Assert.Same(console, WindowForms.Console);
            var old = Console.Out;
            var writer = new StringWriter();
            try
            {
                // Setting Out to null leaves the earlier writer in place, so "through" still
                // reaches it.
                console.Out = writer;
                console.Out = null;
                Console.Write("through");
                console.Title = "wb";
            }
            finally
            {
                Console.SetOut(old);
            }
            Assert.Equal("through", writer.ToString());
        }

        [Fact]
        public void ImageVersionFrameAndSplashWindowsOpen()
        {
            using (var image = new Bitmap(32, 32))
            using (var view = WindowForms.ImageView(image, "text", "title"))
            {
                Assert.Equal("title", view.Text);
            }
            using (var image = new Bitmap(32, 32))
            using (var version = WindowForms.VersionView(image, "App"))
            {
                Assert.Contains("PelsaVan", version.Text + string.Join("", All(version).Select(c => c.Text)));
            }
            using (var frame = WindowForms.Frame())
                Assert.NotNull(frame);
            WindowForms.ShowSplashWindow();
            // The splash is taken to be the form opened last, and DeleteSplashWindow hides it.
            var splash = Application.OpenForms.Cast<Form>().Last();
            Assert.True(splash.Visible);
            WindowForms.DeleteSplashWindow();
            Assert.False(splash.Visible);
        }

        [Fact]
        public void CameraTakesThePageAndSavesIt()
        {
            ProbeMenu menu = null;
            var form = WindowForms.TabPage(p => menu = new ProbeMenu(p));
            form.Show();
            Application.DoEvents();
            var dir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "output", "camera"));
            // Counting the files first lets the check allow for images saved by earlier runs.
            var before = dir.Exists ? dir.GetFiles().Length : 0;
            try
            {
                menu.CameraAutoSave.Value = true;
                // With auto-save on, taking a picture keeps the image and writes one more
                // "camera*.jpeg" file to the folder.
                menu.CameraTake();
                Assert.NotNull(menu.CameraImage);
                dir.Refresh();
                Assert.Equal(before + 1, dir.GetFiles("camera*.jpeg").Length);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ReplaceCaptionsFallBackToDefaults()
        {
            // Captions that are not set fall back to their own names.
            Assert.Equal("SearchNext", ReplaceInterface.Data.SearchNext);
            Assert.Equal("ReplaceAll", ReplaceInterface.Data.ReplaceAll);
        }
    }
}
