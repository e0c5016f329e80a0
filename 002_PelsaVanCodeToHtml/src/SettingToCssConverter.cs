using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PelsaVan.CodeToHtml
{
    /// <summary>
    /// エディタの「フォントおよび色」の設定から、コードの色分けのCSSを作ります。
    /// </summary>
    public class SettingToCssConverter
    {
        #region 既定の色
        // エディタの既定の色です。一行に一項目、「項目名 文字色 [背景色]」を #RRGGBB の16進で書きます。
        // 同じ文字色の項目が複数あるときは、上にある項目の名前が ColorClass の結果になります。

        private const string __vs2010 = @"
Plain Text                    000000 FFFFFF
Keyword                       0000FF
User Types                    2B91AF
User Types(Interfaces)        2B91AF
User Types(Value types)       2B91AF
User Types(Enums)             2B91AF
User Types(Delegates)         2B91AF
String                        A31515
String(C# @ Verbatim)         A31515
Comment                       008000
XML Doc Comment               008000
XML Doc Tag                   808080
Excluded Code                 808080
Preprocessor Keyword          0000FF
Identifier                    000000
Number                        000000
Operator                      000000
Line Numbers                  2B91AF FFFFFF
Visible White Space           2B91AF
Outlining Margin Vertical Rule A5A5A5
Outlining Square              A5A5A5 FFFFFF
";

        private const string __vs2012 = __vs2010 + @"
User Types(Type parameters)   2B91AF
";

        private const string __vs2012_black = @"
Plain Text                    DCDCDC 1E1E1E
Keyword                       569CD6
User Types                    4EC9B0
User Types(Interfaces)        B8D7A3
User Types(Value types)       4EC9B0
User Types(Enums)             B8D7A3
User Types(Delegates)         4EC9B0
User Types(Type parameters)   B8D7A3
String                        D69D85
String(C# @ Verbatim)         D69D85
Comment                       57A64A
XML Doc Comment               608B4E
XML Doc Tag                   608B4E
Excluded Code                 9B9B9B
Preprocessor Keyword          9B9B9B
Number                        B5CEA8
Operator                      B4B4B4
Identifier                    DCDCDC
Line Numbers                  2B91AF 1E1E1E
Visible White Space           2B91AF
Outlining Margin Vertical Rule A5A5A5
Outlining Square              A5A5A5 1E1E1E
";
        #endregion

        /// <summary>
        /// 色の合う項目がないときのクラス名です。
        /// </summary>
        private const string __undefined = "UndefinedColor";

        private readonly VSEditorVersion _version;

        /// <summary>
        /// 色分けに使う項目です。MakeCss で設定ファイルを読むと、その色に変わります。
        /// </summary>
        private ColoringItem[] _items;

        public SettingToCssConverter(string className, VSEditorVersion version)
        {
            this.ClassName = className;
            this._version = version;
            this._items = DefaultItems().ToArray();
        }

        public string ClassName { get; private set; }
        public string ClassNameLineNumber { get { return ClassName + "-ln"; } }
        public string ClassNameCode { get { return ClassName + "-code"; } }

        public string NameOfDefault { get { return "PlainText"; } }
        public string NameOfSpace { get { return "VisibleWhiteSpace"; } }
        public string NameOfLineNumber { get { return "LineNumbers"; } }
        public string NameOfLineSeparator { get { return "OutliningMarginVerticalRule"; } }
        public string NameOfLineCollapse { get { return "OutliningSquare"; } }
        public string NameOfLineCollapseEnd { get { return "OutliningMarginVerticalRule"; } }


        /// <summary>
        /// html, css, js ファイルの文字コード
        /// </summary>
        public Encoding Encoding { get { return Encoding.UTF8; } }

        /// <summary>
        /// rtfの色に合うエディタの項目のクラス名を返します。
        /// </summary>
        public string ColorClass(int r, int g, int b)
        {
            int color = r | g << 8 | b << 16;
            var item = _items.FirstOrDefault(i => i.Foreground == color);
            return item == null ? __undefined : ToClassName(item.Name);
        }

        /// <summary>
        /// CSSを作ります。
        /// </summary>
        /// <param name="setting">エディタの設定ファイル(.vssettings)。null のときは既定の色を使います。</param>
        public string MakeCss(FileInfo setting)
        {
            var items = DefaultItems().ToArray();
            if (setting != null)
            {
                var set = GetItems(setting).GroupBy(i => i.Name).ToDictionary(g => g.Key, g => g.First());
                foreach (var item in items.Where(i => set.ContainsKey(i.Name)))
                {
                    var s = set[item.Name];
                    item.Foreground = s.Foreground >= 0 ? s.Foreground : item.Foreground;
                    item.Background = s.Background >= 0 ? s.Background : item.Background;
                }
            }
            _items = items;

            var plain = items[0];
            var css = new StringBuilder();
            css.AppendLine("/* " + this + " */");
            css.AppendLine("." + ClassName + " { color: " + ToCssColor(plain.Foreground) + "; background-color: " + ToCssColor(plain.Background)
                + "; font-family: Consolas, 'Courier New', monospace; font-size: 10pt; white-space: nowrap; overflow: auto; }");
            css.AppendLine("." + ClassNameLineNumber + " { float: left; padding-right: 0.5em; }");
            css.AppendLine("." + ClassNameCode + " { overflow: hidden; }");
            css.AppendLine("." + ClassName + " code, ." + ClassName + " a { font-family: inherit; }");
            foreach (var item in items)
            {
                css.Append("." + ClassName + " ." + ToClassName(item.Name) + " { color: " + ToCssColor(item.Foreground) + ";");
                if (item.Background >= 0)
                {
                    css.Append(" background-color: " + ToCssColor(item.Background) + ";");
                }
                css.AppendLine(" }");
            }
            return css.ToString();
        }

        public override string ToString()
        {
            return ClassName + ": "
                + ((_version & VSEditorVersion.VSVersion) != 0 ? "VS2012ExpressDesktop" : "VS2010ExpressCSharp")
                + ((_version & VSEditorVersion.ColorVersion) != 0 ? " Black" : " White");
        }

        private IEnumerable<ColoringItem> DefaultItems()
        {
            string table = (_version & VSEditorVersion.ColorVersion) != 0 ? __vs2012_black
                         : (_version & VSEditorVersion.VSVersion) != 0 ? __vs2012
                         : __vs2010;
            return Regex.Matches(table, "^(?<name>.+?) +(?<fg>[0-9A-F]{6})( (?<bg>[0-9A-F]{6}))? *\r?$", RegexOptions.Multiline)
                .Cast<Match>()
                .Select(m => new ColoringItem
                {
                    Name = m.Groups["name"].Value,
                    Foreground = FromCssColor(m.Groups["fg"].Value),
                    Background = m.Groups["bg"].Success ? FromCssColor(m.Groups["bg"].Value) : -1,
                });
        }

        /// <summary>
        /// 項目名から英数字以外を除いてクラス名にします。
        /// </summary>
        private static string ToClassName(string name)
        {
            return Regex.Replace(name, "[^0-9A-Za-z]", "");
        }

        /// <summary>
        /// RRGGBB を エディタの 0x00BBGGRR にします。
        /// </summary>
        private static int FromCssColor(string rrggbb)
        {
            int rgb = int.Parse(rrggbb, NumberStyles.HexNumber);
            return (rgb >> 16) | (rgb & 0x00FF00) | (rgb & 0xFF) << 16;
        }

        private static string ToCssColor(int bgr)
        {
            return "#" + FromCssColor(bgr.ToString("X6")).ToString("X6");
        }

        /// <summary>
        /// エディタの設定ファイル(.vssettings)から色の項目を読み込みます。自動の色は負の値になります。
        /// </summary>
        public static IEnumerable<ColoringItem> GetItems(FileInfo vssettings)
        {
            return XDocument.Load(vssettings.FullName)
                .Descendants("Item")
                .Where(e => e.Attribute("Foreground") != null && e.Attribute("Background") != null)
                .Select(e => new ColoringItem
                {
                    Name = (string)e.Attribute("Name"),
                    Foreground = ToColor((string)e.Attribute("Foreground")),
                    Background = ToColor((string)e.Attribute("Background")),
                })
                .ToArray();
        }

        /// <summary>
        /// "0x00BBGGRR" を読みます。上位のバイトがある色(自動の色など)は -1 です。
        /// </summary>
        private static int ToColor(string value)
        {
            int color = Convert.ToInt32(value, 16);
            return (color & 0xFF000000) == 0 ? color : -1;
        }

        /// <summary>
        /// 色の項目。色は 0x00BBGGRR で、負の値は色の指定がないことを表します。
        /// </summary>
        public class ColoringItem
        {
            public string Name { get; set; }
            public int Foreground { get; set; }
            public int Background { get; set; }

            public override string ToString()
            {
                return Name + ": " + Foreground.ToString("X8") + " / " + Background.ToString("X8");
            }
        }
    }
}
