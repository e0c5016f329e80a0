/*
 * Tests the code-to-HTML tool in two ways: by running the built program under mono, and by calling
 * CodeToHtmlConverter and SettingToCssConverter directly. The program tests put RTF on the system
 * clipboard and start the program with HOME set to a new temp folder. While waiting, they pump
 * this process's messages so it can hand the clipboard to the child, then check what landed in
 * Desktop/output/html. The direct tests cover RTF escape decoding, links between pages saved into
 * one folder, picking the version whose colours match, mapping colours to item names, reading
 * settings files, and RemakeColor, which is reached by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.CodeToHtml;
using Xunit;

namespace PelsaVan.Tests
{
    public class CodeToHtmlTests
    {
        // C# code as the editor copies it (light colours): keyword, plain, string, comment and type colours,
        // escaped braces and backslashes, a \'hh byte and a \uN character.
        const string Rtf = @"{\rtf\ansi\ansicpg1252\deff0{\fonttbl{\f0\fnil Consolas;}}{\colortbl;\red0\green0\blue255;\red255\green255\blue255;\red0\green0\blue0;\red43\green145\blue175;\red163\green21\blue21;\red0\green128\blue0;}\fs19 \cf1\cb2\highlight2 using\cf3  System;\par
\cf1 using\cf3  System.IO;\par
\par
\cf1 namespace\cf3  Sample\par
\{\par
    \cf6 // caf\'e9 \uc1\u8364? a##b @@c\par
\cf3     \cf1 public\cf3  \cf1 class\cf3  \cf4 Foo\cf3  : \cf4 IBar\par
\cf3     \{\par
        \cf1 public\cf3  \cf1 string\cf3  Name = \cf5 ""x\\y\{z\}""\cf3 ;\par
        \cf1 public\cf3  \cf1 void\cf3  Run()\par
        \{\par
            \cf1 return\cf3 ;\par
        \}\par
    \}\par
    \cf1 public\cf3  \cf1 interface\cf3  \cf4 IBar\cf3  \{ \}\par
\}}";

        /// <summary>
        /// A second sample whose colour table has only blue, black and teal. It declares Baz
        /// deriving from Foo, so its page can link Foo to a page saved earlier.
        /// </summary>
        const string RtfBaz = @"{\rtf\ansi{\colortbl;\red0\green0\blue255;\red0\green0\blue0;\red43\green145\blue175;}\cf1 class\cf2  \cf3 Baz\cf2  : \cf3 Foo\cf2  \{ \}}";

        static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets an unused
            // folder name. The folders are never deleted.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Starts the program with HOME at a new folder while this process serves the clipboard; returns the output folder.
        static string RunProgram(string rtf, string args = "")
        {
            // A null sample clears the clipboard so the empty-input path can be tested.
            if (rtf == null)
                Clipboard.Clear();
            else
                Clipboard.SetData(DataFormats.Rtf, rtf);
            var home = NewFolder();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelsaVanCodeToHtml.exe");
            // The exe path is quoted so spaces in the base directory survive. Output is redirected
            // so a failing exit code can report what the program printed.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // The program writes under HOME/Desktop/output/html, so pointing HOME at a fresh
            // folder keeps each run separate and lets the method return that path.
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                var watch = Stopwatch.StartNew();
                // Polls every 50 ms and calls DoEvents between polls, so clipboard requests from
                // the child are answered while this thread waits. Waiting stops after 60 seconds.
                while (!process.WaitForExit(50) && watch.ElapsedMilliseconds < 60000)
                    Application.DoEvents();
                // The assertion message carries both stdout and stderr of the child.
                Assert.True(process.ExitCode == 0, process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd());
            }
            return Path.Combine(home, "Desktop", "output", "html");
        }

        static CodeToHtmlConverter Converter(params VSEditorVersion[] versions)
        {
            // "csharp" becomes the scope class in the CSS (".csharp .Keyword"). The fixed file
            // names let tests find the CSS and script next to the page.
            return new CodeToHtmlConverter("csharp", versions) { CssFileName = "colors-of-csharp", ScriptFileName = "collapse-script" };
        }

        [Fact]
        public void ProgramWritesThePageCssAndScriptFromClipboardRtf()
        {
            var dir = RunProgram(Rtf);
            // The page is named after the declared types Foo and IBar, joined by a hyphen. With
            // default switches the CSS and script are written as separate files.
            Assert.Equal(new[] { "Foo-IBar.html", "collapse-script.js", "colors-of-csharp.css" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            var html = File.ReadAllText(Path.Combine(dir, "Foo-IBar.html"));
            Assert.Contains("<code class=\"Keyword\">using</code>", html);
            Assert.Contains("<code class=\"UserTypes\">Foo</code>", html);
            // The sample has 16 lines, so the last line number is 16.
            Assert.Contains("<code class=\"LineNumbers\">16</code>", html);
            // Block 2 is the one opened by the brace indented four spaces, which opens Foo. Its
            // outlining square is followed by the span the script collapses.
            Assert.Contains("<code class=\"OutliningSquare\">- <!-- collapse2 --></code><span class=\"collapse2\">", html);
            Assert.Contains("||</code>", html);
            Assert.Contains("href=\"./colors-of-csharp.css\"", html);
            Assert.Contains(".csharp .Keyword { color: #0000FF; }", File.ReadAllText(Path.Combine(dir, "colors-of-csharp.css")));
            Assert.Equal(CollapceJavaScript.Code, File.ReadAllText(Path.Combine(dir, "collapse-script.js")));
        }

        [Fact]
        public void SwitchesInlineTheCssAndKeepOneBarPerLine()
        {
            // With /nocss the only file is the page. Its CSS and script are inlined, and the "||"
            // form from the default run no longer appears.
            var dir = RunProgram(Rtf, "/nocss /noclp");
            Assert.Equal(new[] { "Foo-IBar.html" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            var html = File.ReadAllText(Path.Combine(dir, "Foo-IBar.html"));
            // The inline style starts with a header naming the language, the version and the
            // background.
            Assert.Contains("<style>/* csharp: VS2012ExpressDesktop White */", html);
            Assert.Contains(CollapceJavaScript.Code, html);
            Assert.DoesNotContain("||</code>", html);
        }

        [Fact]
        public void EmptyClipboardWritesNothing()
        {
            // With nothing on the clipboard, not even the output folder is created.
            Assert.False(Directory.Exists(RunProgram(null)));
        }

        [Fact]
        public void ConverterDecodesRtfEscapes()
        {
            // MakeHtmlAndCss yields one (html, css) pair per version, so a single version gives
            // exactly one pair.
            var result = Converter(VSEditorVersion.VS2012ExpressDesktop).MakeHtmlAndCss(Rtf).Single();
            Assert.Contains("<code class=\"Comment\">//&nbsp;caf&eacute;&nbsp;&euro;&nbsp;a##b&nbsp;@@c</code>", result.Item1);
            // \\ yields one backslash and \{ \} yield braces; the quotes are written as &quot;.
            Assert.Contains("<code class=\"String\">&quot;x\\y{z}&quot;</code>", result.Item1);
            Assert.Contains("<code class=\"PlainText\">&nbsp;&nbsp;&nbsp;&nbsp;{</code><span class=\"collapse2\">", result.Item1);
            // #A31515 is the string colour \red163\green21\blue21 in hex: A3 = 163 and 15 = 21.
            Assert.Contains(".csharp .String { color: #A31515; }", result.Item2);
        }

        [Fact]
        public void SavedPagesLinkToThePagesOfTheTypesTheyName()
        {
            var dir = Path.Combine(NewFolder(), "html");
            var converter = Converter(VSEditorVersion.VS2012ExpressDesktop);
            // Foo-IBar.html is saved first, so the later Baz page can turn Foo into a link to it.
            converter.SaveHtmlFile(new FileInfo(Path.Combine(dir, "Foo-IBar.html")), Rtf);
            converter.SaveHtmlFile(new FileInfo(Path.Combine(dir, "Qux-IBar.html")), RtfBaz);
            var fragment = converter.SaveHtmlFile(new FileInfo(Path.Combine(dir, "Baz.html")), RtfBaz);
            Assert.Contains("<a class=\"UserTypes\" href=\"./Foo-IBar.html\"><code class=\"UserTypes\">Foo</code></a>", fragment);
            // Baz is not turned into a link on its own page.
            Assert.Contains("<code class=\"UserTypes\">Baz</code>", fragment);
            Assert.StartsWith("\r\n<div class=\"csharp\">", fragment);
            Assert.Contains(fragment, File.ReadAllText(Path.Combine(dir, "Baz.html")));
        }

        [Fact]
        public void SaveHtmlFilePicksTheVersionWhoseColoursMatch()
        {
            var dir = NewFolder();
            // The first version (dark) does not match the sample's light colours. The assertions
            // show the second version is used instead, with no UndefinedColor classes and a White
            // CSS header.
            var converter = Converter(VSEditorVersion.VS2012ExpressDesktop | VSEditorVersion.Black, VSEditorVersion.VS2012ExpressDesktop);
            var fragment = converter.SaveHtmlFile(new FileInfo(Path.Combine(dir, "Foo.html")), Rtf);
            Assert.DoesNotContain("UndefinedColor", fragment);
            Assert.StartsWith("/* csharp: VS2012ExpressDesktop White */", File.ReadAllText(Path.Combine(dir, "colors-of-csharp.css")));
        }

        [Fact]
        public void ColorClassMapsEditorColoursToItemNames()
        {
            var light = new SettingToCssConverter("csharp", VSEditorVersion.VS2010ExpressCSharp);
            var dark = new SettingToCssConverter("csharp", VSEditorVersion.VS2012ExpressDesktop | VSEditorVersion.Black);
            Assert.Equal("Keyword", light.ColorClass(0, 0, 255));
            Assert.Equal("UserTypes", light.ColorClass(43, 145, 175));
            Assert.Equal("PlainText", light.ColorClass(0, 0, 0));
            Assert.Equal("Keyword", dark.ColorClass(86, 156, 214));
            Assert.Equal("UserTypesInterfaces", dark.ColorClass(184, 215, 163));
            // The light keyword blue is not a dark-theme colour, so it maps to UndefinedColor.
            Assert.Equal("UndefinedColor", dark.ColorClass(0, 0, 255));
        }

        /// <summary>
        /// Colours are 0x00BBGGRR, so "User Types" 0x000080FF means R = FF, G = 80, B = 00, giving
        /// #FF8000 below. The background 0x02000000 is read as -1.
        /// </summary>
        const string VsSettings = @"<UserSettings><Category name=""Environment_Group""><Category name=""Environment_FontsAndColors"">
<FontsAndColors Version=""2.0""><Categories><Category GUID=""{A27B4E24-A735-4D1D-B8E7-9716E1E3D8E0}"" FontName=""Consolas"" FontSize=""10"" CharSet=""1"" FontIsDefault=""No""><Items>
<Item Name=""Plain Text"" Foreground=""0x00000000"" Background=""0x00FFFFFF"" BoldFont=""No""/>
<Item Name=""Keyword"" Foreground=""0x00FF0000"" Background=""0x02000000"" BoldFont=""No""/>
<Item Name=""User Types"" Foreground=""0x000080FF"" Background=""0x02000000"" BoldFont=""No""/>
</Items></Category></Categories></FontsAndColors></Category></Category></UserSettings>";

        [Fact]
        public void GetItemsReadsTheColoursOfASettingsFile()
        {
            var file = new FileInfo(Path.Combine(NewFolder(), "dark.vssettings"));
            File.WriteAllText(file.FullName, VsSettings);
            var items = SettingToCssConverter.GetItems(file).ToArray();
            Assert.Equal(new[] { "Plain Text", "Keyword", "User Types" }, items.Select(i => i.Name));
            Assert.Equal(new[] { 0x00000000, 0x00FF0000, 0x000080FF }, items.Select(i => i.Foreground));
            Assert.Equal(new[] { 0x00FFFFFF, -1, -1 }, items.Select(i => i.Background));

            // The settings' colours replace the built-in ones, and the RTF colours are read with them.
            var css = new SettingToCssConverter("csharp", VSEditorVersion.VS2012ExpressDesktop);
            Assert.Contains(".csharp .UserTypes { color: #FF8000; }", css.MakeCss(file));
            Assert.Equal("UserTypes", css.ColorClass(255, 128, 0));
        }

        static void RemakeColor(int i, bool background, SettingToCssConverter.ColoringItem[] items)
        {
            // Looked up by name on the program's type through reflection and called as a static
            // method. The fourth argument is fixed at 2.
            typeof(CodeToHtmlConverter).Assembly.GetType("PelsaVan.CodeToHtml._PelsaVanCodeToHtml")
                .GetMethod("RemakeColor").Invoke(null, new object[] { i, background, items, 2 });
        }

        static SettingToCssConverter.ColoringItem Item(int foreground, int background = -1)
        {
            // Background defaults to -1, the value GetItems gives for an unset background.
            return new SettingToCssConverter.ColoringItem { Foreground = foreground, Background = background };
        }

        [Fact]
        public void RemakeColorStepsTheBlueByteOfSetColours()
        {
            var items = new[] { Item(0x00804020, 0x00FEFFFF), Item(0x00FF0000), Item(0x00000000), Item(0x000000FF) };
            // Items are remade from last to first, foreground and then background of each.
            for (int i = items.Length - 1; i >= 0; i--)
            {
                RemakeColor(i, false, items);
                RemakeColor(i, true, items);
            }
            // Item 0 foreground: blue 0x80 steps down to 0x7F. Item 0 background: blue 0xFE steps
            // up to 0xFF. Black 0x000000 becomes 0x010000, and 0x0000FF becomes 0x0100FF, while
            // 0xFF0000 stays. Backgrounds of -1 are left alone.
            Assert.Equal(new[] { 0x007F4020, 0x00FF0000, 0x00010000, 0x000100FF }, items.Select(i => i.Foreground));
            Assert.Equal(new[] { 0x00FFFFFF, -1, -1, -1 }, items.Select(i => i.Background));
        }

        [Fact]
        public void RemakeColorRemakesLaterItemsThatShareTheColourFirst()
        {
            var items = new[] { Item(0x00800000), Item(0x00800000), Item(0x00800000), Item(0x00800000) };
            // Remaking index 1 also changes indices 2 and 3, which share its colour, while index 0
            // keeps 0x800000.
            RemakeColor(1, false, items);
            Assert.Equal(new[] { 0x00800000, 0x007F0000, 0x007F0000, 0x007F0000 }, items.Select(i => i.Foreground));
        }
    }
}
