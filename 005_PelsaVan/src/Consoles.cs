/*
 * Holds the library's shared console state and helpers around System.Console. A fixed Default
 * console (a BaseWindowConsole) has its Out and In replaced by the Default setter, SetToConsole,
 * Set and ChangeOut. TableWriter and ToTableWriter hand out one cached TableWriter over
 * Default.Out, which the Default setter and SetToConsole clear. ChangeOut builds an output writer
 * from mode letters typed at the console. CommandPrompt, LoopReadind and ReadValue drive
 * line-based input, and errors from commands go to Checker.Inform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan
{
	/// <summary>
	/// Consoles の概要の説明です
	/// </summary>
	public static class Consoles
	{
		#region Instance

		/// <summary>
		/// Internal, so other types in the assembly can share it; in this class only the Error and
		/// ErrorInternal setters take it.
		/// </summary>
		internal static readonly object __lock_key = new object();

		private static readonly IConsole __null = new ConsoleReadOnly(TextWriter.Null, TextReader.Null);
		/// <summary>
		/// Pairs TextWriterOriginal's writer with Console.In, so text written through Original
		/// reaches OriginalObserver even after System.Console is redirected.
		/// </summary>
		private static readonly IConsole __original = new ConsoleReadOnly(TextWriterOriginal.Single, Console.In);
		internal static readonly Windows.Forms.IConsoleWindow __default = new Windows.Forms.BaseWindowConsole();

		private static TextWriter __internal_error = TextWriter.Null;
		/// <summary>
		/// Cached TableWriter for Default.Out; null means ToTableWriter builds a new one on its
		/// next default request.
		/// </summary>
		private static TableWriter __default_table = null;

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public static bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		static Consoles()
		{
			// Goes through the Error setter, so the informer writer built from
			// CompoundConsoleErrorInformer is installed under the lock.
			Error = TextWriters.ErrorInformer(TextWriterOptions.CompoundConsoleErrorInformer);
			
			// System.Console output is pointed at Original's writer, so ordinary console text also
			// feeds OriginalObserver.
			Console.SetOut(__original.Out);
		}

		/* Null
		 * 入力も出力もしないコンソール
		 */
		public static IConsole Null { get { return __null; } }

		/* Original
		 * System.Consle に設定されたコンソール(TextWriterOriginal + Console.In)
		 */
		public static IConsole Original { get { return __original; } }

		public static IConsole Default
		{
			get { return __default; }
			// A null value is ignored. The fixed __default instance keeps its identity and only
			// takes the new Out and In, so code holding Default stays in step; the cached table is
			// dropped because it wraps the old Out.
			set
			{
				if (value != null)
				{
					__default.Out = value.Out;
					__default.In = value.In;
					__default_table = null;
				}
			}
		}

		public static Windows.Forms.TextEditor OriginalObserver { get { return TextWriterOriginal.Single.Editor; } }
		public static void OriginalObserverReset()
		{
			TextWriterOriginal.Single.Editor.ResetEvent();
		}

		public static TextWriter Error
		{
			get { return Console.Error; }
			set
			{
				if (value != null)
				{
					lock (__lock_key)
						Console.SetError(value);
				}
			}
		}
		/// <summary>
		/// Separate sink for errors raised inside these helpers, such as a failed resize in
		/// SetToConsole; it starts as TextWriter.Null, so such errors are discarded until a writer
		/// is set, and null assignments are ignored.
		/// </summary>
		public static TextWriter ErrorInternal
		{
			get { return __internal_error; }
			set
			{
				if (value != null)
				{
					lock (__lock_key)
						__internal_error = value ?? TextWriter.Null;
				}
			}
		}

		#endregion
		#region Normal

		/// <summary>
		/// A name from ToBaseWriterName wins outright. Otherwise the composite's base name is
		/// appended recursively, then a TableWriter's format (skipped when it wraps another
		/// TableWriter, so the format is not printed twice). Finally the writer's type name, with
		/// "TableWriter", "TextWriter" and "System" removed, goes in front. Example: FooTableWriter
		/// over Console output gives "Foo" + "Console" + format.
		/// </summary>
		public static string ToWriterName(this TextWriter writer)
		{
			string name = writer.ToBaseWriterName();
			if (name != null)
				return name;

			var result = "";
			var compositor = writer as IComposite<TextWriter>;
			if (compositor != null)
			{
				result += compositor.Base.ToWriterName();
			}

			var table = writer as TableWriter;
			if (table != null)
			{
				if (compositor == null || !(compositor.Base is TableWriter))
					result += table.GetFormat().ToString();
			}
			
			result = writer.GetType().ToTypeString().
				Replace("TableWriter", "").
				Replace("TextWriter", "").
				Replace("System", "") + result;
			return result;
		}
		private static string ToBaseWriterName(this TextWriter writer)
		{
			Checker.NotNull(writer, 1, null);
			// Original's writer is "Console"; a type nested in TextWriter, such as the wrapper
			// from TextWriter.Synchronized, is "Sync". A StreamWriter on a file gives the last
			// path segment, e.g. "out.txt" for C:\logs\out.txt; other StreamWriters give "Stream",
			// and anything else gives null.
			if (writer == Original.Out) return "Console";
			if (writer.GetType().DeclaringType == typeof(TextWriter)) return "Sync";
			var sw = writer as StreamWriter;
			if (sw != null)
			{
				var fs = sw.BaseStream as FileStream;
				if (fs != null)
					return fs.Name.Split(Chars.FilePathDirectorySeparators.ToArray()).LastOrDefault("File");
				return "Stream";
			}

			return null;
		}

		public static void WriteLines(this TextWriter writer, IEnumerable<string> lines)
		{
			if (lines == null)
				return;

			foreach (var line in lines)
				writer.WriteLine(line);
		}
		/// <summary>
		/// Each inner sequence is written back to back with no separator and ended with a newline;
		/// a null outer or inner sequence writes nothing.
		/// </summary>
		public static void WriteValues(this TextWriter writer, IEnumerable<IEnumerable<string>> lines)
		{
			if (lines == null)
				return;

			foreach (var line in lines)
			{
				writer.WriteValues(line);
				writer.WriteLine();
			}
		}
		public static void WriteValues(this TextWriter writer, IEnumerable<string> values)
		{
			if (values == null)
				return;

			foreach (var v in values)
			{
				writer.Write(v);
			}
		}

		// @TableWriter
		public static TableWriter TableWriter
		{
			get
			{
				var table = Default.Out.ToTableWriter();
				return table;
			}
		}
		/// <summary>
		/// With no options and the Default console's own Out, one shared TableWriter is built on
		/// first use and returned afterwards. The formatting arguments of later calls are then
		/// ignored until the Default setter, SetToConsole or ChangeOut replaces the cache. Any
		/// other call builds a fresh TableWriter around writer.
		/// </summary>
		public static TableWriter ToTableWriter(this TextWriter writer, TextWriterOptions? options = null,
								int valueLength = -1, TextAlignment? alignment = null, string separator = null,
								NumberFormat intFormat = null, NumberFormat realFormat = null,
								MatrixFormat? matrixFormat = null, XsvFormat? xsvFormat = null)
		{
			Checker.ArgumentNotNull(writer, 1, null);
			if (options == null && object.ReferenceEquals(writer, Consoles.__default.Out))
			{
				if (__default_table == null)
				{
					__default_table = TextWriters.TableWriter(TextWriterOptions.JoinedOther,
										valueLength, alignment, separator,
										intFormat, realFormat, matrixFormat, xsvFormat,
										writer);
				}
				return __default_table;
			}

			// & binds tighter than |, so this is the options without Append, plus JoinedOther.
			var opt = (options ?? TextWriterOptions.DefaultTableWriter) & ~TextWriterOptions.Append | TextWriterOptions.JoinedOther;
			var table = TextWriters.TableWriter(opt,
								valueLength, alignment, separator,
								intFormat, realFormat, matrixFormat, xsvFormat,
								writer);
			return table;
		}

		/// <summary>
		/// Reconfigures Default.Out and returns the typed letters. When options is passed, no menu
		/// is shown, options_chars stays empty, and the given options are used unchanged.
		/// </summary>
		public static string ChangeOut(TextWriterOptions? options = null, 
						int valueLength = -1, TextAlignment? alignment = null, string separator = null, 
						StringBuilder @base = null)
		{
			// Default is first pointed back at the raw console, so the menu and prompt below
			// appear there.
			SetToConsole(Original.Out);
			try { Console.WindowHeight = Console.LargestWindowHeight * 3 / 4; }
			catch (IOException) { }

			var modes = new Dictionary<char, TextWriterOptions>()
							{
								{'i', TextWriterOptions.ConsoleImitation},
								{'p', TextWriterOptions.CompoundConsoleExpandSsvExp},
								{'s', TextWriterOptions.CompoundConsoleExpandSsv},
								{'c', TextWriterOptions.CompoundConsoleExpandCsv},
								{'t', TextWriterOptions.CompoundConsoleExpandMatrix},
								{'h', TextWriterOptions.ValueMultiLine},
								{'l', TextWriterOptions.ExpandTable},
								{'n', TextWriterOptions.FormatedNumber},
								{'e', TextWriterOptions.FormatedNumberExp},
								{'x', TextWriterOptions.FormatedNumberHex},
							};

			var options_chars = "";
			if (options == null)
			{
				Console.WriteLine();
				foreach (var kv in modes)
				{
					Console.Write(kv.Key);
					Console.Write(" : ");
					Console.WriteLine(kv.Value.ToString().Replace("CompoundConsole", ""));
				}
				Console.WriteLine();
				Console.WriteLine("w[0-9]+ : Value/Number Width");
				Console.WriteLine("\".+\" : Separator");
				Console.WriteLine();
				Console.Write("Console Mode ?\b");
				options_chars = Console.ReadLine();
			}

			// Example: the input st w12 "," takes "," as separator and removes it, so its
			// characters cannot count as mode letters. It sets
			// Console|CompoundConsoleExpandSsv|CompoundConsoleExpandMatrix and valueLength 12.
			if (0 < options_chars.Length)
			{
				Console.BufferHeight = 2048;

				var separator_chars = options_chars.MatchOf("\"(.+)\"");
				if (separator_chars.Success)
				{
					options_chars = options_chars.Replace(separator_chars.Value, "");
					separator = separator_chars.Groups[1].Value;	// Don't Trim
				}

				options = TextWriterOptions.Console;
				foreach (var kv in modes)
				{
					if (options_chars.Contains(kv.Key))
						options |= kv.Value;
				}
				// Imitation mode never appends, whatever other letters were given.
				if ((options & TextWriterOptions.ConsoleImitation) != 0)
					options = options & ~TextWriterOptions.Append;

				{
					var wh = options_chars.MatchOf("w[0-9]+");
					if (wh.Success)
						valueLength = wh.Value.Substring(1).To<int>(valueLength);
				}
			}

			// With @base, a StringWriter over that builder is added as base writer and
			// MemoryStream joins the options.
			var writer = TextWriters.Writer((options ?? TextWriterOptions.Console) | 
												(@base != null ? TextWriterOptions.MemoryStream : 0), 
												valueLength: valueLength, 
												alignment: alignment, 
												separator: separator, 
												baseWriter: @base != null ? new TextWriter[] { new StringWriter(@base) } : null);
			Console.WriteLine("Console Mode " + writer.ToWriterName());
			// The buffer holds 16 columns of max(valueLength, 10) plus the separator: valueLength
			// 12 with "," gives (12 + 1) * 16 = 208, and the default -1 with no separator gives
			// 160.
			writer.SetToConsole((Math.Max(valueLength, 10) + (separator ?? "").Length) * 16);

			// Must follow SetToConsole, which clears the cache; the TableWriter that GetBase finds
			// in the new chain becomes the cached table.
			__default_table = writer.GetBase<TextWriter>(w => w is TableWriter) as TableWriter;
			return options_chars;
		}

		#endregion

		#region Expand

		/// <summary>
		/// A null value resets the console's IO through ResetIO instead of copying anything.
		/// </summary>
		public static void Set(this IConsole console, IConsole value)
		{
			Checker.ArgumentNotNull(console, 1, null);
			if (value != null)
			{
				console.Out = value.Out;
				console.In = value.In;
			}
			else
			{
				console.ResetIO();
			}
		}

		/* SetToConsole
		 * Default の出力を writer に切り替える
		 * bufferWidth が正の値ならコンソールのバッファ幅とウィンドウ幅も設定する
		 */
		public static TextWriter SetToConsole(this TextWriter writer, int bufferWidth = -1)
		{
			// Resize errors go to ErrorInternal instead of being thrown, and Out is switched
			// either way.
			if (0 < bufferWidth)
			{
				try
				{
					Console.BufferWidth = bufferWidth;
					Console.WindowWidth = bufferWidth;
				}
				catch (Exception ex)
				{
					Checker.Inform(ex, ErrorInternal);
				}
			}

			Default.Out = writer;
			// The cached table wraps the previous writer, so it is dropped.
			__default_table = null;
			return writer;
		}

		public static void WriteInformation(Assembly entryAssembly = null, AssemblyInfoFormats options = AssemblyInfoFormats.Default)
		{
			Default.Out.WriteInformation(entryAssembly, options);
		}

		
		#endregion

		#region Prompt/Line

		/// <summary>
		/// Runs a small shell on console input, starting in Files.StartUp. X or EXIT ends it, DIR
		/// lists, CD moves to the first directory the argument resolves to, and EX starts files.
		/// Other commands, and a CD with no match, go to doCommand, whose non-null result becomes
		/// the new directory. Invalid lines are skipped.
		/// </summary>
		public static void CommandPrompt(this IConsole console, Func<DirectoryInfo, TextCommandSet, DirectoryInfo> doCommand = null)
		{
			Checker.ArgumentNotNull(console, 1, null);
			if (doCommand == null)
				doCommand = (diri, cmds) => null;

			var dir = Files.StartUp;
			console.In.LoopReadind(preAction: () =>
			{
				// A missing directory is shown as its path followed by a backspace and "?\".
				console.Write((dir.FullNameValid() + (dir.Exists ? "" : "\b?\\")));
				return true;
			},
			action: cmd =>
			{
				TextCommandSet cmds = TextCommandSet.FromArguments(cmd);
				if (!cmds.IsValid)
					return true;
				
				switch (cmds.MainCommand.ToUpper())
				{
					case "X":
					case "EXIT": return false;
					case "DIR":
						console.Out.WriteDirs(dir, cmds.FirstArgument);
						return true;
					case "CD":
						foreach (DirectoryInfo di in dir.GetRelativeDirectories(cmds.FirstArgument))
						{
							dir = di;
							return true;
						}
						// No matching directory: control leaves the switch and reaches doCommand.
						break;
					case "EX":
						// Each existing file that matches the first argument is started with the
						// remaining arguments joined by spaces. Without an argument nothing starts.
						if (cmds.ArgumentsCount > 1)
							foreach (FileInfo f in dir.GetRelativeFiles(cmds.FirstArgument).Where(f => f.Exists))
							{
								f.ProcessStart(cmds.Arguments.Skip(1).ToSingleString(" "));
							}
						return true;
				}

				DirectoryInfo result = doCommand(dir, cmds);
				if (result != null)
				{
					dir = result;
					console.WriteLine();
				}
				return true;
			}
			);
		}

		/// <summary>
		/// Repeats prompt, read and act. The loop stops when preAction returns false, when ReadLine
		/// returns null at end of input, or when action returns false. A null reader or action
		/// returns at once.
		/// </summary>
		public static void LoopReadind(this TextReader reader, Predicate preAction,  Predicate<string> action)
		{
			if (action == null || reader == null)
				return;

			for (; ; )
			{
				if (preAction != null && !preAction())
					break;

				var cmd = reader.ReadLine();
				if (cmd == null)
					return;

				// read -> try { act() } catch { print(ex); } ...
				try
				{
					if (!action(cmd))
						break;
				}
				catch (Exception ex)
				{
					// An exception whose Data["TestResult"] holds a DialogResult is handled as
					// follows: Abort ends the loop silently, while Retry and Ignore resume without
					// reporting. Any other exception is passed to Checker.Inform, and the loop
					// goes on.
					if (ex.Data.Contains("TestResult")
						&& ex.Data["TestResult"].GetType() == typeof(DialogResult))
					{
						switch ((DialogResult)ex.Data["TestResult"])
						{
							case DialogResult.Abort: ex = null; break;
							case DialogResult.Retry:
							// continue re-runs preAction, so the prompt is printed again.
							case DialogResult.Ignore: continue;
						}
					}

					if (ex == null) break;
					Checker.Inform(ex);
				}
			}
		}
		public static void LoopReadind(this TextReader reader, Predicate<string> action)
		{
			LoopReadind(reader, null, action);
		}

		public static void WriteDirs(this TextWriter writer, DirectoryInfo dir, string addCommand)
		{
			// A non-empty addCommand is the search pattern; otherwise every entry is listed. Each
			// entry is one ToInformation(50) line, and a blank line follows.
			if (addCommand != null && addCommand.Length > 0)
			{
				writer.WriteLines(dir.EnumerateFileSystemInfos(addCommand).Select(d => d.ToInformation(50)));
				writer.WriteLine();
			}
			else
			{
				writer.WriteLines(dir.EnumerateFileSystemInfos().Select(d => d.ToInformation(50)));
				writer.WriteLine();
			}
		}
		public static void WriteLines(IEnumerable<string> lines) { WriteLines(Default.Out, lines); }

		public static void WriteTable(IEnumerable item) { WriteTable(Default, item); }
		public static void WriteTable(this IConsole console, IEnumerable item)
		{
			Checker.ArgumentNotNull(console, 1, null);
			// Goes through ToTableWriter, so for Default's own Out the cached table is reused.
			console.Out.ToTableWriter().WriteTable(item);
		}

		#endregion
		#region Base

		public static void Write(this IConsole console, object value)
		{
			Checker.NotNull(console, 1, null);
			console.Out.Write(value);
		}
		public static void WriteLine(this IConsole console)
		{
			Checker.NotNull(console, 1, null);
			console.Out.WriteLine();
		}
		public static void WriteLine(this IConsole console, object value)
		{
			Checker.NotNull(console, 1, null);
			console.Out.WriteLine(value);
		}

		/// <summary>
		/// A console window is selected first. A ConsoleSynchronizer reads with the waitTimeMs
		/// timeout; every other console reads from In and ignores waitTimeMs.
		/// </summary>
		public static string ReadLine(this IConsole console, int waitTimeMs = 300)
		{
			Checker.NotNull(console, 1, null);
			var cox = console as Windows.Forms.IConsoleWindow;
			if (cox != null)
			{
				cox.Select();

				var cox_sync = console as Windows.Forms.ConsoleSynchronizer;
				if (cox_sync != null)
					return cox_sync.ReadLine(waitTimeMs);
			}

			return console.In.ReadLine();
		}

		public static T ReadValue<T>(this IConsole console, T @default, string expression = null, int waitTimeMs = 300)
		{
			Checker.NotNull(console, 1, null);
			
			var value = "?";
			if (@default != null) value = @default.ToString();
			expression = expression ?? typeof(T).ToTypeString();
			console.Write(expression);
			console.Write(" = " + value + '\b'.Repeat(value.Length));
			var result = console.ReadLine(waitTimeMs);
			if (result == null || result.Length == 0)
				return @default;

			@default = result.To(@default);
			if (@default != null)
			{
				console.Write(expression);
				console.WriteLine(" = " + @default.ToString());
			}
			return @default;
		}
		public static T ReadValue<T>(T @default, string expression = null, int waitTimeMs = 300)
		{
			return ReadValue(Default, @default, expression, waitTimeMs);
		}
		#endregion
	}
}
