/*
 * Takes RTF from the clipboard, converts it to an HTML page named after the C# types it declares,
 * saves the page under the desktop and puts the returned HTML back on the clipboard. A second
 * entry point reads coloring items from a Visual Studio settings file, shifts one byte of their
 * colors through RemakeColor, and saves the items as serialized XML. RemakeColor changes the
 * shared items array in place, recursing into later items that hold the same color.
 */
using PelsaVan.IO;
using PelsaVan.Numerics;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PelsaVan.CodeToHtml {
    static class _PelsaVanCodeToHtml {
        /// <summary>
        /// Windows Forms clipboard calls need a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Consoles.WriteInformation();

            // Stays null when the clipboard holds no RTF, and then nothing is converted or saved.
            string html = null;
            if (System.Windows.Forms.Clipboard.ContainsData(System.Windows.Forms.DataFormats.Rtf)) {
                html = System.Windows.Forms.Clipboard.GetData(System.Windows.Forms.DataFormats.Rtf) as string;
            }
            if (html != null) {

                var csharpConverter = new CodeToHtmlConverter("csharp",
                    VSEditorVersion.VS2012ExpressDesktop | VSEditorVersion.Black,
                    VSEditorVersion.VS2012ExpressDesktop,
                    VSEditorVersion.VS2010ExpressCSharp) {
                        ShowCollapceLevel = !args.Contains("/noclp"),
                        CssFileName = "colors-of-csharp",
                        ScriptFileName = "collapse-script",
                };
                // A timestamp, used as the file name when no type declaration is matched.
                var file_name = DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss");

                // RTF control words (a backslash plus letters or digits) are stripped first so the
                // regex sees the declaration text. Each match adds its type name, and the names
                // are joined by dashes: "class Foo" and "enum Bar" give "Foo-Bar".
                var className = html
                    .ReplaceByRegexWithoutTags(@"\\[0-9a-z]+", "")
                    .AllMatchOf("(?<partial>partial|) * (class|interface|struct|enum)  *(?<classname>\\w+)")
                    .Select(name => {
                        var str = name.Groups["classname"].Value;
                        if (name.Groups["partial"].Length > 0) {
                            // A partial type gets the timestamp with its dashes removed, all in
                            // parentheses: "partial class Foo" gives "(Foo-" plus fourteen digits
                            // plus ")", so files holding different parts of one class get distinct
                            // names.
                            str = "(" + str + "-" + file_name.Replace("-", "") + ")";
                        }
                        return str;
                    })
                    .ToSingleString("-");
                if (className.Length > 0) {
                    file_name = className;
                }

                var outfile = Files.DeskTop.GetRelativeFile("./output/html/" + file_name + ".html");
                // The /nocss argument turns off CSS use; the returned HTML string is what goes
                // onto the clipboard.
                var html2 = csharpConverter.SaveHtmlFile(outfile, html, useCss: !args.Contains("/nocss"));
                System.Windows.Forms.Clipboard.SetText(html2);

            }
        }
        [STAThread]
        static void Main0() {
            Consoles.ChangeOut(TextWriterOptions.VisibleInSpecLength, -1);

            IFileKind settingFileKind = Files.Kind("setting", "vssettings");
            settingFileKind.ResetLastAccess(FileOpenOptions.LockingOthers);
            FileInfo settingFile = settingFileKind.GetFile(FileOpenOptions.SearchFile);

            // Items are walked from last to first, foreground then background, each with the
            // default depth of 2.
            var items = SettingToCssConverter.GetItems(settingFile).ToArray();
            for (int i = items.Length - 1; i >= 0; i--) {
                RemakeColor(i, false, items);
                RemakeColor(i, true, items);
            }
            Console.WriteLine(items.ToStrings());

            string tryPassKey = "Serialized Object Xml File";
            var serialXmlFile = Files.SerialXml<SettingToCssConverter.ColoringItem[]>(tryPassKey);

            // The output sits beside the settings file, named after it plus "-array.xml".
            var saveFile = settingFile.ChangeName((name, ext) => name + "-array" + ".xml");
            serialXmlFile.Save(saveFile, items, FileOpenOptions.KeepUntilDone | FileOpenOptions.AllowNewFile);
            Console.WriteLine("COMPLETE");
            Console.ReadLine();
        }
        /// <summary>
        /// A negative color is left unchanged. Before item i is shifted, later items with the same
        /// color are shifted recursively, but only when there are at least two of them; depth drops
        /// by one per level, so nesting stops after two levels.
        /// </summary>
        public static void RemakeColor(int i, bool background, SettingToCssConverter.ColoringItem[] items, int depth = 2) {
            var color = background ? items[i].Background : items[i].Foreground;
            if (color < 0) return;

            if (depth > 0) {
                var that = items
                    .Indexed()
                    .Skip(i + 1)
                    .Where(item => (background ? item.Element.Background : item.Element.Foreground) == color);
                if (that.Count() >= 2) {
                    that.Eval(item => {
                        RemakeColor(item.Index, background, items, depth - 1);
                    });
                }
            }

            // Shift the byte under mask 0x00FF0000 one step: 0x00800000 becomes 0x007F0000 and
            // 0x00 becomes 0x01, while 0xFE and 0xFF both end as 0x00FF0000.
            int B = color & 0x00FF0000;
            B = B >= 0x00FE0000 ? 0x00FF0000 : B == 0 ? 0x00010000 : B - 0x00010000;

            // Keeps the low two bytes and puts in the new byte; the top byte is cleared.
            color = (color & 0x0000FFFF) | B;
            if (background) {
                items[i].Background = color;
            } else {
                items[i].Foreground = color;
            }
        }
    }

    /// <summary>
    /// Flags with aliases: VSVersion shares bit 1 with VS2012ExpressDesktop, ColorVersion shares
    /// bit 16 with Black, and White and VS2010ExpressCSharp are both 0, so VS2012ExpressDesktop |
    /// Black is 17.
    /// </summary>
    [Flags]
    public enum VSEditorVersion {
        White = 0,
        VS2010ExpressCSharp = 0,
        VS2012ExpressDesktop = 1,
        VSVersion = 1,

        Black = 16,
        ColorVersion = 16,
    }
}
