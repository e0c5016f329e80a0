using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.Net
{
    /// <summary>
    /// ウェブページの操作を表します。
    /// </summary>
    public static class WebPageExtensions
    {
        /// <summary>
        /// 比較を行います。
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB) { return Object.Equals(objA, objB); }
        /// <summary>
        /// 参照等価性による比較 を行います。
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB) { return Object.ReferenceEquals(objA, objB); }
        internal static IEqualityComparer<Uri> __comparer = ValueComparers.Comparer((Expression<Comparison<Uri>>)null, Compare).ToEquality();
        /// <summary>
        /// ウェブページから指定した深さまでリンクを取得します。
        /// </summary>
        /// <param name="input">ウェブページを指定します。</param>
        /// <param name="level">検索する深さを指定します。</param>
        /// <param name="headerCheck">ヘッダーチェックを行います。</param>
        public static IEnumerable<Uri> GetLinks(this HtmlText input, int level, Predicate<String, Uri> headerCheck = null)
        {
            input.NotNull();
            var loc = GetLinks(Enumerable.Empty<Uri>(), input.Path.Cash().Repeat(1), level, headerCheck);
            return loc;
        }
        private static IEnumerable<Uri> GetLinks(IEnumerable<Uri> stack, IEnumerable<Uri> input, int level, Predicate<String, Uri> headerCheck)
        {
            stack = stack.Concat(input);
            if (level <= 0) return stack;

            var result = GetLinks(stack
                , input.SelectMany(url => HtmlText.GetHtml(url.AbsoluteUri).GetLinks(headerCheck)).Distinct(__comparer).Except(stack)
                , level - 1, headerCheck);
            return result;
        }
        private static int Compare(Uri x, Uri y)
        {
            return x.AbsolutePath == y.AbsolutePath ? 0 : x.AbsolutePath.GetHashCode() - y.AbsolutePath.GetHashCode();

        }
        /// <summary>
        /// 二つのURIの相対パスを解決します。
        /// </summary>
        /// <param name="uri">解決のためのURIを指定します。</param>
        /// <param name="path">もう一つのパスを指定します。</param>
        /// <returns>解決されたURI。</returns>
        public static Uri MakeRelativePath(this Uri uri, String path)
        {
            uri.NotNull();
            path.ArgumentNotNull();
            if (path.StartsWith("//")) path = uri.Scheme + ":" + path;
            else if (path.StartsWith("/")) path = uri.GetLeftPart(UriPartial.Authority) + path;
            else if (!path.MatchOf("^[a-zA-Z][a-zA-Z0-9+.-]*:").Success)
            {
                var noFileName = uri.GetLeftPart(UriPartial.Path);
                noFileName = noFileName.Substring(0, noFileName.LastIndexOf('/'));
                path = noFileName + "/" + path.TrimStart('/');
                path = path.Replace("../", "::");
                path = path.Replace("./", "");
                for (var before = 0; path.Length != before; path = path.ReplaceByRegexWithoutTags("[^/]+/::", "")) before = path.Length;
            }
            return path.ToUri();
        }
        /// <summary>
        /// 文字列に対して、Uriに変換します。
        /// </summary>
        /// <param name="path">対象文字列を指定します。</param>
        /// <returns>変換後。</returns>
        public static Uri ToUri(this String path)
        {
            try
            {
                return new Uri(path);
            }
            catch (Exception ex) { Checker.Inform(ex); }
            return null;
        }
        private static readonly IDictionary<String, String> __hc_list = typeof(HtmlChar).GetEnumValues().Cast<HtmlChar>()
            .Where(hc => hc != HtmlChar.amp && hc != HtmlChar.nbsp)
            .ZipKey(hc => "&" + hc.ToString().Replace("_", "") + ";")
            .SelectValues(hc => new String(TypeInference.Array(hc.ToChar())))
            .ToDictionary();

        /// <summary>
        /// 文字列に対して、HTML表記から通常表記に変換します。
        /// </summary>
        public static String RepalceFromHtml(this String s)
        {
            foreach (var item in __hc_list)
            {
                s = s.Replace(item.Key, item.Value);
            }
            s = s.Replace("&nbsp;", " ");
            s = s.Replace("&amp;", "&");
            return s;
        }
        /// <summary>
        /// 文字列に対して、HTML表記に変換します。
        /// </summary>
        public static String RepalceToHtml(this String s)
        {
            s = s.Replace("&", "&amp;");
            s = s.Replace(" ", "&nbsp;");
            s = s.Replace("　", "&nbsp;&nbsp;");
            s = s.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
            s = s.Replace("\r", "");
            foreach (var item in __hc_list)
            {
                s = s.Replace(item.Value, item.Key);
            }
            s = s.Replace("\n", "<br>");
            return s;
        }
        /// <summary>
        /// キャラクター参照に対して、文字型に変換します。
        /// </summary>
        public static Char ToChar(this HtmlChar hc)
        {
            return (Char)hc;
        }
    }
}
