/*
 * Checks the console helpers: writing lines and tables, reading a typed value with a default, the
 * LoopReadind read loop with its error and abort handling, the command prompt, copying streams
 * between IConsole objects, swapping the process-wide console output, and keeping per-type
 * settings in a file. TestConsole is an in-memory IConsole whose In reads fixed text, whose Out
 * collects text, and whose ResetIO only records that it ran. Facts that change Console output keep
 * the writer in use before and restore it in a finally block, since that writer is global to the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PelsaVan.IO;
using PelsaVan.Runtime.Serialization;
using Xunit;

namespace PelsaVan.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Expected texts use the platform line break, the one WriteLine and WriteLines emit.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        sealed class TestConsole : IConsole
        {
            public TestConsole(string input) { In = new StringReader(input); }
            public TextWriter Out { get; set; } = new StringWriter();
            public TextReader In { get; set; }
            public bool WasReset;
            public void ResetIO() { WasReset = true; }
        }

        [Fact]
        public void ConsoleFacadeWritesReadsAndLoops()
        {
            var sw = new StringWriter();
            sw.WriteLines(new[] { "a", "b" });
            Assert.Equal("a" + NL + "b" + NL, sw.ToString());

            var seen = new List<string>();
            // The callback's result decides whether to go on: returning false on "y" ends the loop
            // before "z" is handed over.
            new StringReader("x\ny\nz\n").LoopReadind(line => { seen.Add(line); return line != "y"; });
            Assert.Equal(new[] { "x", "y" }, seen);

            var console = new TestConsole("42");
            // ReadValue parses the input as the default's type, int here, and echoes the result to
            // Out as "n = 42".
            Assert.Equal(42, console.ReadValue(0, "n"));
            Assert.Contains("n = 42", console.Out.ToString());

            var table = new TestConsole("");
            table.WriteTable(new[] { new[] { "a", "b" }, new[] { "c", "d" } });
            // The expected text is a blank line, each row with its cells joined by a space, then a
            // closing blank line.
            Assert.Equal(NL + "a b" + NL + "c d" + NL + NL, table.Out.ToString());
        }

        [Fact]
        public void ReadValueKeepsTheDefaultOnEmptyOrBadInput()
        {
            // Empty input, a bare line break and text that isn't an int all leave the default, 5.
            Assert.Equal(5, new TestConsole("").ReadValue(5));
            Assert.Equal(5, new TestConsole("\n").ReadValue(5));
            Assert.Equal(5, new TestConsole("five").ReadValue(5));
        }

        [Fact]
        public void LoopGoesOnAfterAnErrorAndStopsOnAbort()
        {
            var seen = new List<string>();
            // An ordinary exception from the callback skips that line and the loop goes on; one
            // whose Data holds TestResult = DialogResult.Abort ends it, so "last" is never seen.
            new StringReader("bad\nok\nabort\nlast\n").LoopReadind(line =>
            {
                seen.Add(line);
                if (line == "bad") throw new InvalidOperationException("bad line");
                if (line == "abort") { var ex = new Exception(); ex.Data["TestResult"] = DialogResult.Abort; throw ex; }
                return true;
            });
            Assert.Equal(new[] { "bad", "ok", "abort" }, seen);

            var before = 0;
            // The first delegate is asked before each line and stops the loop on its second call,
            // when before reaches 2.
            new StringReader("a\nb\n").LoopReadind(() => ++before < 2, line => true);
            Assert.Equal(2, before);
        }

        [Fact]
        public void CommandPromptHandsOnUnknownCommandsUntilExit()
        {
            // Each line is split into MainCommand and FirstArgument, and a command the prompt
            // doesn't know goes to the handler; "x" ends the prompt, so "never" is not read.
            var console = new TestConsole("foo bar\nx\nnever\n");
            var seen = new List<string>();
            console.CommandPrompt((dir, commands) => { seen.Add(commands.MainCommand + ":" + commands.FirstArgument); return null; });
            Assert.Equal(new[] { "foo:bar" }, seen);

            // EX starts the file that its argument names, with the arguments after it.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var script = Path.Combine(dir, "run.sh");
            // The script writes its arguments to a file beside itself named after $0 with ".out"
            // added.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"$0.out\"\n");
            // The script needs execute permission before EX can start it.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            new TestConsole("EX " + script + " hello world\nx\n").CommandPrompt();
            // The started process runs apart from the test, so the test polls for its output file
            // up to 100 times, 50 ms apart, five seconds in all.
            for (var wait = 0; wait < 100 && !File.Exists(script + ".out"); wait++)
                System.Threading.Thread.Sleep(50);
            // The file can exist as soon as the shell opens it for the redirect, so a short pause
            // lets echo finish writing.
            System.Threading.Thread.Sleep(100);
            Assert.Equal("hello world\n", File.ReadAllText(script + ".out"));
        }

        [Fact]
        public void SetCopiesOrResetsTheStreams()
        {
            var target = new TestConsole("");
            var source = new TestConsole("in");
            // Set with another console takes over its writer and reader objects themselves;
            // Set(null) calls ResetIO instead.
            target.Set(source);
            Assert.Same(source.Out, target.Out);
            Assert.Same(source.In, target.In);
            target.Set(null);
            Assert.True(target.WasReset);
        }

        [Fact]
        public void ConsoleOutIsSwappedAndRestored()
        {
            // Consoles.Original holds the first output writer, restored in the finally block so
            // later tests see the usual console.
            var original = Consoles.Original.Out;
            var memory = new StringBuilder();
            try
            {
                // ChangeOut with TextWriterOptions.Null and a StringBuilder base routes
                // Consoles.Default.Out into that builder.
                Consoles.ChangeOut(TextWriterOptions.Null, @base: memory);
                Consoles.Default.Out.Write("z");
                Assert.Contains("z", memory.ToString());

                var sw = new StringWriter();
                // After SetToConsole both Console.Write and the Consoles helpers write to sw, so
                // "c" and "line" meet as "cline", and the assembly information follows with its
                // name.
                sw.SetToConsole();
                Console.Write("c");
                Consoles.WriteLines(new[] { "line" });
                Consoles.WriteInformation(typeof(Consoles).Assembly);
                Assert.StartsWith("cline" + NL, sw.ToString());
                Assert.Contains("PelsaVan", sw.ToString());
            }
            finally
            {
                original.SetToConsole();
            }
        }

        [Fact]
        public void ConsoleTableGoesToTheWriterSetLast()
        {
            var original = Consoles.Original.Out;
            var first = new StringWriter();
            var second = new StringWriter();
            try
            {
                first.SetToConsole();
                // Each table goes to the writer set last, and both writers get the same text, with
                // every cell padded on the left to eight characters.
                Consoles.WriteTable(new[] { new[] { "a", "b" } });
                second.SetToConsole();
                Consoles.WriteTable(new[] { new[] { "a", "b" } });
                Assert.Equal(first.ToString(), second.ToString());
                Assert.Contains("       a       b", second.ToString());
            }
            finally
            {
                original.SetToConsole();
            }
        }

        [Fact]
        public void OriginalConsoleOutputIsObserved()
        {
            // OriginalObserver holds what was written to Original.Out since the last line break:
            // empty after WriteLine, "ab" then "abc" after each Write, and empty again after the
            // next WriteLine.
            var observer = Consoles.OriginalObserver;
            var saved = Console.Out;
            try
            {
                Console.SetOut(Consoles.Original.Out);
                Console.WriteLine();
                Console.Write("ab");
                Assert.Equal("ab", observer.Text);
                Console.Write("c");
                Assert.Equal("abc", observer.Text);
                Console.WriteLine();
                Assert.Equal("", observer.Text);
            }
            finally
            {
                Console.SetOut(saved);
            }
        }

        /// <summary>
        /// Static Data, Export and Import come from StaticSerializableResource&lt;Settings&gt;; A
        /// is the one field checked in the round trip.
        /// </summary>
        [Serializable]
        public class Settings : StaticSerializableResource<Settings>
        {
            public string A;
        }

        // The data file goes through Files.InitializerFile.
        [Fact]
        public void PerTypeDataIsKeptAsAnXmlFile()
        {
            // The settings file is named after the type; Export writes Data there, and Import
            // reads it back over the changed value, restoring "kept".
            var file = Files.InitializerFile(typeof(Settings).Name);
            try
            {
                Settings.Data.A = "kept";
                Settings.Export();
                Assert.True(File.Exists(file.FullName));
                Settings.Data.A = "changed";
                Settings.Import();
                Assert.Equal("kept", Settings.Data.A);
            }
            finally
            {
                // Remove the file so a later run starts without stored settings.
                File.Delete(file.FullName);
            }
        }
    }
}
