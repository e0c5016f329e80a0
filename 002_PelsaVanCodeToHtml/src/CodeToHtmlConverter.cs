/*
 * Turns RTF text copied from a code editor into an HTML page with coloured code spans, line
 * numbers, foldable blocks and links to other pages in the same folder. SaveHtmlFile asks
 * MakeHtmlAndCss for one result per SettingToCssConverter built in the constructor, then writes
 * the page and either separate CSS and script files or inline copies of them. Each result is built
 * in a fixed order. MakeHtmlCore unescapes the RTF, hides escaped characters behind "##" markers
 * and flattens the RTF groups. It reads the colour table and emits one span per colour run, split
 * into lines. MakeLinesAndBlocks then adds line numbers and collapse spans, and MakeLinks wraps
 * known type names in anchors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PelsaVan;
using PelsaVan.IO;
using PelsaVan.Net;
using PelsaVan.Numerics;
using PelsaVan.Reflection;
using PelsaVan.Text;
using PelsaVan.ComponentModel;
using System.Linq;

namespace PelsaVan.CodeToHtml
{
    /// <summary>
    /// Visual Studio でコピーした rtf をhtmlのコードに変換します。
    /// </summary>
    public class CodeToHtmlConverter : PelsaVanCore.NonElement
    {
        /// <summary>
        /// 出力するCSSの情報用
        /// </summary>
        private readonly ReadOnlyCollection<SettingToCssConverter> _css;

        #region 定数

        /// <summary>
        /// rtf各持ち情報の区切りとして使用します。
        /// </summary>
        private const string __spliter = "@@";

        /// <summary>
        /// rtf内の文字列を置換するための識別子です。
        /// </summary>
        private const string __indicator = "##";

        /// <summary>
        /// rtf内の { を置換するための識別子です。
        /// </summary>
        private const string __indicator_begin = "##_begin";

        /// <summary>
        /// rtf内の } を置換するための識別子です。
        /// </summary>
        private const string __indicator_end = "##_end";

        /// <summary>
        /// rtf内の改行文字を htmlの改行文字に置換するための識別子です。
        /// </summary>
        private const string __indicator_break = "##_break";

        /// <summary>
        /// 区切り文字のエスケープ文字列
        /// </summary>
        private const string __indicator_spliter = "##_spliter";

        /// <summary>
        /// rtf内の # を置換するための識別子です。
        /// </summary>
        private const string __indicator_sharp = "##_sharp";

        /// <summary>
        /// rtfのheader部分の特定のtagを判定するために使用します。
        /// </summary>
        private const string __text_color_header = "\\cf";

        /// <summary>
        /// rtfのheader部分の特定のtagを判定するために使用します。
        /// </summary>
        private const string __color_header = "\\colortbl";

        /// <summary>
        /// rtfのheader部分の特定のtagを判定するために使用します。
        /// </summary>
        private const string __color_header_r = "\\red";

        /// <summary>
        /// rtfのheader部分の特定のtagを判定するために使用します。
        /// </summary>
        private const string __color_header_g = "\\green";

        /// <summary>
        /// rtfのheader部分の特定のtagを判定するために使用します。
        /// </summary>
        private const string __color_header_b = "\\blue";

        /// <summary>
        /// htmlタグのcode.classを定義するための頭
        /// </summary>
        private const string __class_header_begin = "<code class=\"";

        /// <summary>
        /// htmlタグのcodeを定義するための終わり
        /// </summary>
        private const string __class_header_end = "\">";

        /// <summary>
        /// 改行文字。HTMLなので<br>をしています。
        /// </summary>
        private const string __break_node = "<br>";
        #endregion

        /// <summary>
        /// 必要なCSSのソースを作成します。
        /// </summary>
        public CodeToHtmlConverter(string className, params VSEditorVersion[] version)
        {
            // ShowCollapceLevel starts true, so each line-number separator is repeated once per
            // nesting level. With both file names null, SaveHtmlFile names the CSS and script
            // files after the target page.
            this.ShowCollapceLevel = true;
            this.CssFileName = null;
            this.ScriptFileName = null;
            // A null or empty version list becomes one default version, so _css is never empty and
            // MakeHtmlAndCss yields at least one result.
            if (version == null || version.Length == 0)
            {
                version = new VSEditorVersion[] { default(VSEditorVersion) };
            }
            // One converter is made per version, all sharing className and kept in argument order;
            // SaveHtmlFile relies on that order to break ties.
            this._css = version
                .Select(v => new SettingToCssConverter(className, v))
                .ToArray().ToReadOnlyCollection();
        }

        /// <summary>
        /// htmlタグのcodeを閉じるための終わり
        /// </summary>
        protected const string ClassFooter = "</code>";

        /// <summary>
        /// rtfのコードからエスケープを解除します。
        /// </summary>
        /// <param name="rtfSource">変換元</param>
        /// <returns>htmlのようなコード</returns>
        private static string MakeRtfText(string rtfSource)
        {
            // Both are created on the first \'hh match and reused for later matches, so a source
            // with no such escape never looks up a code page.
            NumberFormat format = null;
            Encoding encode = null;
            rtfSource = rtfSource
                .ReplaceByRegex("\\\\'([0-9a-fA-F]{2})", m =>
                {
                    format = format ?? NumberFormats.Hex(
                                               length: 8,
                                               alignment: TextAlignment.Right);
                    // The code page comes from the first \ansicpgN in the source; if there is
                    // none, Encoding.Default is used.
                    encode = encode ?? rtfSource
                                        .AllMatchOf("\\\\ansicpg([0-9]+)")
                                        .Select(c => Encoding.GetEncoding(c.Groups[1].Value.To<int>(0)))
                                        .FirstOrDefault(Encoding.Default);
                    // The two hex digits of the \'hh escape are parsed with the hex format, and
                    // the value is turned into bytes and decoded with the chosen code page.
                    byte[] array = ExtendedInteger.ToExInt(m.Groups[1].Value
                                      .To<int>(0, format) & 0xFFFF)
                                      .ToByteArray();
                    return new string(encode.GetChars(array));
                })
                .ReplaceByRegex("\\\\uc1\\\\u((-|)[0-9]+)\\?", m =>
                {
                    char c = (char)m.Groups[1].Value.To<int>(0);
                    string r = c.ToString();
                    return r;
                });
            return rtfSource;
        }

        /// <summary>
        /// Html文を作ります。
        /// </summary>
        /// <param name="rtfSource">変換を行うrtfのソース</param>
        /// <param name="css">変換に使用するCSSの設定情報</param>
        /// <returns>Html文のイテレータ</returns>
        protected IEnumerable<string> MakeHtmlCore(string rtfSource, SettingToCssConverter css)
        {
            // css must not be null; the colour classes and the default class name are all taken
            // from it.
            Checker.ArgumentNotNull(css);

            // The queue holds one array of backslash-separated pieces per text segment, with inner
            // groups enqueued before the groups that contain them.
            var nodes = new Queue<string[]>();
            // Braces and backslashes escaped in the RTF are swapped for "##" markers first, so the
            // group regex below only sees real RTF group braces. "\\\\" must be replaced before
            // "\\{" and "\\}", or an escaped backslash followed by a brace would be read as an
            // escaped brace. Any literal "@@" in the source is hidden as "##_spliter", so that
            // only the converter's own separators split groups, and each literal "#" as
            // "##_sharp", so that "##" in the source is not read as a backslash.
            string text = MakeRtfText(rtfSource)
                          .Replace("#", __indicator_sharp)
                          .Replace("\\\\", __indicator)
                          .Replace("\\{", __indicator_begin)
                          .Replace("\\}", __indicator_end)
                          .Replace("\r", "")
                          .Replace("\\par\n", __indicator_break)
                          .ReplaceByRegex(" *\\\\par ", __indicator_break)
                          .Replace(__spliter, __indicator_spliter);

            // The pattern only matches groups with no braces inside, so each pass removes the
            // innermost groups and replaces each one with "@@".
            Regex regex = "\\{([^\\{\\}]+)\\}".Regex(RegexOptions.Compiled);
            bool replaced = true;
            // The loop repeats until a pass matches nothing. For "{a{b}{c}}", the first pass
            // enqueues "b" and "c" and leaves "{a@@@@}". The second pass then splits "a@@@@" on
            // "@@".
            while (replaced)
            {
                replaced = false;
                text = regex.Replace(text, m =>
                {
                    // Each "@@" marks a child group removed in an earlier pass, so the text
                    // between children becomes its own node. Empty pieces are dropped after
                    // splitting on the backslash.
                    var splited = m.Groups[1].Value.Split(__spliter, StringSplitAdditionalOptions.TrimStartSpace);
                    foreach (var item in splited)
                    {
                        nodes.Enqueue(item.Split("\\", StringSplitAdditionalOptions.TrimStartSpace)
                                          .Where(inner => inner.Length > 0)
                                          .ToArray());
                    }
                    replaced = true;
                    return __spliter;
                });
            }
            // Index 0 of colors is the default class, so \cf0 and any colour number that cannot be
            // resolved both map to it.
            List<string> colors = new List<string>();
            colors.Add(ToHtmlHeader(css.NameOfDefault));

            // The colour table is the first node with at least four pieces whose first piece
            // starts with the colour-table header.
            string[] color_table = nodes.FirstOrDefault(items => items.Length >= 4 && items[0].StartsWith(__color_header));
            int r = 0, g = 0, b = 0;
            if (color_table != null)
            {
                // The header piece is skipped, and each remaining piece is paired with its first
                // number. Pieces without a number get -1 and are dropped.
                foreach (var pair in color_table
                    .Skip(1)
                    .ZipKey(item => item.MatchOf("[0-9]+").Value.To(-1))
                    .Where(pair => pair.Key >= 0))
                {
                    // r, g and b are kept across entries, and a piece ending in ";" closes an
                    // entry. For example, "red43", "green145", "blue175;" adds
                    // ColorClass(43,145,175) at index 1, which matches \cf1.
                    if (pair.Value.StartsWith(__color_header_r))
                    {
                        r = pair.Key;
                    }
                    else if (pair.Value.StartsWith(__color_header_g))
                    {
                        g = pair.Key;
                    }
                    else if (pair.Value.StartsWith(__color_header_b))
                    {
                        b = pair.Key;
                    }
                    if (pair.Value.EndsWith(";"))
                    {
                        string color_class = css.ColorClass(r, g, b);
                        colors.Add(color_class);
                    }
                }
            }

            // The last enqueued node comes from the final pass over the outermost group and is
            // treated as the document body.
            string[] footer_items = nodes.LastOrDefault();

            // The colour spans are joined and then split on "<br>", so each returned string is one
            // code line. ToHtml has already closed and reopened the spans around each break.
            return MakeHtmlCore(colors, footer_items, css)
                .ToSingleString().Split(__break_node);
        }

        /// <summary>
        /// Html文を作ります。
        /// </summary>
        /// <param name="colors">色の情報</param>
        /// <param name="node">rtf解析用の色情報</param>
        /// <param name="css">変換に使用するCSSの設定情報</param>
        /// <returns>Html文のイテレータ</returns>
        private IEnumerable<string> MakeHtmlCore(List<string> colors, string[] node, SettingToCssConverter css)
        {
            // Text before the first colour switch uses the default class.
            var nodeHeader = ToHtmlHeader(css.NameOfDefault);
            var nodeText = "";
            string m_nodeText;
            string nextText;
            int index;
            foreach (string item in node.Where(item => !item.StartsWith(__spliter)))
            {
                // A colour-switch piece flushes the text gathered so far as a span of the previous
                // class. It then picks the new class by number; for example, "cf2" selects
                // colors[2]. A missing or out-of-range number falls back to the default class.
                if ((nextText = item).StartsWith(__text_color_header))
                {
                    if (nodeText.Length > 0)
                    {
                        yield return ToHtml(nodeHeader, nodeText);
                    }
                    nodeText = "";
                    index = nextText.MatchOf("[0-9]+").Value.To(-1);
                    if (0 <= index && index < colors.Count)
                    {
                        nodeHeader = ToHtmlHeader(colors[index]);
                    }
                    else
                    {
                        nodeHeader = ToHtmlHeader(css.NameOfDefault);
                    }
                }
                // Remaining control words (lowercase letters, optional digits) are removed. A
                // "<br>" or backslash right after one is kept, while a trailing space is dropped,
                // so "\b0 x" becomes "x".
                m_nodeText = nextText
                                        .ReplaceByRegex("\\\\[a-z]+[0-9]*( |<br>|\\\\|)", m =>
                                       {
                                           return string.IsNullOrWhiteSpace(m.Groups[1].Value) ? "" : m.Groups[1].Value;
                                       });
                nodeText += m_nodeText;
            }
            // The last run is flushed here; an empty run produces no span.
            if (nodeText.Length > 0)
            {
                yield return ToHtml(nodeHeader, nodeText);
            }
        }

        /// <summary>
        /// Htmlの頭を作ります。
        /// </summary>
        private static string ToHtmlHeader(string name)
        {
            // For example, "Keyword" gives <code class="Keyword">.
            return __class_header_begin + name + __class_header_end;
        }

        /// <summary>
        /// 識別子を元に戻し、Htmlのタグで囲みます。
        /// </summary>
        protected string ToHtml(string nodeClass, string nodeText)
        {
            // Escaping runs before the markers are restored, so the restored braces, backslashes
            // and "#" are not escaped again. The named markers are restored before the final
            // regex, and "##_sharp" is listed before "##" in it; otherwise a bare "##" would
            // consume the prefix of the longer markers.
            nodeText = nodeText.RepalceToHtml()
                               .Replace(__indicator_spliter, __spliter)
                               .Replace(__indicator_begin, "{")
                               .Replace(__indicator_end, "}")
                               .Replace(__indicator_break, __break_node)
                               .ReplaceByRegex(__indicator_sharp + "|" + __indicator, m => m.Value == __indicator ? "\\" : "#");
            // Every break closes the open span and reopens the same class. With class K and text
            // "a<br>b", this gives <code class="K">a</code><br><code class="K">b</code>.
            nodeText = nodeClass + nodeText.ReplaceByRegex(__break_node, m => "</code><br>" + nodeClass) + ClassFooter;
            // Spans left empty when a break falls at the start or end of a run are removed.
            nodeText = nodeText.ReplaceByRegex("<code class=\"[^\"]+\"></code>", "");
            return nodeText;
        }

        /// <summary>
        /// 行番号のHtmlを作ります。
        /// </summary>
        protected virtual IEnumerable<string> MakeLineNumbers(SettingToCssConverter css)
        {
            // The sequence 1, 2, 3… has no end, so callers must Take as many as they need. Each
            // entry pads the number with dots to four characters, so 7 becomes "...7". The
            // trailing "|</code>" is the anchor that the collapse methods later search for and
            // replace.
            return Sequence.For(1, i => true, i => i + 1)
                .ToStrings()
                .Select(num => ToHtmlHeader(css.NameOfSpace) + StringExtensions.Repeat('.', 4 - num.Length) + ClassFooter
                             + ToHtmlHeader(css.NameOfLineNumber) + num + ClassFooter
                             + ToHtmlHeader(css.NameOfLineSeparator) + "|</code>");
        }

        /// <summary>
        /// Htmlの頭からclass名を取り出します。
        /// </summary>
        protected static string GetNodeClassName(string nodeHeader)
        {
            // Returns the text between the class prefix and the next quote, so <code
            // class="Keyword"> gives "Keyword". It returns null if the prefix is missing or the
            // name is empty.
            if (nodeHeader.StartsWith(__class_header_begin))
            {
                int length = nodeHeader.IndexOf('"', __class_header_begin.Length) - __class_header_begin.Length;
                if (length > 0)
                {
                    string name = nodeHeader.Substring(__class_header_begin.Length, length);
                    return name;
                }
            }
            return null;
        }

        /// <summary>
        /// 折りたたみの開始キーを含む正規表現の文字列を作ります。
        /// </summary>
        protected static string ToRegexBlock(string beginKey)
        {
            // An optional closing tag plus new span tag lets the key start a fresh span. The key
            // is captured as BlockKey for CollapseBegin and CollapseEnd, and the greedy ".*" runs
            // to the last closing tag on the line.
            string regex = "(</code>" + RegexClassHead + "|)(?<" + BlockKey + ">" + beginKey + ").*</code>";
            return regex;
        }

        /// <summary>
        /// 空白のリージョンで余分な空白を残して列の表示をずらしてしまう現象を防止するためのパターンの正規表現です。
        /// </summary>
        protected static string RegexSpace = "(" + " ".RepalceToHtml() + ")";

        /// <summary>
        /// htmlタグの頭を指定するための正規表現です。ここで指定するものは、ネストが一段のみを想定しています。
        /// </summary>
        protected static string RegexClassHead = "<code [^>]+>";

        /// <summary>
        /// 前に空白が存在するかもしれない正規表現用文字列
        /// </summary>
        protected static string RegexSpaceAny = "(" + RegexClassHead + RegexSpace + "*)";

        /// <summary>
        /// 前に空白が４文字、または、８文字存在する場面を指定するための正規表現の文字列
        /// </summary>
        protected static string RegexSpace4Or8 = RegexClassHead + "(" + RegexSpace + "{4}){1,2}";

        /// <summary>
        /// 折りたたみる範囲の指定を引くための正規表現のマッチ用文字列
        /// </summary>
        protected static string BlockKey = "blockkey";

        /// <summary>
        /// 折りたたみる範囲の指定を引くための正規表現のマッチ用文字列
        /// using 文などを折りたたむ時に使用します。
        /// </summary>
        protected static string LineBlockKey = "linekey";

        #region for WriteFragment
        /// <summary>
        /// 折りたたみを行う単位を正規表現表現で返します。
        /// </summary>
        protected virtual IEnumerable<string> GetBlockBeginRegexs()
        {
            // The region name may hold letters, digits, "&" and ";" so that names containing
            // escaped characters still match.
            yield return RegexSpaceAny + ToRegexBlock("#region(</code>" + RegexClassHead + "|)[&;0-9a-zA-Z]+");
            // A brace only opens a fold when it is preceded by a span starting with four or eight
            // escaped spaces.
            yield return RegexSpace4Or8 + ToRegexBlock("\\{");
        }
        protected virtual IEnumerable<string> GetBlockEndRegexs()
        {
            yield return RegexSpaceAny + ToRegexBlock("#endregion");
            yield return RegexSpace4Or8 + ToRegexBlock("\\}");
        }


        protected virtual IEnumerable<string> GetLinesBlockRegexs()
        {
            //using (あるいは // 行コメント) を範囲折りたたみの対象とする。
            //using A;
            //using B;
            //上記を以下のようにcollapceする。
            //using ｰ*;
            yield return RegexSpaceAny + ToRegexBlock("(?<" + LineBlockKey + ">using|//)");
            // This pattern matches a line that is a single span, running to the end of the line,
            // whose class has none of "P", "S" or a quote. The class name becomes the line key.
            yield return ("<code class=\"(?<" + LineBlockKey + ">[^PS\"]+)\">[^<>]+</code>$");
        }

        /// <summary>
        /// 要素のソースを作ります。
        /// </summary>
        private string[] MakeLinesAndBlocks(string[] code, SettingToCssConverter css, out IEnumerable<string> lines)
        {
            // One line-number entry is made per code line. Entries are edited in step with
            // code[i].
            var lineElements = MakeLineNumbers(css).Take(code.Length).ToArray();

            var lineBeginMatch = GetLinesBlockRegexs().ToArray();
            var blockBeginMatch = GetBlockBeginRegexs().ToArray();
            var blockEndMatch = GetBlockEndRegexs().ToArray();
            // Collapse ids are incremented before use, so the first id is 1; line runs and brace
            // blocks draw from the same counter.
            int index = 0;//index 0はコードの行ではないので、1からはじめる。

            Stack<int> level = new Stack<int>();
            int collapceLineCount = 0;
            Match collapceLine = null;
            for (int i = 0; i < code.Length; i++)
            {
                // FirstOrDefault takes the first match of the first pattern, in the order the
                // Get…Regexs methods return them.
                Func<string, IEnumerable<Match>> match = reg => code[i].AllMatchOf(reg);

                //折りたたみ
                var g01 = lineBeginMatch
                                        .SelectMany(match)
                                        .FirstOrDefault();
                // Only a match at the very start of the line counts. Consecutive lines with the
                // same key, such as several "using" lines, are counted and skipped by continue.
                if (g01 != null && g01.Index == 0 && g01.Groups[LineBlockKey] != null)
                {
                    if (collapceLine == null)
                    {
                        collapceLineCount = 0;
                        collapceLine = g01;
                    }
                    if (g01.Groups[LineBlockKey].Value == collapceLine.Groups[LineBlockKey].Value)
                    {
                        collapceLineCount++;
                        continue;
                    }
                }
                if (collapceLineCount >= 2)
                {
                    int begin = i - collapceLineCount;
                    int end = i - 1;
                    index++;
                    CollapseBegin(ref code[begin], ref lineElements[begin], collapceLine, index, css);
                    CollapseEnd(ref code[end], ref lineElements[end], null, index, css);
                }

                if (collapceLine != null)
                {
                    collapceLineCount = 0;
                    collapceLine = null;
                }

                //中括弧の折りたたみ
                var g0 = blockBeginMatch
                                        .SelectMany(match)
                                        .FirstOrDefault();
                // A block start pushes a new id, and its depth is drawn on the line number before
                // the span opens.
                if (g0 != null && g0.Index == 0)
                {
                    index = index + 1;
                    level.Push(index);
                    CollapseLevelSet(ref lineElements[i], level.Count);
                    CollapseBegin(ref code[i], ref lineElements[i], g0, level.Peek(), css);
                    collapceLineCount = 0;
                    collapceLine = null;
                }
                else
                {
                    var g1 = blockEndMatch
                                        .SelectMany(match)
                                        .FirstOrDefault();
                    // A block end is only honoured while a block is open. It pops the innermost
                    // id, so nested blocks close in reverse order.
                    if (g1 != null && g1.Index == 0 && level.Count > 0)
                    {
                        CollapseLevelSet(ref lineElements[i], level.Count);
                        CollapseEnd(ref code[i], ref lineElements[i], g1, level.Pop(), css);
                        collapceLineCount = 0;
                        collapceLine = null;
                    }
                    else
                    {
                        CollapseLevelSet(ref lineElements[i], level.Count);
                    }
                }
            }

            {
                // Blocks still open at the end of the code are all closed on the last line.
                int end = code.Length - 1;
                while (level.Count > 0)
                {
                    CollapseEnd(ref code[end], ref lineElements[end], null, level.Pop(), css);
                }
            }

            lines = lineElements;
            return code;
        }

        /// <summary>
        /// 折りたたみレベルを描画します。
        /// </summary>
        protected void CollapseLevelSet(ref string line, int level)
        {
            // At level 2, "|" becomes "||". The dot padding and the number contain no "|", so only
            // the separator grows.
            if (ShowCollapceLevel)
            {
                line = line.Replace("|", Enumerable.Repeat("|", level).ToSingleString());
            }
        }

        /// <summary>
        /// Collapse
        /// </summary>
        private static void CollapseBegin(ref string code, ref string line, Match match, int index, SettingToCssConverter css)
        {
            // The span opens after the closing tag that follows the key, so the key stays visible
            // when folded. Without a BlockKey match, it opens at the end of the line.
            int begin = code.Length;
            if (match != null && match.Groups[BlockKey].Length > 0)
            {
                var group = match.Groups[BlockKey];
                begin = code.IndexOf(ClassFooter, group.Index + group.Length);
                begin = begin < 0 ? code.Length : begin + ClassFooter.Length;
            }

            string elem = "<span class=\"collapse" + index + __class_header_end;
            code = code.Insert(begin, elem);
            // The separator is replaced by a "-" marker and the same collapse span is opened in
            // the line-number column, so the hidden lines' numbers fold together with the code.
            line = line.Replace("|</code>", ClassFooter + CollapseLineItem(index, css, true) + elem);
        }

        /// <summary>
        /// Collapse
        /// </summary>
        private static void CollapseEnd(ref string code, ref string line, Match match, int index, SettingToCssConverter css)
        {
            // The end span goes in before the key, so a closing brace or #endregion stays visible.
            // Without a match, it goes at the end of the line.
            int end = code.Length;
            if (match != null && match.Groups[BlockKey].Length > 0)
            {
                var group = match.Groups[BlockKey];
                end = group.Index;
            }

            string elem = "</span>";
            code = code.Insert(end, elem);
            // The line-number span opened by CollapseBegin is closed after this line's number.
            line = line.Replace("|</code>", ClassFooter + CollapseLineItem(index, css, false)) + elem;
        }

        private static string CollapseLineItem(int index, SettingToCssConverter css, bool begin)
        {
            string html = ToHtmlHeader(begin ? css.NameOfLineCollapse : css.NameOfLineCollapseEnd)
                + "- <!-- collapse" + index + " --></code>";
            return html;
        }


        #endregion

        #region for MakeLink

        /// <summary>
        /// Only names that equal a page key exactly are linked. The anchor reuses the span's colour
        /// class, and the span stays inside the anchor.
        /// </summary>
        private void MakeLinks(string[] code, FileInfo saveTarget)
        {
            if (saveTarget == null || !saveTarget.Directory.Exists) { return; }
            // Page names are split on '-', so "A-B.html" gives the link keys "A" and "B".
            // When two pages share a part of their names, the first page keeps that key. Pages
            // whose names do not start with a letter, and the target page itself, are left out.
            var files = saveTarget.Directory
                .GetFiles("*.html", SearchOption.TopDirectoryOnly)
                .Where(file => file.Name.Length > 0 && char.IsLetter(file.Name[0]) && !saveTarget.PathEquals(file))
                .SelectMany(file => { var name = file.NameWithoutExtension(FileExtensionOptions.RemoveSingle); return name.Split('-').ZipValue(_ => file); })
                .Distinct(pair => pair.Key)
                .ToDictionary();

            string link;
            for (int i = 0; i < code.Length; i++)
            {
                link = code[i];
                code[i] = link.ReplaceByRegex(__reg_link_class,
                    m =>
                    {
                        if (!files.ContainsKey(m.Groups[__class_name].Value))
                        {
                            return m.Value;
                        }
                        string r = "<a class=\"" + m.Groups[__color_name].Value
                               + "\" href=\"./" + files[m.Groups[__class_name].Value].Name
                               + __class_header_end + m.Value + "</a>";
                        return r;
                    });
            }
        }

        private static string __color_name = "colorname";
        private static string __class_name = "classname";
        /// <summary>
        /// This matches a keyword or user-type span whose text is only letters, digits, underscores
        /// and spaces.
        /// </summary>
        private static string __reg_link_class =
              "<code class=\"(?<" + __color_name + ">"
                    + "Keyword"
           + "|UserTypes"
           + "|UserTypesInterfaces"
           + "|UserTypesValuetypes"
           + "|UserTypesEnums"
           + "|UserTypesDelegates"
           + "|UserTypesTypeparameters)\">(?<" + __class_name + ">[ _A-Za-z0-9]+)</code>";
        #endregion

        /// <summary>
        /// When false, CollapseLevelSet leaves the separators unchanged.
        /// </summary>
        public bool ShowCollapceLevel { get; set; }

        /// <summary>
        /// A null value names the file after the saved page, so "A.html" gets "A.css" and "A.js".
        /// </summary>
        public string CssFileName { get; set; }
        public string ScriptFileName { get; set; }

        /// <summary>
        /// Htmlファイルを作成します。
        /// </summary>
        /// <param name="saveTarget">Htmlファイルを作成する場所</param>
        /// <param name="rtfSource">変換するためのrtfの文字列</param>
        /// <param name="setting">指定しない場合は色は無色になります。</param>
        public string SaveHtmlFile(FileInfo saveTarget, string rtfSource, FileInfo setting = null, bool useCss = true)
        {
            // A null target or source writes nothing and returns null.
            if (saveTarget == null || rtfSource == null)
            {
                return null;
            }

            FileInfo cssFile = saveTarget.ChangeName((name, ext) => (CssFileName ?? name) + ".css", FileExtensionOptions.RemoveSingle);
            FileInfo jsFile = saveTarget.ChangeName((name, ext) => (ScriptFileName ?? name) + ".js", FileExtensionOptions.RemoveSingle);

            string source = "\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"./" + cssFile.Name + "\" media=\"all\" />\r\n"
                           + "<script type=\"text/javascript\" src=\"./" + jsFile.Name + "\"></script>\r\n";

            // One result is made for each editor version. The one whose HTML holds
            // "UndefinedColor" the fewest times is picked, so ties keep the earlier version. If no
            // versions were given, the constructor has already added the default one, so this is
            // never empty.
            var result = MakeHtmlAndCss(rtfSource, setting, saveTarget)
                         .OrderBy(tuple => tuple.Item1
                                                       .AllRangeOf("UndefinedColor")
                                                       .Count())
                         .FirstOrDefault();
            // Without separate files, the CSS and script are inlined in the head and only the page
            // is written.
            if (!useCss)
            {
                jsFile = null;
                cssFile = null;
                source = "\r\n<style>" + result.Item2 + "    </style>\r\n<script type=\"text/javascript\">"
                    + CollapceJavaScript.Code
                    + "</script>\r\n";
            }

            // The charset is the chosen converter's encoding name in lower case. The same encoding
            // is used to save all the files.
            var header = "\r\n<!DOCTYPE html>\r\n"
                       + "<html>\r\n"
                       + "<head>\r\n"
                       + "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + result.Item3.Encoding.WebName.ToLower() + "\" />\r\n"
                       + "    <meta http-equiv=\"Content-Style-Type\" content=\"text/css\" />\r\n"
                       + "    " + source
                       + "\r\n</head>\r\n"
                       + "<body>\r\n\r\n" + result.Item1 + "\r\n\r\n</body>\r\n";
            var file = Files.Text(result.Item3.Encoding).Base;
            file.Save(saveTarget, header);
            if (cssFile != null)
            {
                file.Save(cssFile, result.Item2);
            }
            if (jsFile != null)
            {
                file.Save(jsFile, CollapceJavaScript.Code);
            }
            return result.Item1;
        }

        /// <summary>
        /// Html文字列と設定に合ったCSS文字列の組を作成します。
        /// </summary>
        /// <param name="rtfSource">変換するためのrtfの文字列</param>
        /// <param name="setting">指定しない場合は色は無色になります。</param>
        public IEnumerable<Tuple<string, string, SettingToCssConverter>> MakeHtmlAndCss(string rtfSource, FileInfo setting = null, FileInfo saveTarget = null)
        {
            // Results are produced lazily, one per converter. Each pass rebuilds the whole page,
            // including the directory scan in MakeLinks.
            foreach (var css in _css)
            {
                Console.WriteLine("check " + css);
                //指定の色の情報からCssを作成します。
                string cssText = css.MakeCss(setting);
                // MakeLinesAndBlocks edits this array in place and returns it, with the
                // line-number entries passed back through lines.
                var core = MakeHtmlCore(rtfSource, css).ToArrayCast();
                IEnumerable<string> lines;
                var code = MakeLinesAndBlocks(core, css, out lines);
                MakeLinks(code, saveTarget);
                // The page has an outer div with the converter's class, wrapping a line-number div
                // and a code div. Their lines are joined with "<br>" and null lines become empty.
                string htmlText = "\r\n<div class=\"" + css.ClassName + "\">\r\n"

                        + (lines == null
                               ? ""
                               : "<div class=\"" + css.ClassNameLineNumber + __class_header_end + lines.Take(code.Length).ToSingleString(__break_node) + "</div>")

                        + "\r\n<div class=\"" + css.ClassNameCode + __class_header_end
                        + code.Select(c => c ?? "").ToSingleString(__break_node)
                        + "</div>\r\n\r\n</div>";
                var result = Tuple.Create<string, string, SettingToCssConverter>(htmlText, cssText, css);
                yield return result;
            }
        }
        public override string ToString()
        {
            return "html";
        }
    }
}
