using PelsaVan.IO;
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PelsaVan.Net
{
    /// <summary>
    /// Htmlの文章を表します。
    /// </summary>
    public class HtmlText : PelsaVanCore.NonElement
    {
        private static readonly String __tag_inner = @"(""[^""]*""|'[^']*'|[^'"">]|[\r\n\s]+)*";
        private readonly String _text;
        private readonly Uri _path;
        private readonly Encoding _encode;
        private static readonly Regex __tag_str = new Regex("<([_a-zA-Z]+)" + __tag_inner + ">");
        private static readonly Regex __tag = new Regex("<" + __tag_inner + ">");
        private static readonly Regex __title = new Regex("<title" + __tag_inner + ">((.|\r|\n)*?)</title>");
        private static readonly Regex __script = new Regex(@"<(no|)script" + __tag_inner + ">(.|\r|\n)+?</(no|)script>");
        private static readonly Regex __comment = new Regex(@"<!--(.|\r|\n)+?-->");
        private static readonly Regex __space = new Regex(@"( |\s|\r|\n)+");
        [ThreadStatic]
        private static WebClient __web_client = null;

        private static WebClient Client
        {
            get
            {
                if (__web_client == null)
                {
                    __web_client = new WebClient();
                }
                return HtmlText.__web_client;
            }
        }


        /// <summary>
        /// <see cref="HtmlText" />型の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="text">Html文章を指定します。</param>
        /// <param name="path">参照元のパスを指定します。</param>
        /// <param name="encode">符号化方式を指定します。</param>
        private HtmlText(String text, Uri path, Encoding encode)
        {
            _text = text ?? "";
            _path = path;
            _encode = encode;
        }
        /// <summary>
        /// パスからバイト配列を取得します。
        /// </summary>
        /// <param name="path">Html、json等のパスを指定します。</param>
        /// <returns>バイト配列。パスのアクセスに失敗した場合、null。</returns>
        public static Byte[] GetData(String path)
        {
            try
            {
                var data = Client.DownloadData(path);
                return data;
            }
            catch (Exception ex) { Checker.Inform(ex); }
            return null;
        }
        /// <summary>
        /// パスからhtmlテキストを取得します。
        /// </summary>
        /// <param name="path">Htmlのパスを指定します。</param>
        /// <param name="encode">符号化方式を出力します。</param>
        /// <param name="cashFile">Htmlを書き出すキャッシュファイルを指定します。</param>
        /// <returns>パスの先のHtmlテキスト。パスのアクセスがダメだった場合null。</returns>
        public static String GetHtmlText(String path, out Encoding encode, FileInfo cashFile = null)
        {
            encode = TextEncorders.Default;

            var data = GetData(path);
            if (data == null) return null;

            if (cashFile != null)
            {
                using (var s = FileSystemExtensions.ToWritingStream(cashFile, FileOpenOptions.Backup))
                {
                    try
                    {
                        s.Write(data, 0, data.Length);
                    }
                    catch (IOException ex) { Checker.Inform(ex); }
                }
            }
            var result = new String(encode.GetChars(data));

            var index = result.IndexOf("charset=", StringComparison.InvariantCultureIgnoreCase);
            if (index < 0) return result;
            index += "charset=".Length;
            if (index < result.Length && result[index] == '"') index++;
            var last = result.IndexOf('"', index);
            if (last < 0) return result;
            var encodeName = result.Substring(index, last - index);
            try
            {
                encode = Encoding.GetEncoding(encodeName);
                result = new String(encode.GetChars(data));
            }
            catch (Exception ex) { Checker.Inform(ex); }
            return result;
        }
        /// <summary>
        /// 特定の<see cref="Uri" />を持つHTMLファイルを取得します。
        /// </summary>
        /// <param name="uri">取得元のUri。</param>
        /// <param name="cashFile">Htmlを書き出すキャッシュファイルを指定します。</param>
        /// <returns>HTMLの構文。</returns>
        public static HtmlText GetHtml(Uri uri, FileInfo cashFile = null)
        {
            Encoding encode;
            var temp = GetHtmlText(uri.AbsoluteUri, out encode, cashFile: cashFile);
            return new HtmlText(temp, uri, encode);
        }
        /// <summary>
        /// ある<see cref="Uri" />を持つHTMLファイルを取得します。
        /// </summary>
        /// <param name="path">取得元のUriの文字列置換型。</param>
        /// <param name="cashFile">Htmlを書き出すキャッシュファイルを指定します。</param>
        /// <returns>HTMLの構文。</returns>
        public static HtmlText GetHtml(String path, FileInfo cashFile = null)
        {
            var result = GetHtml(path.ToUri(), cashFile);
            return result;
        }
        /// <summary>
        /// メタ文章を取得します。
        /// </summary>
        public String MetaText { get { return _text; } }
        /// <summary>
        /// Htmlのタイトルを取得します。
        /// </summary>
        public String Title
        {
            get
            {
                var m =  __title.Match(_text);
                if (!m.Success) return "";
                return m.Groups[2].Value;
            }
        }
        /// <summary>
        /// Htmlの文章を取得します。
        /// </summary>
        public String Text
        {
            get
            {
                var text = __comment.Replace(_text, " ");
                text = __script.Replace(text, " ");
                text = text.ReplaceByRegexWithoutTags("<\\s*[Bb][Rr]\\s*(/|)>", "@@");
                text = __tag.Replace(text, " ");
                text = __space.Replace(text, " ");
                text = text.Replace("@@", "\r\n");
                return text;
            }
        }
        /// <summary>
        /// Htmlのパスを取得します。
        /// </summary>
        public Uri Path { get { return _path; } }
        /// <summary>
        /// 符号化形式を取得します。
        /// </summary>
        public Encoding Encode { get { return _encode; } }
        
        /// <summary>
        /// Htmlのタグをすべて取得します。
        /// </summary>
        public IEnumerable<Match> GetTagMatches
        {
            get
            {
                return __tag_str.Matches(_text).Cast<Match>();
            }
        }
        /// <summary>
        /// Htmlのタグをすべて取得します。
        /// </summary>
        public IEnumerable<HtmlText> GetTags
        {
            get
            {
                var result = GetTagMatches.Select(m =>
                    {
                        var end = "</" + m.Groups[1].Value + ">";
                        var lastIndex = _text.IndexOf(end, m.Index + m.Length, StringComparison.InvariantCultureIgnoreCase);
                        if (lastIndex < 0) return m.Value;
                        var r = _text.Substring(m.Index, lastIndex + end.Length - m.Index);
                        return r;
                    }).Select(s => new HtmlText(s, _path, _encode));
                return result;
            }
        }
        /// <summary>
        /// Htmlのタグの内部をすべて取得します。
        /// </summary>
        public IEnumerable<HtmlText> GetTagInners
        {
            get
            {
                var result = GetTagMatches.Select(m =>
                    {
                        var end = "</" + m.Groups[1].Value + ">";
                        var lastIndex = _text.IndexOf(end, m.Index + m.Length, StringComparison.InvariantCultureIgnoreCase);
                        if (lastIndex < 0) return m.Value;
                        var r = _text.Substring(m.Index + m.Length, lastIndex - (m.Index + m.Length));
                        return r;
                    }).Select(s => new HtmlText(s, _path, _encode));
                return result;
            }
        }
        /// <summary>
        /// Htmlの開始タグをすべて取得します。
        /// </summary>
        public IEnumerable<String> GetTagHeaders
        {
            get
            {
                var result = GetTagMatches.Select(m => m.Value);
                return result;
            }
        }
        /// <summary>
        /// タグにあるパスから有効なパスを取得します。
        /// </summary>
        /// <param name="headerCheck">header属性のentryの対処を行います。</param>
        /// <returns>パスの列。</returns>
        public IEnumerable<Uri> GetLinks(Predicate<String, Uri> headerCheck = null)
        {
            var result = GetLinks(headerCheck, "href");
            return result;
        }
        /// <summary>
        /// タグにあるパスから有効なパスを取得します。attribute属性が’src’の奴
        /// </summary>
        /// <param name="headerCheck">header属性のentryの対処を行います。</param>
        /// <returns>パスの列。</returns>
        public IEnumerable<Uri> GetImageLinks(Predicate<String, Uri> headerCheck = null)
        {
            var result = GetLinks(headerCheck, "src");
            return result;
        }
        private IEnumerable<Uri> GetLinks(Predicate<String, Uri> headerCheck, String str)
        {
            headerCheck = headerCheck ?? ((hh, u)=>true);
            var result =
                GetTagHeaders
                .Select(h =>
               {
                   var ms = h.AllMatchOf(str + @" *= *""([^\""]+)""");
                   var m = ms.FirstOrDefault();
                   if (m == null) return null;
                   var path = Path.MakeRelativePath(m.Groups[1].Value);
                   if (path == null || !headerCheck(h, path)) return null;
                   return path.AbsoluteUri;
               }).Where(p => p != null).ToArray().Distinct()

               .Select(p => Path.MakeRelativePath(p));
            return result;
        }
        /// <summary>
        /// 現在のインスタンスを表す文字列を返します。
        /// </summary>
        public override String ToString()
        {
            return Title;
        }
    }
}
