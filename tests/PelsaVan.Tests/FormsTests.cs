/*
 * Drives the PelsaVan forms end to end: colour and rule dialogs, the text editor page with undo,
 * redo and macros, saved styles, console and progress windows, drag and drop, file and folder
 * browsers, and small GUI helpers. A modal dialog blocks the test, so the driving code is queued
 * before the call. WhenShown posts it once the form is shown, and WhenOpened polls with a timer
 * for a form that the library opens itself. A failure inside a message loop is stored in _failure
 * and the form is closed so the call returns; Dispose then rethrows it. Forms shown in the
 * background are found by polling Application.OpenForms from the test thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;
using Xunit;

namespace PelsaVan.Tests
{
	// Windows Forms of PelsaVan (005), part 1. Every form here is opened for real (Xvfb under
	// Mono), driven through its own controls and closed by the test.
	[Collection("Forms")]
	public class FormsTests : IDisposable
	{
		#region helpers

		/// <summary>
		/// Written by the drivers on the UI thread and read in Dispose. xUnit builds a new instance
		/// for each test, so a stored failure belongs to one test only.
		/// </summary>
		private Exception _failure;

		// Runs the action once the form is on screen; a modal form is closed by the action, or
		// here when the action fails (the failure is then reported by Dispose).
		private void WhenShown(Form form, Action action)
		{
			// BeginInvoke defers the action until the Shown handlers have returned, so it runs
			// inside the message loop of Show or ShowDialog.
			form.Shown += (_, __) => form.BeginInvoke((Action)(() =>
			{
				// Closing the form on failure lets a blocked ShowDialog return instead of hanging
				// the test.
				try { action(); }
				catch (Exception e) { _failure = e; form.Close(); }
			}));
		}

		public void Dispose()
		{
			// The driver's exception is passed as the inner exception, so the failing assertion's
			// message reaches the test report.
			if (_failure != null) throw new InvalidOperationException("The form's driver failed: " + _failure.Message, _failure);
		}

		// Drives the next form of the given type that a library call opens modally.
		private void WhenOpened(string typeName, Action<Form> action)
		{
			// A Windows Forms timer ticks on the UI thread every 100 ms, inside whatever modal
			// loop the library is running.
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (_, __) =>
			{
				// Matches on the short runtime type name and only once the form is visible.
				var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
				if (form == null) return;
				// The timer is stopped before the action runs, so a slow action is not entered
				// again by the next tick.
				timer.Stop();
				try { action(form); }
				catch (Exception e) { _failure = e; form.Close(); }
			};
			timer.Start();
		}

		private static T Find<T>(Control root, string name) where T : Control
		{
			// Searches all descendants. Single throws when the name is missing or appears more
			// than once, so the test fails early.
			return (T)root.Controls.Find(name, true).Single();
		}

		private static IEnumerable<T> All<T>(Control root)
		{
			// Controls() walks the whole control tree, including the root and nested controls, as
			// GuiMakerHelpers checks.
			return root.Controls().OfType<T>();
		}

		private static string TempDir()
		{
			// A unique name for each call keeps the tests from seeing each other's files.
			var dir = Path.Combine(Path.GetTempPath(), "pelsavan-forms-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// A minimal ApplicationHistory whose states are snapshots of one string, so undo and redo
		/// can be checked without a form.
		/// </summary>
		private sealed class TextHistory : ApplicationHistory
		{
			public string Text = "";

			private sealed class Snapshot : State.Result
			{
				private readonly TextHistory _owner;
				private readonly string _text;
				/// <summary>
				/// Captures the text when it is constructed, so each snapshot holds the value from
				/// the moment MakeState ran.
				/// </summary>
				public Snapshot(TextHistory owner) { _owner = owner; _text = owner.Text; }
				public override void Apply() { _owner.Text = _text; }
			}

			protected override State MakeState(object arg) { return new Snapshot(this); }

			/// <summary>
			/// Text is set before Record, so the recorded state holds the new value.
			/// </summary>
			public void Type(string text) { Text = text; Record(); }
		}

		/// <summary>
		/// Exposes the protected drag handlers, so a drop can be simulated without a real drag
		/// operation.
		/// </summary>
		private sealed class DropPanel : Panel
		{
			public void Enter(DragEventArgs e) { OnDragEnter(e); }
			public void Drop(DragEventArgs e) { OnDragDrop(e); }
		}

		#endregion

		#region jobs

		[Fact]
		public void ColorBrowserPicksAColourInEveryMode()
		{
			var window = WindowForms.ColorBrowser();
			var form = (Form)window;
			var shown = new List<Color>();
			WhenShown(form, () =>
			{
				var mode = Find<ComboBox>(form, "_comboBox_mode");
				// Switching through every mode must leave the colour unchanged. All nine readings
				// are compared with the initial colour after the dialog closes.
				for (int i = 0; i < mode.Items.Count; i++)
				{
					mode.SelectedIndex = i;
					shown.Add(window.Item);
				}
				// CMY (CMY): the second box is magenta, 255 - G.
				mode.SelectedIndex = 6;
				Assert.Equal("M=", Find<Label>(form, "_label_g").Text);
				// M at 155 gives G = 255 - 155 = 100, while R and B stay at 200 and 10.
				Find<NumericUpDown>(form, "_numericUpDown_g").Value = 155;
				form.AcceptButton.PerformClick();
			});
			// Blocks until the driver presses Accept. The second argument is what comes back when
			// the dialog is not accepted.
			var color = window.ShowDialogSelectOrDefault(Color.FromArgb(200, 10, 10), Color.Black);
			Assert.Equal(9, shown.Count);
			Assert.All(shown, c => Assert.Equal(Color.FromArgb(200, 10, 10).ToArgb(), c.ToArgb()));
			Assert.Equal(new[] { 200, 100, 10 }, new int[] { color.R, color.G, color.B });
		}

		[Fact]
		public void ColorBrowserTakesSixHexDigits()
		{
			var window = WindowForms.ColorBrowser();
			var form = (Form)window;
			WhenShown(form, () =>
			{
				// The hex digits 00, FF and 80 give (0,255,128).
				Find<TextBox>(form, "_textBox_hex").Text = "00FF80";
				form.AcceptButton.PerformClick();
			});
			Assert.Equal(Color.FromArgb(0, 255, 128).ToArgb(), window.ShowDialogSelectOrDefault(Color.Black).ToArgb());
		}

		[Fact]
		public void ColoringArgsDialogEditsTheRules()
		{
			// found has a Message and ForText set to false; word and other are plain text rules.
			var found = StringSearchArgs.FromPattern("a+", StringSearchOptions.UseRegex).ColoringArgs(Color.Yellow, false);
			found.Message = "SEARCH PATTERN";
			var word = StringSearchArgs.FromPattern("b", StringSearchOptions.None).ColoringArgs(Color.Red);
			var other = StringSearchArgs.FromPattern("c", StringSearchOptions.None).ColoringArgs(Color.Blue);
			var dialog = new ColoringArgsDialog();
			WhenShown(dialog, () =>
			{
				// UP on the last row swaps it with the one above; DEL drops the untagged rule.
				All<Button>(dialog).Where(b => b.Text == "UP").Last().PerformClick();
				All<Button>(dialog).Where(b => b.Text == "DEL" && b.Enabled).Last().PerformClick();
				dialog.AcceptButton.PerformClick();
			});
			// The order starts as found, word, other. UP on the last row makes it found, other,
			// word, and DEL on the last enabled row removes word, which leaves two rules.
			var rules = dialog.ShowDialogSelectOrDefault<IEnumerable<ColoringTextBox.ColoringArgs>>(new[] { found, word, other }, null).ToArray();
			Assert.Equal(2, rules.Length);
			Assert.Equal("SEARCH PATTERN", rules[0].Message);
			Assert.Equal("c", rules[1].Args.Pattern);
		}

		[Fact]
		public void TextEditorPageColoursUndoesAndRedoes()
		{
			var window = WindowForms.TextEditor("abc");
			string opened = null, undone = null, redone = null, numbered = null, reverted = null;
			bool modified = false, clean = false;
			Color found = Color.Empty;
			WhenShown(window, () =>
			{
				// The editor page holds exactly one ColoringTextBox.
				var box = All<ColoringTextBox>(window).Single();
				opened = box.Text;
				box.Select(3, 0);
				box.SelectedText = "d";
				// Pumping lets the page's timer report the change, so that Undo becomes enabled.
				Pump();
				var items = window.StripItems().ToArray();
				// Menu texts carry & mnemonics, which are stripped before matching.
				Func<string, ToolStripItem> item = text => items.First(i => i.Text.Replace("&", "") == text);
				modified = item("Undo").Enabled;
				item("Undo").PerformClick();
				undone = box.Text;
				// After the only edit is undone, Undo is disabled again.
				clean = !item("Undo").Enabled;
				item("Redo").PerformClick();
				redone = box.Text;
				// The search rule colours every match of the found pattern.
				box.ColoringArguments = new[] { StringSearchArgs.FromPattern("b", StringSearchOptions.None).ColoringArgs(Color.Red) };
				// Selecting the b at index 1 reads the colour that the new rule gave it.
				box.Select(1, 1);
				found = box.SelectionColor;

				// A line macro numbers the selected lines.
				box.Text = "abcd\nxyz";
				Pump();
				box.SelectAll();
				// With both lines selected, each line gets a three-digit counter starting at 000,
				// giving 000abcd and 001xyz.
				item("Insert Number To Head").PerformClick();
				Pump();
				numbered = box.Text;
				// Back at the saved state, the page closes without asking.
				while (item("Undo").Enabled) { item("Undo").PerformClick(); }
				reverted = box.Text;
				window.Close();
			});
			// ShowDialog blocks until the driver closes the window; the values captured inside are
			// checked afterwards.
			window.ShowDialog();
			Assert.Equal("abc", opened);
			Assert.True(modified);
			Assert.Equal("abc", undone);
			Assert.True(clean);
			Assert.Equal("abcd", redone);
			Assert.Equal(Color.Red.ToArgb(), found.ToArgb());
			Assert.Equal("000abcd\n001xyz", numbered);
			Assert.Equal("abc", reverted);
		}

		// Lets the editor's one-tick timer report the typed change.
		private static void Pump()
		{
			// About 200 ms of message processing, so timer ticks queued by the editor get handled.
			for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(10); }
		}

		[Fact]
		public void TextEditorPageReplacesAndReplaysARecordedMacro()
		{
			var window = WindowForms.TextEditor("a1 a2");
			string replaced = null, replayed = null;
			WhenShown(window, () =>
			{
				// Waits for up to 50 pumps for the page to create its text box.
				for (int i = 0; i < 50 && !All<ColoringTextBox>(window).Any(); i++) Pump();
				var box = All<ColoringTextBox>(window).Single();
				var items = window.StripItems().ToArray();
				Func<string, ToolStripItem> item = text => items.First(i => i.Text.Replace("&", "") == text);
				// Replace All in the page's dialog replaces every match while the edit is recorded.
				item("Record Macro").PerformClick();
				item("Replace").PerformClick();
				Pump();
				// PerformClick has returned, so the replace dialog is not blocking and is found
				// among the visible open forms after the pump.
				var dialog = Application.OpenForms.OfType<StringReplaceBox.EditDialog>().First(f => f.Visible);
				dialog.ReplaceBox.SearchBox.SetArguments(StringSearchArgs.FromPattern("a", StringSearchOptions.None));
				dialog.ReplaceBox.EditBox.SetArguments(StringEditArgs.FromPattern("b", StringEditOptions.None));
				box.SelectAll();
				// Replace All over the selected text turns every a into b: a1 a2 becomes b1 b2.
				Find<Button>(dialog, "button_r_all").PerformClick();
				Pump();
				replaced = box.Text;
				item("Record Macro").PerformClick();
				dialog.Close();
				// Played on other text, the recorded macro makes the same replacement.
				box.Text = "a3";
				Pump();
				// Replaying on a3 repeats the recorded replacement and yields b3.
				item("Play Macro").PerformClick();
				Pump();
				replayed = box.Text;
				while (item("Undo").Enabled) { item("Undo").PerformClick(); }
				window.Close();
			});
			window.ShowDialog();
			Assert.Equal("b1 b2", replaced);
			Assert.Equal("b3", replayed);
		}

		[Fact]
		public void UndoAndRedoKeepTheSaveCheckPoint()
		{
			var history = new TextHistory();
			// ResetHistory clears earlier states, and SetCheckPoint marks the empty text as the
			// saved point.
			history.ResetHistory();
			history.SetCheckPoint();
			history.Type("a");
			history.Type("ab");
			history.Type("abc");
			Assert.False(history.IsCheckPoint);
			// Undoing all three edits returns to the empty text, which is the checkpoint again.
			while (history.CanUndo) { history.Undo(); }
			Assert.Equal("", history.Text);
			Assert.True(history.IsCheckPoint);
			history.Redo();
			history.Redo();
			Assert.Equal("ab", history.Text);
			// A new edit after an undo drops the redo branch.
			history.Type("abd");
			Assert.False(history.CanRedo);
		}

		[Fact]
		public void StyleOfAControlIsSavedAndRestored()
		{
			var file = new FileInfo(Path.Combine(TempDir(), "panel.Style"));
			using (var form = new Form())
			{
				var panel = new Panel { Name = "panel", BackColor = Color.Navy };
				var label = new Label { Name = "label", ForeColor = Color.Orange };
				panel.Controls.Add(label);
				form.Controls.Add(panel);
				form.Show();
				// Export writes the colours of the panel and its child label to the file. Import,
				// after the colours have changed, brings back Navy and Orange.
				ApplicationStyleOptions.Export(panel, file);
				panel.BackColor = Color.White;
				label.ForeColor = Color.Black;
				ApplicationStyleOptions.Import(panel, file);
				form.ClientSize = new Size(321, 123);
				// The overloads without a file round-trip the form's ClientSize.
				ApplicationStyleOptions.Export(form);
				form.ClientSize = new Size(200, 100);
				ApplicationStyleOptions.Import(form);
				Assert.Equal(new Size(321, 123), form.ClientSize);
				form.Close();
				Assert.Equal(Color.Navy.ToArgb(), panel.BackColor.ToArgb());
				Assert.Equal(Color.Orange.ToArgb(), label.ForeColor.ToArgb());
			}
		}

		[Fact]
		public void BaseWindowsCarryTheLogo()
		{
			using (var dialog = new DialogFormCore())
			{
				var inner = new Panel { Location = new Point(30, 20) };
				var at = Point.Empty;
				var expected = Point.Empty;
				WhenShown(dialog, () =>
				{
					// The panel is added after the form is shown, so its position is read from a
					// live control.
					dialog.Controls.Add(inner);
					// OnScreenPoint must match the screen position that PointToScreen gives for
					// the panel's location.
					at = inner.OnScreenPoint();
					expected = dialog.PointToScreen(inner.Location);
					dialog.Close();
				});
				dialog.ShowDialog();
				Assert.Equal(expected, at);
				// DialogFormCore sets an icon, hides the control box and stays out of the taskbar,
				// and its client panel matches the client size.
				Assert.NotNull(dialog.Icon);
				Assert.False(dialog.ControlBox);
				Assert.False(dialog.ShowInTaskbar);
				Assert.Equal(dialog.ClientSize, dialog.PanelClient.OnScreenSize);
			}
		}

		[Fact]
		public void DeskTopIsTheUnionOfTheScreens()
		{
			var desk = WindowForms.DeskTop;
			// Rectangle.Union over the bounds of all screens gives the expected desktop box.
			var union = Screen.AllScreens.Select(s => s.Bounds).Aggregate(Rectangle.Union);
			Assert.Equal(union.Location, desk.OnScreenPoint);
			Assert.Equal(union.Size, desk.OnScreenSize);
			Assert.Equal(Screen.AllScreens.Length + " Screens", desk.Title);
		}

		[Fact]
		public void ConsoleImitationWritesAndReadsALine()
		{
			var fallback = new StringWriter();
			// fallback receives whatever is written after the console window has closed.
			var console = WindowForms.ConsoleImitation("Console", null, null, null, fallback);
			var form = WaitForForm("ConsoleForm");
			var box = Find<TextBox>(form, "_textBox_console");
			// ReadLine blocks, so it runs on a separate thread while the text is typed through
			// Invoke on the form's thread.
			Func<string, string> enter = typed =>
			{
				string line = null;
				var reading = new Thread(() => line = console.ReadLine(50));
				reading.Start();
				// Waits up to 5 s for the prompt to appear before typing.
				for (int i = 0; i < 50 && !box.Text.EndsWith("> "); i++) { Thread.Sleep(100); }
				form.Invoke((Action)(() => box.Text = box.Text + typed + "\r\n"));
				// Joining with a 10 s limit keeps a missed line from hanging the test.
				Assert.True(reading.Join(10000));
				return line;
			};
			// A line is entered also while the prompt is all there is.
			Assert.Equal("first", enter("first"));
			console.Out.Write("hello");
			Assert.Equal("typed", enter("typed"));
			Assert.Equal("Console", console.Title);
			// The entered line is taken once.
			Thread.Sleep(500);
			// Each prompt appears once with its entered line, and the written hello sits between
			// the two.
			Assert.Equal("\u3000> first\r\nhello\u3000> typed\r\n", (string)form.Invoke((Func<string>)(() => box.Text)));
			console.Close();
			// CloseWeit waits for the window to go, and later writes fall through to fallback.
			console.CloseWeit();
			console.Out.Write("after");
			Assert.Equal("after", fallback.ToString());
		}

		private static Form WaitForForm(string name)
		{
			// Polls for up to 10 s and matches by Name, not by type.
			for (int i = 0; i < 100; i++)
			{
				var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == name && f.Visible);
				if (form != null) return form;
				Thread.Sleep(100);
			}
			throw new TimeoutException(name);
		}

		[Fact]
		public void FormsAreShownPlacedInTheBackgroundAndAsPickers()
		{
			using (var form = new Form { Name = "placed" })
			{
				var bounds = new Rectangle(30, 40, 300, 200);
				var location = Point.Empty;
				WhenShown(form, () => { location = form.Location; form.DialogResult = DialogResult.OK; });
				// With explicit bounds, ShowDialogLocated puts the form's location at their
				// corner.
				Assert.Equal(DialogResult.OK, form.ShowDialogLocated(null, false, bounds));
				Assert.Equal(bounds.Location, location);
			}
			// A form larger than the screen is placed at the working area's corner.
			using (var form = new Form { Name = "large" })
			{
				var area = Screen.PrimaryScreen.WorkingArea;
				form.Size = area.Size + new Size(100, 100);
				var location = new Point(-1, -1);
				WhenShown(form, () => { location = form.Location; form.DialogResult = DialogResult.OK; });
				// The form is larger than the working area, so it is placed at the area's
				// location.
				Assert.Equal(DialogResult.OK, form.ShowDialogLocated(null, true));
				Assert.Equal(area.Location, location);
			}
			var background = new Form { Name = "background", Text = "first" };
			// ShowSync shows the form without blocking and returns a handle; setting Title through
			// the handle changes the form's Text.
			var sync = background.ShowSync();
			WaitForForm("background");
			sync.Title = "second";
			Assert.Equal("second", background.Text);
			sync.Close();
			sync.CloseWeit();

			var list = new ListSelectionForm<string>();
			list.Item = "kept";
			WhenShown(list, () => list.CancelButton.PerformClick());
			// Cancelling returns the given default, not the item.
			Assert.Equal("none", list.ShowDialogSelectOrDefault("picked", "none"));

			// ToValid turns a null progress control into a non-null one.
			Assert.NotNull(((IProgressControl)null).ToValid());

			// The timer presses Accept on the confirmation form, so the call returns true.
			WhenOpened("CheckForm", form => form.AcceptButton.PerformClick());
			Assert.True("Sure?".ShowTrueOrFalseDialog());

			var panel = new Panel();
			using (var host = new DialogFormCore())
			{
				host.Controls.Add(panel);
				// Both helpers walk up to the hosting form.
				Assert.Same(host, panel.ParentControl<Form>());
				Assert.Same(host, panel.ParentWindow());
			}
		}

		[Fact]
		public void ProgressIsShownAndCancelledFromItsWindow()
		{
			var progress = GuiSynchronizer.ProgressControl();
			progress.StepLength = 4;
			progress.Start("job");
			var form = WaitForType("ProgressForm");
			progress.Step = 1;
			var sub = progress.SubProgress(2);
			sub.Start("part");
			sub.Step = 50;
			// Cancel shows the last values: step 1 of 4 plus half of a 2-step part.
			form.Invoke((Action)(() => Find<Button>(form, "button_cancel").PerformClick()));
			var shown = (Tuple<string, int, int>)form.Invoke((Func<Tuple<string, int, int>>)(() =>
			{
				var bar = Find<ProgressBar>(form, "progressBar0");
				return Tuple.Create(Find<Label>(form, "label0").Text, bar.Value, bar.Maximum);
			}));
			// The label reads 2 of 4, and the bar stands at 100 of a 200 maximum.
			Assert.Contains("2 / 4", shown.Item1);
			Assert.Equal(100, shown.Item2);
			Assert.Equal(200, shown.Item3);
			// Once cancelled, the next change to Step throws OperationCanceledException.
			Assert.Throws<OperationCanceledException>(() => progress.Step = 2);
			// The window then closes itself after its close interval.
			for (int i = 0; i < 200 && Application.OpenForms.Cast<Form>().Contains(form); i++) Thread.Sleep(100);
			Assert.DoesNotContain(form, Application.OpenForms.Cast<Form>());
		}

		private static Form WaitForType(string typeName)
		{
			for (int i = 0; i < 100; i++)
			{
				// The same lookup as in WhenOpened, but polled from the test thread for up to 10
				// s.
				var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
				if (form != null) return form;
				Thread.Sleep(100);
			}
			throw new TimeoutException(typeName);
		}

		[Fact]
		public void DroppedFilesAreReceivedByTheChildren()
		{
			var panel = new DropPanel();
			var host = new Panel();
			host.Controls.Add(panel);
			var drop = new DragDropFiles();
			FileInfo[] received = null;
			drop.DragDroped = files => received = files;
			// Set on the host, drag and drop also reaches the child panel, which gets AllowDrop.
			drop.SetDragDrop(host);
			Assert.True(panel.AllowDrop);
			var data = new DataObject(DataFormats.FileDrop, new[] { "/tmp/a.txt", "/tmp/b.txt" });
			var all = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
			var enter = new DragEventArgs(data, 0, 0, 0, all, DragDropEffects.None);
			// Entering with every effect allowed sets the effect on the enter arguments to Move.
			panel.Enter(enter);
			panel.Drop(new DragEventArgs(data, 0, 0, 0, all, DragDropEffects.Move));
			Assert.Equal(DragDropEffects.Move, enter.Effect);
			// The dropped paths arrive as FileInfo objects. Only their names are compared, so the
			// files need not exist.
			Assert.Equal(new[] { "a.txt", "b.txt" }, received.Select(f => f.Name));
			drop.UnsetDragDrop(host);
			// UnsetDragDrop turns AllowDrop off on the child again.
			Assert.False(panel.AllowDrop);
		}

		[Fact]
		public void FileAndFolderBrowsersPickFromTheTree()
		{
			var dir = new DirectoryInfo(TempDir());
			File.WriteAllText(Path.Combine(dir.FullName, "one.txt"), "1");
			File.WriteAllText(Path.Combine(dir.FullName, "two.txt"), "2");
			dir.CreateSubdirectory("sub");

			// One root folder gives a single node, and SelectedFolder can point at a subfolder.
			var tree = new FolderTreeView(new[] { dir });
			Assert.Single(tree.Nodes);
			tree.SelectedFolder = dir.GetDirectories("sub")[0];
			Assert.Equal("sub", tree.SelectedFolder.Name);

			var folders = WindowForms.FolderBrowser(new[] { dir });
			WhenShown((Form)folders, () => ((Form)folders).AcceptButton.PerformClick());
			// Accepting straight away returns the initial folder.
			var folder = folders.ShowDialogSelectOrDefault(dir.GetDirectories("sub")[0]);
			Assert.Equal("sub", folder.Name);

			var kind = Files.Text(Encoding.UTF8);
			var files = WindowForms.FileBrowser(kind);
			var form = (Form)files;
			WhenShown(form, () =>
			{
				// The tree opens on the folder of the initial file and lists its text files.
				Assert.Equal(2, All<ListView>(form).Single().Items.Count);
				// The file name is typed into the only editable text box.
				var name = All<TextBox>(form).Single(t => !t.ReadOnly);
				name.Text = "two.txt";
				form.AcceptButton.PerformClick();
			});
			var file = files.ShowDialogSelectOrDefault(new FileInfo(Path.Combine(dir.FullName, "one.txt")));
			Assert.Equal("two.txt", file.Name);
		}

		[Fact]
		public void FilesBrowserOpensOnTheStartFiles()
		{
			var dir = new DirectoryInfo(TempDir());
			File.WriteAllText(Path.Combine(dir.FullName, "one.txt"), "1");
			File.WriteAllText(Path.Combine(dir.FullName, "two.txt"), "2");
			var files = WindowForms.FilesBrowser(Files.Text(Encoding.UTF8));
			var form = (Form)files;
			var path = "";
			WhenShown(form, () =>
			{
				path = Find<TextBox>(form, "_textBox_path").Text;
				All<ListView>(form).Single().Items.Cast<ListViewItem>().Single(i => i.Text == "two.txt").Selected = true;
				form.AcceptButton.PerformClick();
			});
			var picked = files.ShowDialogSelectOrDefault(dir.GetFiles("one.txt"));
			// The path box shows the folder that holds the start files.
			Assert.Contains(dir.Name, path);
			Assert.Equal(new[] { "two.txt" }, picked.Select(f => f.Name));
		}

		[Fact]
		public void SaveLoadAndGetFileAskForTheFile()
		{
			var dir = TempDir();
			var io = Files.Text(Encoding.UTF8).Base;
			// Each call arms a fresh one-shot driver, which answers the next file browser with
			// saved.txt.
			Action pick = () => WhenOpened("FileBrowserForm", form =>
			{
				All<TextBox>(form).Single(t => !t.ReadOnly).Text = "saved.txt";
				form.AcceptButton.PerformClick();
			});
			pick();
			// The returned FileInfo is the file that was actually written, and it is read back to
			// check the content.
			var saved = io.Save("hello", new FileInfo(Path.Combine(dir, "first.txt")));
			Assert.Equal("hello", File.ReadAllText(saved.FullName));
			// Without an existing file, Load asks for one.
			pick();
			// Load reads the file picked in the browser, which is the one saved above.
			Assert.Equal("hello", io.Load(null, new FileInfo(Path.Combine(dir, "missing.txt")), FileOpenOptions.Select));
			pick();
			// GetFile with Select also asks, and the browser answers with the saved file.
			Assert.Equal(saved.FullName, io.GetFile(FileOpenOptions.Select, saved).FullName);
		}

		[Fact]
		public void TextFileWorksAsATextEditor()
		{
			var file = new FileInfo(Path.Combine(TempDir(), "text.txt"));
			File.WriteAllText(file.FullName, "first line\r\nsecond");
			var editor = Files.Text(Encoding.UTF8).Base.ToTextEditor(file);
			Assert.Equal("first line\r\nsecond", editor.Text);
			// Replace on this editor rewrites the file on disk at once.
			editor.Replace(StringSearchArgs.FromPattern("line", StringSearchOptions.None), StringEditArgs.FromPattern("row", StringEditOptions.None));
			Assert.Equal("first row\r\nsecond", File.ReadAllText(file.FullName));
			// The editor from the false overload also writes its new text to the file.
			var direct = Files.Text(Encoding.UTF8).Base.ToTextEditor(file, false);
			direct.SetTextAndSelection("new", IndexRange.Invalid);
			Assert.Equal("new", File.ReadAllText(file.FullName));
		}

		[Fact]
		public void FrameIsSizedByItsBoxes()
		{
			var frame = WindowForms.Frame();
			var client = Size.Empty;
			WhenShown(frame, () =>
			{
				var items = All<StatusStrip>(frame).Single().Items;
				// The width box is the status strip item just before the :W label.
				var width = items[items.IndexOf(items.Cast<ToolStripItem>().First(i => i.Text.StartsWith(":W"))) - 1];
				width.Text = "234";
				// Leaving the box validates it.
				typeof(ToolStripControlHost).GetMethod("OnValidated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(width, new object[] { EventArgs.Empty });
				// Read after validation has applied the typed width of 234.
				client = frame.PanelClient.OnScreenSize;
				frame.Close();
			});
			frame.ShowDialog();
			Assert.Equal(234, client.Width);
			// The frame uses its background colour as its transparency key.
			Assert.Equal(frame.BackColor, frame.TransparencyKey);
		}

		[Fact]
		public void ImageViewShowsTheImage()
		{
			var image = new Bitmap(40, 20);
			var view = WindowForms.ImageView(image, "caption", "title");
			var shown = (Image)null;
			WhenShown(view, () => { shown = view.DataImage; view.Close(); });
			view.ShowDialog();
			// The view holds the very image object it was given.
			Assert.Same(image, shown);
			Assert.Equal("title", view.Text);
			// SetImage reports whether an image was set: true for a bitmap, false for null.
			Assert.True(view.SetImage(new Bitmap(32, 32)));
			Assert.False(view.SetImage((Image)null));

			// Without a caption, a click on the picture closes the view.
			var closing = WindowForms.ImageView(image, clickClose: true);
			var closed = 0;
			var closedByClick = 0;
			closing.FormClosing += (_, __) => closed++;
			WhenShown(closing, () =>
			{
				// OnClick is protected, so the click on the picture box is raised through
				// reflection.
				typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(Find<PictureBox>(closing, "pictureBox_main"), new object[] { EventArgs.Empty });
				closedByClick = closed;
				// If the click did not close the view, the test closes it, so ShowDialog returns
				// and the assertion can fail normally.
				if (closed == 0) closing.Close();
			});
			closing.ShowDialog();
			Assert.Equal(1, closedByClick);
		}

		[Fact]
		public void ListSelectionKeepsAHistory()
		{
			var list = new ListSelectionForm<string>();
			list.Item = "one";
			list.Item = "two";
			list.Item = "three";
			var selected = 0;
			list.ItemSelected += () => selected++;
			WhenShown(list, () =>
			{
				// "one" was moved to the top by the dialog's initial item: one, three, two.
				Find<ListBox>(list, "_listBox_items").SelectedIndex = 2;
				list.AcceptButton.PerformClick();
			});
			// The accepted row is two, and ItemSelected fires once.
			Assert.Equal("two", list.ShowDialogSelect("one"));
			Assert.Equal(1, selected);
			Assert.Equal("one", list.TopItem);
			// ExportList saves the history, and ImportList in a new form reads it back with one on
			// top.
			list.ExportList();
			var other = new ListSelectionForm<string>();
			other.ImportList();
			Assert.Equal("one", other.TopItem);
		}

		[Fact]
		public void GuiMakerHelpers()
		{
			// Yellow maps to full-intensity RGB, and (200,200,50) maps back to Yellow.
			Assert.Equal(Color.FromArgb(255, 255, 0), ConsoleColor.Yellow.ToColor());
			Assert.Equal(ConsoleColor.Yellow, Color.FromArgb(200, 200, 50).ToByteColor());
			// A level stored in an edge value round-trips, negatives included.
			Assert.Equal(-3, ScreenEdgeKinds.Left.HorizonalLv(-3).HorizonalLv());
			Assert.True(ScreenEdgeKinds.Left.Right(true).Right());

			using (var form = new Form())
			{
				var strip = new ToolStrip();
				var top = new ToolStripDropDownButton("top");
				top.DropDownItems.Add("child");
				strip.Items.Add(top);
				var panel = new Panel { ContextMenuStrip = new ContextMenuStrip() };
				var box = new NumericUpDown { Maximum = 100 };
				panel.Controls.Add(box);
				form.Controls.Add(strip);
				form.Controls.Add(panel);
				var walked = form.Controls().ToArray();
				// The walk starts with the form itself and includes nested controls and a panel's
				// context menu strip.
				Assert.Same(form, walked[0]);
				Assert.Subset(new HashSet<Control>(walked), new HashSet<Control> { strip, panel, box, panel.ContextMenuStrip });
				// With false only direct children are listed, so the box inside the panel is left
				// out.
				Assert.DoesNotContain(box, form.Controls(false));
				// Strip items are flattened, drop-down children included.
				Assert.Equal(new[] { "top", "child" }, form.StripItems().Select(i => i.Text));

				var watcher = new ValueWatcher<decimal>();
				watcher.Value = 5;
				// Bind sets the box from the watcher, and later changes in the box flow back to
				// it.
				GuiMaker.Bind(watcher, box);
				Assert.Equal(5, box.Value);
				box.Value = 7;
				Assert.Equal(7, watcher.Value);

				form.Show();
				var frozen = false;
				// The action has run by the time InvokeFreezing returns.
				form.InvokeFreezing(() => frozen = true);
				Assert.True(frozen);
				form.Close();
			}

			var editor = new TextEditorCash();
			editor.SetTextAndSelection("ab ab", new IndexRange(1, 0));
			var search = StringSearchArgs.FromPattern("ab", StringSearchOptions.None);
			// The caret at 1 is inside the first ab, so the search skips it and finds the second
			// at start 3, length 2.
			Assert.Equal(new IndexRange(3, 2), editor.Place(StringSearchPlaces.CurrentOrAfterSkip, search));
			var places = new TextEditor[] { editor, new TextEditorCash() }.Places(StringSearchPlaces.CoreString, search);
			// The empty second editor has no match and adds no place.
			Assert.Single(places);

			// The timer closes the grid dialog that ShowOnDialog opens, so the call returns.
			WhenOpened("TabForm", form => form.Close());
			var grid = new[] { "a", "b" }.ShowOnDialog();
			Assert.NotNull(grid);

			var rule = search.ColoringArgs(Color.Red);
			// The ColoringArgs overload with only a colour gives a text rule.
			Assert.True(rule.ForText);
			Assert.Same(search, rule.Args);
		}

		#endregion

		#region rules

		[Fact]
		public void ColoringTextBoxColoursByRules()
		{
			using (var form = new Form())
			{
				var box = new ColoringTextBox();
				form.Controls.Add(box);
				form.Show();
				box.Text = "one two one";
				// The regex puts a group around o; the rule with group index 1 colours only that
				// group.
				var word = StringSearchArgs.FromPattern(@"(o)ne", StringSearchOptions.UseRegex);
				var back = word.ColoringArgs(Color.Yellow, false);
				var text = new ColoringTextBox.ColoringArgs(StringSearchArgs.FromPattern("two", StringSearchOptions.None), Color.Red, true, 0);
				var group = new ColoringTextBox.ColoringArgs(word, Color.Blue, true, 1);
				box.ColoringArguments = new[] { back, text, group };
				Func<int, Color> fore = i => { box.Select(i, 1); return box.SelectionColor; };
				// In "one two one", index 8 is the o of the last one, blue from the group rule.
				// Index 9, the n, keeps ForeColor, and index 4 lies in two and is red.
				Assert.Equal(Color.Blue.ToArgb(), fore(8).ToArgb());
				Assert.Equal(box.ForeColor.ToArgb(), fore(9).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), fore(4).ToArgb());
				// A typed change is coloured again.
				box.Select(0, 0);
				box.SelectedText = "two ";
				// After the insert the text is "two one two one", and the new two at index 1 is
				// red.
				Assert.Equal(Color.Red.ToArgb(), fore(1).ToArgb());

				box.CanColoring = false;
				// With colouring turned off, the text shows in ForeColor.
				Assert.Equal(box.ForeColor.ToArgb(), fore(1).ToArgb());

				box.Select(8, 3);
				// Paste replaces the selected two at index 8.
				box.Paste("2");
				Assert.Equal("two one 2 one", box.Text);
				Assert.Equal("3", box.ListItems(2));
				var editor = box.GetEditor();
				// GetEditor returns the same instance on each call.
				Assert.Same(editor, box.GetEditor());
				editor.SetTextAndSelection("x\ny", IndexRange.Invalid);
				Assert.Equal("x\ny", box.Text);
				Pump();
				form.Close();
			}
		}

		[Fact]
		public void ColoringRulesAreClonedSwappedAndSaved()
		{
			var a = StringSearchArgs.FromPattern("a", StringSearchOptions.None).ColoringArgs(Color.Red);
			var b = StringSearchArgs.FromPattern("b", StringSearchOptions.IgnoreCase).ColoringArgs(Color.Blue, false);
			b.Message = "B";
			// Clone copies Args, so changing the clone's pattern leaves the pattern of a
			// untouched.
			var clone = a.Clone();
			clone.Args.CopyFrom(StringSearchArgs.FromPattern("z", StringSearchOptions.None));
			Assert.Equal("a", a.Args.Pattern);
			// Swap exchanges pattern, message and ForText between the two rules.
			a.Swap(b);
			Assert.Equal(new object[] { "b", "B", false }, new object[] { a.Args.Pattern, a.Message, a.ForText });
			Assert.Equal(new object[] { "a", null, true }, new object[] { b.Args.Pattern, b.Message, b.ForText });

			var file = new FileInfo(Path.Combine(TempDir(), "rules.xml"));
			var io = Files.SerialXml<ColoringTextBox.ColoringArgs[]>();
			// SerialXml round-trips an array of rules, keeping the option, colour and message of
			// each.
			io.Save(file, new[] { a, b });
			var loaded = io.Load(file, null);
			Assert.Equal(new[] { "b", "a" }, loaded.Select(r => r.Args.Pattern));
			Assert.Equal(StringSearchOptions.IgnoreCase, loaded[0].Args.Option);
			Assert.Equal(Color.Blue.ToArgb(), loaded[0].Color.ToArgb());
			Assert.Equal("B", loaded[0].Message);
		}

		[Fact]
		public void SelectionCancelledGivesTheDefault()
		{
			var list = new ListSelectionForm<string>();
			list.Item = "kept";
			WhenShown(list, () =>
			{
				// The dialog put "default" on top; "kept" is chosen, then cancelled.
				Find<ListBox>(list, "_listBox_items").SelectedIndex = 1;
				list.CancelButton.PerformClick();
			});
			Assert.Equal("default", list.ShowDialogSelect("default"));
		}

		[Fact]
		public void BackgroundDialogReportsItsResult()
		{
			var form = new Form { Name = "reporting" };
			var answer = DialogResult.None;
			var called = new ManualResetEvent(false);
			// The callback receives the dialog result when the form closes, and ShowSync itself
			// does not block.
			var sync = form.ShowSync((_, result) => { answer = result; called.Set(); });
			WaitForForm("reporting");
			// DialogResult is set on the form's own thread, which closes the form.
			form.Invoke((Action)(() => form.DialogResult = DialogResult.Yes));
			Assert.True(called.WaitOne(10000));
			Assert.Equal(DialogResult.Yes, answer);
			// CloseWeit returns the same result.
			Assert.Equal(DialogResult.Yes, sync.CloseWeit());
		}

		[Fact]
		public void ScreenEdgeLevels()
		{
			var edge = ScreenEdgeKinds.Left.VerticalLv(2);
			// HorizonalLv1 holds for level 1 and not for level 2.
			Assert.True(edge.HorizonalLv(1).HorizonalLv1());
			Assert.False(edge.HorizonalLv(2).HorizonalLv1());
			// Setting a horizontal level leaves the vertical one at 2.
			Assert.Equal(2, edge.HorizonalLv(-2).VerticalLv());
			// Levels wrap: 260 gives 4, as 260 - 256.
			Assert.Equal(4, edge.HorizonalLv(260).HorizonalLv());
			Assert.True(edge.Left() && edge.IsEdge() && !edge.Top());
			// Edge replaces the edge kind.
			Assert.Equal(ScreenEdgeKinds.Bottom, edge.Edge(ScreenEdgeKinds.Bottom).Edge());
		}

		[Fact]
		public void ConsoleColoursMapBothWays()
		{
			// DarkYellow uses 127 in its red and green channels.
			Assert.Equal(Color.FromArgb(127, 127, 0), ConsoleColor.DarkYellow.ToColor());
			Assert.Equal(Color.DarkGray, ConsoleColor.DarkGray.ToColor());
			Assert.Equal(ConsoleColor.White, Color.FromArgb(200, 200, 200).ToByteColor());
			// Any RGB value maps to some console colour: (50,150,150) gives DarkCyan and
			// (128,128,128) gives Gray.
			Assert.Equal(ConsoleColor.DarkCyan, Color.FromArgb(50, 150, 150).ToByteColor());
			Assert.Equal(ConsoleColor.Black, Color.FromArgb(50, 50, 50).ToByteColor());
			Assert.Equal(ConsoleColor.Gray, Color.FromArgb(128, 128, 128).ToByteColor());
			// Every console colour comes back from its RGB.
			Assert.All((ConsoleColor[])Enum.GetValues(typeof(ConsoleColor)), c => Assert.Equal(c, c.ToColor().ToByteColor()));
		}

		#endregion
	}
}
