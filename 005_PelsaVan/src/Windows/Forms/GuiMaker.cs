/*
 * Helpers for a WinForms editor UI: conversion between ConsoleColor and System.Drawing colours,
 * and bit-packed read/write accessors for ScreenEdgeKinds edge flags and signed levels. Text
 * editors can be gathered from IO sources and folders, and each is paired with a search range.
 * Control trees and tool-strip menus can be walked recursively. Watchers can be bound two-way to
 * controls. Window redraw can be suspended around a batch of changes through WM_SETREDRAW, guarded
 * by one static flag that every control shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.IO;
using PelsaVan.Collections.Generic;
using PelsaVan.Reflection;
using PelsaVan.Text;
using PelsaVan.Windows;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Reflection;

namespace PelsaVan.Windows.Forms
{ 
    public static class GuiMaker
	{
		#region WinAPI

		/// <summary>
		/// Used only by InvokeFreezing to send WM_SETREDRAW, turning painting of a window handle
		/// off (wParam 0) and back on (wParam 1).
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern System.IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		private const int WM_SETREDRAW = 0xB;
		private const int Win32False = 0;
		private const int Win32True = 1;

		#endregion
		#region Color
		/// <summary>
		/// Masks over ConsoleColor values: one bit each for red, green and blue, plus the DarkGray
		/// bit that marks the bright half of the palette.
		/// </summary>
		private const ConsoleColor BitColorBaseR = ConsoleColor.DarkRed;
		private const ConsoleColor BitColorBaseG = ConsoleColor.DarkGreen;
		private const ConsoleColor BitColorBaseB = ConsoleColor.DarkBlue;
		private const ConsoleColor BitColorBaseL = ConsoleColor.DarkGray;


		/// <summary>
		/// Each colour bit that is set gives its channel 255 when the bright bit is also set, else
		/// 127. Yellow has the bright, red and green bits, giving (255, 255, 0); DarkYellow gives
		/// (127, 127, 0), Gray (127, 127, 127) and Black (0, 0, 0).
		/// </summary>
		public static Color ToColor(this ConsoleColor color)
		{
			// DarkGray is the bright bit alone and would come out black, so it maps to the
			// System.Drawing DarkGray instead.
			if (color == ConsoleColor.DarkGray)
				return Color.DarkGray;
			var depth = (color & BitColorBaseL) == BitColorBaseL ? byte.MaxValue : 127u;
			var _r = (color & BitColorBaseR) == BitColorBaseR ? depth : 0;
			var _g = (color & BitColorBaseG) == BitColorBaseG ? depth : 0;
			var _b = (color & BitColorBaseB) == BitColorBaseB ? depth : 0;
			var c = Color.FromArgb((int)_r, (int)_g, (int)_b);
			return c;
		}

		/// <summary>
		/// Channels over 176 pick a bright colour, with red tested first, then green, then blue, so
		/// (200, 200, 200) takes the red branch and becomes White. Checked for all sixteen values,
		/// every ToColor output maps back to its own ConsoleColor. For example, (127, 127, 0) has
		/// no channel over 176 and neither R nor G under 80, so B under 80 leads to DarkYellow.
		/// </summary>
		public static ConsoleColor ToByteColor(this Color color)
		{
			if (color.ToArgb() == Color.DarkGray.ToArgb())
				return ConsoleColor.DarkGray;
			if (color.R > 176)
				return ToByteLignt(ConsoleColor.Red, color.G, color.B, ConsoleColor.Yellow, ConsoleColor.Magenta);
			if (color.G > 176)
				return ToByteLignt(ConsoleColor.Green, color.B, color.R, ConsoleColor.Cyan, ConsoleColor.Yellow);
			if (color.B > 176)
				return ToByteLignt(ConsoleColor.Blue, color.R, color.G, ConsoleColor.Magenta, ConsoleColor.Cyan);
			// Reached only when no channel is over 176. The first channel under 80 picks the dark
			// family, and the other two are judged against 127. Example: (50, 150, 150) becomes
			// DarkCyan; (50, 50, 50) becomes Black.
			if (color.R < 80)
				return ToByteDark(ConsoleColor.DarkCyan, color.G, color.B, ConsoleColor.DarkGreen, ConsoleColor.DarkBlue);
			if (color.G < 80)
				return ToByteDark(ConsoleColor.DarkMagenta, color.B, color.R, ConsoleColor.DarkBlue, ConsoleColor.DarkRed);
			if (color.B < 80)
				return ToByteDark(ConsoleColor.DarkYellow, color.R, color.G, ConsoleColor.DarkRed, ConsoleColor.DarkGreen);

			// Fallback for mid-range colours where no channel is over 176 or under 80, e.g. (127,
			// 127, 127).
			return ConsoleColor.Gray;
		}

		/// <summary>
		/// Each other channel over 128 adds its mix: both give White, only the first gives _2, only
		/// the second gives _3, and neither keeps _1. In the red branch, (255, 200, 0) returns
		/// Yellow.
		/// </summary>
		private static ConsoleColor ToByteLignt(this ConsoleColor _1, byte rgb2, byte rgb3, ConsoleColor _2, ConsoleColor _3)
		{
			if (rgb2 > 128)
			{
				if (rgb3 > 128)
					return ConsoleColor.White;
				return _2;
			}
			if (rgb3 > 128)
				return _3;
			return _1;
		}

		/// <summary>
		/// Both other channels at 127 or over give the mix colour passed first. One alone gives its
		/// own dark colour, and neither gives Black.
		/// </summary>
		private static ConsoleColor ToByteDark(this ConsoleColor _23, byte rgb2, byte rgb3, ConsoleColor _2, ConsoleColor _3)
		{
			if (rgb2 >= 127)
			{
				if (rgb3 >= 127)
					return _23;
				return _2;
			}
			if (rgb3 >= 127)
				return _3;
			return ConsoleColor.Black;
		}

		#endregion
		#region IDE system

		/// <summary>
		/// The magnitude is an 8-bit value in bits 8–15 of the enum value, and its sign comes from
		/// the HorizonalPlus flag, so magnitude 3 with the flag clear reads as -3.
		/// </summary>
		public static int HorizonalLv(this ScreenEdgeKinds edge)
		{
			var level = ((int)edge & 0x00ff00) >> 8;
			return edge.HorizonalPlus() ? level : -level;
		}
		/// <summary>
		/// Same scheme as HorizonalLv, with the magnitude in bits 16–23 and the sign in
		/// VerticalPlus.
		/// </summary>
		public static int VerticalLv(this ScreenEdgeKinds edge)
		{
			var level = ((int)edge & 0xff0000) >> 16;
			return edge.VerticalPlus() ? level : -level;
		}
		/// <summary>
		/// Stores the sign in HorizonalPlus and the absolute value in bits 8–15, leaving every
		/// other bit as it was. Zero sets the plus flag, and -5 stores 5 with the flag cleared.
		/// Magnitudes over 255 keep only their low byte, so 300 is stored as 44.
		/// </summary>
		public static ScreenEdgeKinds HorizonalLv(this ScreenEdgeKinds edge, int changeValue)
		{
			if (changeValue < 0)
			{
				edge = edge.HorizonalPlus(false);
				changeValue = -changeValue;
			}
			else
				edge = edge.HorizonalPlus(true);
			return (ScreenEdgeKinds)(((int)edge & ~0x00ff00) | ((changeValue << 8) & 0x00ff00));
		}
		/// <summary>
		/// Vertical counterpart of the setter above, using VerticalPlus and bits 16–23 with the
		/// same truncation to one byte.
		/// </summary>
		public static ScreenEdgeKinds VerticalLv(this ScreenEdgeKinds edge, int changeValue)
		{
			if (changeValue < 0)
			{
				edge = edge.VerticalPlus(false);
				changeValue = -changeValue;
			}
			else
				edge = edge.VerticalPlus(true);
			return (ScreenEdgeKinds)(((int)edge & ~0xff0000) | ((changeValue << 16) & 0xff0000));
		}

		public static bool IsEdge(this ScreenEdgeKinds edge) => edge.HorizonalEdge() || edge.VerticalEdge();
		/// <summary>
		/// Keeps only the bits inside BottomRight, dropping both level bytes.
		/// </summary>
		public static ScreenEdgeKinds Edge(this ScreenEdgeKinds edge) => edge & ScreenEdgeKinds.BottomRight;
		public static bool HorizonalLv1(this ScreenEdgeKinds edge) => (edge & ScreenEdgeKinds.HorizonalLv1) == 0 ? false : true;

		/// <summary>
		/// Left holds only when, among the bits in the Right mask, exactly the HorizonalEdge bit is
		/// set; Top tests the Bottom mask against VerticalEdge the same way.
		/// </summary>
		public static bool Left(this ScreenEdgeKinds edge) => (edge & ScreenEdgeKinds.Right) == ScreenEdgeKinds.HorizonalEdge;
		public static bool Right(this ScreenEdgeKinds edge) => ((edge & ScreenEdgeKinds.Right) == ScreenEdgeKinds.Right);
		public static bool Top(this ScreenEdgeKinds edge) => (edge & ScreenEdgeKinds.Bottom) == ScreenEdgeKinds.VerticalEdge;
		public static bool Bottom(this ScreenEdgeKinds edge) => ((edge & ScreenEdgeKinds.Bottom) == ScreenEdgeKinds.Bottom);
		public static bool HorizonalEdge(this ScreenEdgeKinds edge) => (edge & ScreenEdgeKinds.HorizonalEdge) == 0 ? false : true;
		public static bool HorizonalPlus(this ScreenEdgeKinds edge) => (edge & ScreenEdgeKinds.HorizonalPlus) == 0 ? false : true;
		public static bool VerticalEdge(this ScreenEdgeKinds edge) => (edge & ScreenEdgeKinds.VerticalEdge) == 0 ? false : true;
		public static bool VerticalPlus(this ScreenEdgeKinds edge) => (edge & ScreenEdgeKinds.VerticalPlus) == 0 ? false : true;

		/// <summary>
		/// Replaces just the BottomRight bits with those of changeValue and keeps the level bytes.
		/// </summary>
		public static ScreenEdgeKinds Edge(this ScreenEdgeKinds edge, ScreenEdgeKinds changeValue) => (edge & ~ScreenEdgeKinds.BottomRight) | (changeValue & ScreenEdgeKinds.BottomRight);
		/// <summary>
		/// Left and Right clear both low bits (the HorizonalEdge and HorizonalPlus bits) before
		/// setting theirs. Passing false therefore clears the whole horizontal edge and also the
		/// sign stored by HorizonalLv(int). Top and Bottom do the same with the bits for 4 and 8.
		/// </summary>
		public static ScreenEdgeKinds Left(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~3 | (int)ScreenEdgeKinds.HorizonalEdge * (changeValue ? 1 : 0));
		public static ScreenEdgeKinds Right(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~3 | (int)ScreenEdgeKinds.Right * (changeValue ? 1 : 0));
		public static ScreenEdgeKinds Top(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~0xc | (int)ScreenEdgeKinds.VerticalEdge * (changeValue ? 1 : 0));
		public static ScreenEdgeKinds Bottom(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~0xc | (int)ScreenEdgeKinds.Bottom * (changeValue ? 1 : 0));
		/// <summary>
		/// Each single-flag setter clears its bit through a literal mask and sets it again only
		/// when changeValue is true.
		/// </summary>
		public static ScreenEdgeKinds HorizonalEdge(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~1 | (int)ScreenEdgeKinds.HorizonalEdge * (changeValue ? 1 : 0));
		public static ScreenEdgeKinds HorizonalPlus(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~2 | (int)ScreenEdgeKinds.HorizonalPlus * (changeValue ? 1 : 0));
		public static ScreenEdgeKinds VerticalEdge(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~4 | (int)ScreenEdgeKinds.VerticalEdge * (changeValue ? 1 : 0));
		public static ScreenEdgeKinds VerticalPlus(this ScreenEdgeKinds edge, bool changeValue) => (ScreenEdgeKinds)((int)edge & ~8 | (int)ScreenEdgeKinds.VerticalPlus * (changeValue ? 1 : 0));
		#endregion

		/// <summary>
		/// Hides the inherited static object.Equals and object.ReferenceEquals from editor
		/// completion on this class; both forward unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB) => object.Equals(objA, objB);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);

		/// <summary>
		/// Shared by every call on every control. While any InvokeFreezing is running, a nested
		/// call, even on another control, only runs its action and leaves that control's redraw on.
		/// </summary>
		private static bool _invoking;
		/// <summary>
		/// tell system that this controll begin a draw command freezing.
		/// </summary>
		/// <param name="control"></param>
		public static void InvokeFreezing(this Control control, Action action)
		{
			if (control == null || action == null)
				return;
			if (_invoking)
			{
				action();
				return;
			}
			_invoking = true;
			try
			{
				// Painting is suspended before the action runs. The finally block restores it even
				// when the action throws, then invalidates the control and its children so the
				// changes made while frozen get painted.
				SendMessage(control.Handle, WM_SETREDRAW, Win32False, 0);
				action();
			}
			finally
			{
				SendMessage(control.Handle, WM_SETREDRAW, Win32True, 0);
				control.Invalidate(true);
				_invoking = false;
			}
		}


		/// <summary>
		/// Read string place in range argument created by <paramref name="editor"/>.
		/// </summary>
		/// <param name="editor"></param>
		/// <returns></returns>
		public static IndexRange Place(this TextEditor editor, StringSearchPlaces place,
			StringSearchArgs search = null)
		{
			// Range receives the place kind, the whole text, the current selection and the
			// optional search arguments.
			Checker.NotNull(editor);
			var current = editor.Text;
			return StringExtensions.Range(place, current, editor.Selection, search);
		}

		/// <summary>
		/// for Visual-Source-Editing Only.
		/// fix target string from specified <see cref="StringSearchPlaces"/> and combined <paramref name="editors"/>.
		/// </summary>
		/// <param name="place"></param>
		/// <param name="search"></param>
		/// <param name="fileIOs"></param>
		/// <param name="exceptList"></param>
		/// <param name="dir"></param>
		/// <param name="files"></param>
		/// <returns></returns>
		public static IEnumerable<KeyValuePair<TextEditor, IndexRange>> Places(this IEnumerable<TextEditor> editors, StringSearchPlaces place,
			StringSearchArgs search = null,
			IEnumerable<IFileIO<string>> fileIOs = null,
			bool cash = true,
			IEnumerable<FileInfo> exceptList = null,
			DirectoryInfo dir = null, params KeyValuePair<IFileIO<string>, FileInfo>[] files)
		{
			// With IO sources given and a Files or Folder place, editors are built from files.
			// Otherwise the passed editors are used, cut to the first one unless the place is
			// MultiText. Each resulting editor is paired with its range from Place.
			Checker.NotNull(editors);
			if (fileIOs != null && fileIOs.Where().Count() > 0 && (place.Files() || place.Folder()))
			{// use ios.
				fileIOs = fileIOs.Where().ToArray();
				// Files passed in are used as given. Without them, each IO's last access is reset
				// and its files are gathered and paired with that IO. When the place is not Files,
				// any passed files are dropped.
				if (place.Files())
				{
					if (files == null || files.Length == 0)
					{
						fileIOs.Eval(io => io.ResetLastAccess());
						var addFiles = fileIOs.GetFiles();
						files = addFiles.Value.ZipKey(_ => addFiles.Key).ToArray();
					}
				}
				else
					files = null;
				files = files ?? new KeyValuePair<IFileIO<string>, FileInfo>[0];
				if (place.Folder())
				{
					// Folder places add the files of dir, which defaults to Files.GetFolder(); a
					// null folder adds nothing.
					dir = dir ?? Files.GetFolder();
					if (dir != null)
						files = files.Concat(dir.GetFiles(fileIOs)).ToArray();
				}
				// Pairs with a null IO or file are dropped, and the rest are grouped by FullNameID
				// so exceptList removes every pair for an excluded path. Flattening keeps each
				// remaining pair, so one file reached through two IOs still yields two editors.
				var items = files.Where(file => file.Key != null && file.Value != null)
					.GroupBy(file => file.Value.FullNameID());
				if (exceptList != null)
				{
					var exceptID = exceptList.Select(file => file.FullNameID()).ToArray();
					items = items.Where(g => !exceptID.Contains(g.Key));
				}
				files = items.SelectMany().ToArray();
				// use file-info.
				var addRange = files.Select(file => file.Key.ToTextEditor(file.Value, cash)).ToArray();
				// MultiText appends the file editors to the given ones; otherwise the file editors
				// replace them.
				if (place.MultiText())
					editors = editors.Concat(addRange);
				else
					editors = addRange;
			}
			else if (!place.MultiText())
				// not using io system anywhere,
				// if not target with multipual text, 
				// fix to first editor.
				editors = TypeInference.Cash(editors.FirstOrDefault()).Repeat(1).Where();

			 // aggre. range
			return editors.ZipValue(e => e.Place(place, search));
		}


		/// <summary>
		/// Parse source by IO as Text-Editor-Controller.
		/// </summary>
		/// <param name="io"></param>
		/// <param name="file"></param>
		/// <returns></returns>
		public static TextEditor ToTextEditor(this IFileIO<string> io, FileInfo file = null, bool cash = true, string newLine = "\r\n")
		{
			// file defaults to io.GetFile(); cash chooses FileStreamEditorCashed over
			// FileStreamEditor.
			Checker.ArgumentNotNull(io, 1);
			if (file == null)
				file = io.GetFile();
			return cash ? (TextEditor)new FileStreamEditorCashed(io, file, newLine) : new FileStreamEditor(io, file, newLine);
		}

		#region FORM-CONTROL

		/// <summary>
		/// The collection is non-generic; Cast gives it a typed sequence for LINQ.
		/// </summary>
		public static IEnumerable<Control> AsEnumerable(this Control.ControlCollection collection)
		{
			Checker.NotNull(collection);
			return collection.Cast<Control>().AsEnumerable();
		}

		public static IEnumerable<ToolStripItem> AsEnumerable(this ToolStripItemCollection collection)
		{
			Checker.NotNull(collection);
			return collection.Cast<ToolStripItem>().AsEnumerable();
		}

		/// <summary>
		/// Find Forms.Control in sub-stack recursivly.
		/// </summary>
		/// <param name="control"></param>
		public static IEnumerable<Control> Controls(this Control control, bool deep = true)
		{
			// Deep mode seeds the walk with the control itself and expands it through
			// ControlsCore. Shallow mode returns only the direct children plus the menu strips.
			Checker.NotNull(control);
			if (deep)
				return TypeInference.Cash(control).Repeat(1).SelectAll(ControlsCore);
			return control.ControlsCore();
		}

		/// <summary>
		/// Find Forms.ToolStrip in sub-stack recursivly.
		/// </summary>
		/// <param name="control"></param>
		public static IEnumerable<ToolStripItem> StripItems(this Control control, bool deep = true)
		{
			// Walks all controls first, takes the items of each ToolStrip among them, then expands
			// each item through its drop-down items.
			Checker.NotNull(control);
			if (deep)
				return TypeInference.Cash(control).Repeat(1)
				   .SelectAll(ControlsCore)
				   .SelectMany(StripItemsCore)
				   .SelectAll(StripItemsCore);
			return control.StripItemsCore();
		}

		public static IEnumerable<ToolStripItem> StripItems(this ToolStripItem strip, bool deep = true)
		{
			Checker.NotNull(strip);
			if (deep)
				return TypeInference.Cash(strip).Repeat(1)
					.SelectAll(StripItemsCore);
			return strip.StripItemsCore();
		}

		private static IEnumerable<Control> ControlsCore(this Control control)
		{
			// Adds the ContextMenuStrip and, for a Form, its MainMenuStrip to the child controls,
			// then applies Where() to the combined sequence.
			return control.Controls.AsEnumerable()
				.ConcatItem(control.ContextMenuStrip,
				TypeInference.Cash(control as Form).IfNotNull(f => f.MainMenuStrip))
				.Where();
		}

		private static IEnumerable<ToolStripItem> StripItemsCore(this Control control)
		{
			// Anything that is not a ToolStrip gives an empty sequence rather than null, so
			// SelectMany and SelectAll can chain over it.
			var items = TypeInference.Cash(control as ToolStrip).IfNotNull(strip => strip.Items.AsEnumerable());
			return items ?? TypeInference.ToEmpty(items);
		}

		private static IEnumerable<ToolStripItem> StripItemsCore(this ToolStripItem strip)
		{
			var items = TypeInference.Cash(strip as ToolStripDropDownItem).IfNotNull(drop => drop.DropDownItems.AsEnumerable());
			return items ?? TypeInference.ToEmpty(items);
		}

		#endregion


		/// <summary>
		/// bind toString-able value on watcher with control.
		/// </summary>
		/// <param name="strip"></param>
		public static void Bind(this ITextWatcher watcher, ToolStripItem strip)
		{
			// Two-way binding: the watcher's text is pushed first, then each side writes to the
			// other on change. No handler is ever detached here.
			Checker.ArgumentNotNull(strip, 1);
			strip.Text = watcher.Text;
			strip.TextChanged += (_, __) => watcher.Text = strip.Text;
			watcher.TextChanged += () => strip.Text = watcher.Text;
		}

		/// <summary>
		/// bind toString-able value on watcher with control.
		/// </summary>
		/// <param name="control"></param>
		public static void Bind(this ITextWatcher watcher, Control control, bool strict = false)
		{
			Checker.ArgumentNotNull(control, 1);
			control.Text = watcher.Text;
			// strict copies on every TextChanged, such as each keystroke; otherwise the control's
			// text reaches the watcher only after Validated.
			if (strict)
				control.TextChanged += (_, __) => watcher.Text = control.Text;
			else
				control.Validated += (_, __) => watcher.Text = control.Text;
			watcher.TextChanged += () => control.Text = watcher.Text;
		}

		/// <summary>
		/// bind specify value watcher and default propertyName('Value') of raw control.
		/// </summary>
		public static void Bind<T>(this ValueWatcher<T> watcher, Control control, string propertyName = "Value") => watcher.Bind<T, T>(control, null, propertyName);

		/// <summary>
		/// bind specify value watcher and default propertyName('Value') of raw control.
		/// </summary>
		public static void Bind<T1, T2>(this ValueWatcher<T1> watcher, Control control, IValueConverter<T1, T2> converter, string propertyName = "Value")
		{
			Checker.ArgumentNotNull(control, 1);
			Checker.ArgumentNotNull(propertyName, 1);
			// The property and an event named "<propertyName>Changed" are found by reflection.
			// That event must accept a plain EventHandler, since one is attached to it below.
			var prop = control.GetType().GetProperty(propertyName);
			var evnt = control.GetType().GetEvent(propertyName + "Changed");
			Checker.ArgumentTrue(prop != null, 1);
			Checker.ArgumentTrue(evnt != null, 1);
			Func<T1> getter = null;
			Action<T1> setter = null;
			// A property typed exactly T1 is bound directly. Any other type needs the converter
			// both ways; for example, a ValueWatcher<int> on a NumericUpDown's decimal Value
			// converts decimal to int when reading and int to decimal when writing.
			if (prop.PropertyType == typeof(T1))
			{
				getter = prop.GetGetMethod().ToDelegate<Func<T1>>(control);
				setter = prop.GetSetMethod().ToDelegate<Action<T1>>(control);
			}
			else
			{
				Checker.ArgumentNotNull(converter, 1);
				var s_getter = prop.GetGetMethod().ToDelegate<Func<T2>>(control);
				var s_setter = prop.GetSetMethod().ToDelegate<Action<T2>>(control);
				getter = () => converter.Convert(s_getter());
				setter = ss => s_setter(converter.Convert(ss));
			}
			Checker.ArgumentTrue(getter != null, 1);
			Checker.ArgumentTrue(setter != null, 1);

			// The watcher's value goes to the control first; after that, the control event and
			// ValueChanged keep the two in step.
			setter(watcher.Value);
			EventHandler changed = (_, __) => watcher.Value = getter();
			evnt.AddEventHandler(control, changed);
			watcher.ValueChanged += () => setter(watcher.Value);
		}


		/// <summary>
		/// assign click-element(ref-param) text to watcher.
		/// </summary>
		/// <param name="watcher"></param>
		/// <param name="textbox"></param>
		public static void SetupInputBox(this ToolStripTextBox textbox, ITextWatcher watcher = null)
		{
			// Focus selects all text. Enter commits the text to the watcher, if one is given, and
			// reselects single-line text so the next typing replaces it.
			Checker.NotNull(textbox);
			textbox.GotFocus += (_, __) => textbox.SelectAll();
			textbox.KeyDown += (_, e) =>
			 {
				 if (e.KeyCode == Keys.Return)
				 {
					 if (watcher != null)
						 watcher.Text = textbox.Text;
					 if (!textbox.Multiline)
						 textbox.SelectAll();
				 }
			 };
		}


		/// <summary>
		/// assign click-element(ref-param) text to watcher.
		/// </summary>
		/// <param name="watcher"></param>
		/// <param name="textbox"></param>
		public static void SetupInputBox(this TextBox textbox, ITextWatcher watcher = null)
		{
			// Same behaviour as the ToolStripTextBox overload, for a plain TextBox.
			Checker.NotNull(textbox);
			textbox.GotFocus += (_, __) => textbox.SelectAll();
			textbox.KeyDown += (_, e) =>
			{
				if (e.KeyCode == Keys.Return)
				{
					if (watcher != null)
						watcher.Text = textbox.Text;
					if (!textbox.Multiline)
						textbox.SelectAll();
				}
			};
		}



		public static GridCollectionCore<string> ShowOnDialog(this IEnumerable items, IWin32Window owner = null, bool expand = true)
		{
			// Items is read before the modal dialog opens and is null when the current control is
			// not a TabPageMenu hosting a MatrixGridView. ShowDialog blocks until the form closes.
			var form = WindowForms.MatrixGridView(items, expand);
			var core = (form.CurrentControl() as TabPageMenu)?.Control as MatrixGridView;
			var result = core == null ? null : core.Items;
			form.ShowDialog(owner);
			return result;
		}

		public static ColoringTextBox.ColoringArgs ColoringArgs(this StringSearchArgs args, Color color, bool forText = true)
		{
			// args must not be null; color and forText pass straight into the new ColoringArgs.
			Checker.ArgumentNotNull(args, 1);
			return new ColoringTextBox.ColoringArgs(args, color, forText, 0);
		}
	}
}
