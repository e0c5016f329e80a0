/*
 * Tests for the HTML and XML helpers. HTML pages are read from temporary files or from a small
 * loopback HTTP server and checked for title, encoding, flattened text, tags and resolved links.
 * Crawling follows links to a set depth, text is escaped to and from HTML, and relative paths
 * resolve against a page. XmlChain documents are built in memory, saved, streamed back from files,
 * edited and compared. Each test gets its own temporary directory through the instance fields and
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using PelsaVan.Net;
using PelsaVan.Xml;
using Xunit;

namespace PelsaVan.Tests
{
    public class WebXmlTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own uniquely named
        /// folder and cannot see another test's files.
        /// </summary>
        readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "WebXmlTests-" + Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Deletes recursively, taking every file a test wrote, including caches and "~" backups.
        /// </summary>
        public void Dispose() { _dir.Delete(true); }

        FileInfo NewFile(string name) => new FileInfo(Path.Combine(_dir.FullName, name));

        /// <summary>
        /// The meta tag names iso-8859-1. The script holds a '&lt;b&gt;' that must not count as a
        /// tag, and the comment must be kept out of Text. The paragraph has runs of spaces and a
        /// &lt;br/&gt;. There are two links, one marked nofollow and one rooted at "/", and one
        /// image with a relative src.
        /// </summary>
        const string Page =
            "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">" +
            "<title>T1</title><script>var x = '<b>';</script></head>\n" +
            "<body><!-- hidden --><p class=\"x\">Caf\u00e9   one<br/>two</p>" +
            "<a href=\"b.html\">B</a> <a href=\"/top/c.html\" rel=\"nofollow\">C</a> <img src=\"img/p.png\"></body></html>";

        /// <summary>Serves the pages on 127.0.0.1 until disposed.</summary>
        sealed class Server : IDisposable
        {
            /// <summary>
            /// Started in the constructor and closed in Dispose. Closing it makes the blocked
            /// GetContext throw, which ends the serving thread.
            /// </summary>
            readonly HttpListener _listener = new HttpListener();
            public readonly string Root;

            public Server(IDictionary<string, string> pages)
            {
                // Binding a TcpListener to port 0 lets the OS pick a free port. It is released at
                // once so the HttpListener can claim the same port as its prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The trailing slash is required in an HttpListener prefix, and tests append page
                // paths directly after it.
                Root = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(Root);
                _listener.Start();
                // A background thread, so a listener still blocked here cannot keep the test
                // process alive. Any exception, including the one from closing, silently ends the
                // loop.
                new Thread(() =>
                {
                    try
                    {
                        // Answers one request at a time until the listener is closed.
                        while (true)
                        {
                            var context = _listener.GetContext();
                            var path = context.Request.Url.AbsolutePath;
                            string page;
                            // Pages are looked up by absolute path, so keys must start with "/". A
                            // path that is not in the dictionary gets an empty body.
                            var data = pages.TryGetValue(path, out page) ? Encoding.UTF8.GetBytes(page) : new byte[0];
                            // TryGetValue leaves page null on a miss, so an unknown path is
                            // answered with 404.
                            context.Response.StatusCode = page == null ? 404 : 200;
                            context.Response.OutputStream.Write(data, 0, data.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { _listener.Close(); }
        }

        /// <summary>
        /// Sorts paths so the assertions do not depend on the order in which links are found or
        /// crawled.
        /// </summary>
        static string[] Names(IEnumerable<Uri> uris) => uris.Select(u => u.AbsolutePath).OrderBy(p => p).ToArray();

        [Fact]
        public void PageFromAFileIsTakenApart()
        {
            var file = NewFile("index.html");
            // Writes Latin-1 bytes, so "é" is a single byte that only decodes correctly if the
            // charset in the meta tag is honoured.
            File.WriteAllBytes(file.FullName, Encoding.GetEncoding("iso-8859-1").GetBytes(Page));
            var html = HtmlText.GetHtml(new Uri(file.FullName).AbsoluteUri);

            Assert.Equal("T1", html.Title);
            Assert.Equal("iso-8859-1", html.Encode.WebName);
            // MetaText keeps the raw markup, comments included, while Text drops it.
            Assert.Contains("<!-- hidden -->", html.MetaText);
            // Scripts, comments and tags go, spaces collapse and <br/> becomes a line break.
            Assert.Equal(" T1 Caf\u00e9 one\r\ntwo B C ", html.Text);
        }

        [Fact]
        public void TagsInnersAndHeaders()
        {
            var file = NewFile("index.html");
            // WriteAllText writes UTF-8 here. Only the tag structure is checked, not decoded text.
            File.WriteAllText(file.FullName, Page);
            var html = HtmlText.GetHtml(new Uri(file.FullName).AbsoluteUri);

            // Tags keep their full markup, so the title tag is matched by its opening text.
            Assert.Equal("<title>T1</title>", html.GetTags.First(t => t.MetaText.StartsWith("<title")).MetaText);
            Assert.Contains(html.GetTagInners, t => t.MetaText == "B");
            Assert.Contains("<p class=\"x\">", html.GetTagHeaders);
            // The image tag is the last tag in the page, since only tags with content, such as the
            // title, are paired with their closing tags.
            Assert.Equal("<img src=\"img/p.png\">", html.GetTags.Last().MetaText);
        }

        [Fact]
        public void LinksOfAFilePageResolveAgainstIt()
        {
            var file = NewFile("index.html");
            File.WriteAllText(file.FullName, Page);
            var html = HtmlText.GetHtml(new Uri(file.FullName).AbsoluteUri);

            // "b.html" resolves next to the page file. "/top/c.html" resolves to the root of the
            // file scheme, not the temp folder.
            Assert.Equal(new[] { new Uri(NewFile("b.html").FullName), new Uri("file:///top/c.html") }, html.GetLinks().ToArray());
            Assert.Equal(new[] { new Uri(NewFile("img/p.png").FullName) }, html.GetImageLinks().ToArray());
            // The filter receives the raw tag text and the resolved URI. Here it keeps only links
            // whose tag lacks rel="nofollow".
            Assert.Equal(new[] { new Uri(NewFile("b.html").FullName) }, html.GetLinks((tag, uri) => !tag.Contains("nofollow")).ToArray());
        }

        [Fact]
        public void ServedPageIsReadAndCached()
        {
            using (var server = new Server(new Dictionary<string, string> { { "/dir/index.html", Page } }))
            {
                var cash = NewFile("cash.html");
                // The second argument names a cache file: the downloaded page is written there
                // unchanged, as the next assertion checks.
                var html = HtmlText.GetHtml(server.Root + "dir/index.html", cash);
                Assert.Equal("T1", html.Title);
                Assert.Equal(Page, File.ReadAllText(cash.FullName));
                // Relative links resolve against "/dir/", while the root-relative one ignores it.
                Assert.Equal(new[] { "/dir/b.html", "/top/c.html" }, Names(html.GetLinks()));
            }
        }

        [Fact]
        public void MissingPageGivesNoData()
        {
            // GetData gives null for a file that does not exist rather than throwing.
            Assert.Null(HtmlText.GetData(new Uri(NewFile("none.html").FullName).AbsoluteUri));
            // GetHtml also accepts a Uri. For a missing page it still returns an object, with
            // empty Title and MetaText.
            var html = HtmlText.GetHtml(new Uri(NewFile("none.html").FullName));
            Assert.Equal(("", ""), (html.Title, html.MetaText));
        }

        [Fact]
        public void LinksAreCrawledToADepth()
        {
            // a.html links back to index.html, and sub/b.html links to a.html, which is already
            // found, so the crawl must not list a page twice. sub/d.html is three hops from index.
            var pages = new Dictionary<string, string>
            {
                { "/index.html", "<a href=\"a.html\">a</a><a href=\"/sub/b.html\">b</a>" },
                { "/a.html", "<a href=\"index.html\">back</a><a href=\"sub/c.html\">c</a>" },
                { "/sub/b.html", "<a href=\"../a.html\">a</a>" },
                { "/sub/c.html", "<a href=\"d.html\">d</a>" },
                { "/sub/d.html", "" },
            };
            using (var server = new Server(pages))
            {
                var index = HtmlText.GetHtml(server.Root + "index.html");
                // Depth 0 yields only the start page itself.
                Assert.Equal(new[] { "/index.html" }, Names(index.GetLinks(0)));
                Assert.Equal(new[] { "/a.html", "/index.html", "/sub/b.html" }, Names(index.GetLinks(1)));
                // Depth 2 adds sub/c.html, found through a.html. sub/d.html would need one more
                // hop.
                Assert.Equal(new[] { "/a.html", "/index.html", "/sub/b.html", "/sub/c.html" }, Names(index.GetLinks(2)));
                // Even at depth 3 the filter rejects every "/sub" link, so only pages outside /sub
                // remain.
                Assert.Equal(new[] { "/a.html", "/index.html" }, Names(index.GetLinks(3, (tag, uri) => !uri.AbsolutePath.StartsWith("/sub"))));
            }
        }

        [Fact]
        public void TextIsEscapedToHtmlAndBack()
        {
            // Spaces become &nbsp;, and &, < and > become their entities. RepalceFromHtml reverses
            // the result exactly.
            Assert.Equal("&lt;a&nbsp;&amp;&nbsp;b&gt;", "<a & b>".RepalceToHtml());
            Assert.Equal("<a & b>", "&lt;a&nbsp;&amp;&nbsp;b&gt;".RepalceFromHtml());
        }

        [Fact]
        public void EscapingRules()
        {
            // A tab becomes four &nbsp;, "\r\n" becomes <br>, and the ideographic space U+3000
            // becomes two &nbsp;.
            Assert.Equal("a&nbsp;&nbsp;&nbsp;&nbsp;b<br>c&nbsp;&nbsp;d", "a\tb\r\nc\u3000d".RepalceToHtml());
            Assert.Equal("&alpha;&int;&copy;&quot;", "\u03b1\u222b\u00a9\"".RepalceToHtml());
            Assert.Equal("\u20ac", "&euro;".RepalceFromHtml());
            Assert.Equal("&euro;", "\u20ac".RepalceToHtml());
            // The "&" of an existing entity is escaped itself, so "&lt;" survives a round trip as
            // literal text instead of turning into "<".
            Assert.Equal("&amp;lt;", "&lt;".RepalceToHtml());
            Assert.Equal("&lt;", "&amp;lt;".RepalceFromHtml());
            Assert.Equal('\u03a9', HtmlChar.Omega.ToChar());
        }

        [Fact]
        public void RelativePathsResolveAgainstThePage()
        {
            var page = new Uri("http://h/dir/sub/page.html?q=1");
            // Relative paths resolve against the page's folder. The query string "?q=1" takes no
            // part.
            Assert.Equal("http://h/dir/sub/img/a.png", page.MakeRelativePath("img/a.png").AbsoluteUri);
            Assert.Equal("http://h/dir/up.html", page.MakeRelativePath("../up.html").AbsoluteUri);
            Assert.Equal("http://h/dir/sub/x.html", page.MakeRelativePath("./x.html").AbsoluteUri);
            Assert.Equal("http://h/img/a.png", page.MakeRelativePath("/img/a.png").AbsoluteUri);
            // A path starting with "//" keeps the page's scheme (http) but takes its own host.
            Assert.Equal("http://cdn.x/y.js", page.MakeRelativePath("//cdn.x/y.js").AbsoluteUri);
            Assert.Equal("https://o/z", page.MakeRelativePath("https://o/z").AbsoluteUri);
            Assert.Equal("file:///srv/a.html", new Uri("file:///srv/b.html").MakeRelativePath("file:///srv/a.html").AbsoluteUri);
            Assert.Equal(new Uri("http://h/a"), "http://h/a".ToUri());
            // ToUri gives null for text that cannot be parsed as a URI.
            Assert.Null("no uri".ToUri());
        }

        /// <summary>
        /// Builds root (attribute v="1") with children a, b (attribute k, child c), d and e (child
        /// f holding "5"). The attribute given a null value is expected to be left out of the
        /// output.
        /// </summary>
        static XmlChain Sample() =>
            XmlChain.NewDocument(Encoding.UTF8)
                .AddNode("root", root => root
                    .AddAttribute("v", "1")
                    .AddAttribute("none", null)
                    .AddNode("a", "A")
                    .AddNode("b", b => b.AddAttributes(new Dictionary<string, string> { { "k", "K" } }).AddNode("c", "C"))
                    .AddNodes(new Dictionary<string, string> { { "d", "D" } })
                    .AddNodes(new Dictionary<string, int> { { "e", 5 } }, (e, n) => e.AddNode("f", n.ToString())));

        /// <summary>
        /// Writes the chain to a string so tests can search the resulting XML text.
        /// </summary>
        static string Written(XmlChain chain)
        {
            var writer = new StringWriter();
            chain.Write(writer);
            return writer.ToString();
        }

        [Fact]
        public void XmlIsBuiltWrittenSavedAndReadBack()
        {
            var doc = Sample();
            // The exact opening tag shows that the "none" attribute, given null, is not written.
            Assert.Contains("<root v=\"1\">", Written(doc));
            Assert.Contains("<b k=\"K\">", Written(doc));
            var file = NewFile("x.xml");
            doc.Save(file);

            var loaded = XmlChain.LoadDocument(file);
            // The loaded chain is read from the file in document order. Depth counts from root at
            // 0.
            var elements = loaded.GetChildNodes().Where(n => n.NodeType == XmlNodeType.Element).Select(n => n.Name + n.Depth);
            Assert.Equal(new[] { "root0", "a1", "b1", "c2", "d1", "e1", "f2" }, elements);
            // ValueAs finds the named element anywhere below and converts its text to the type of
            // the default. For example, "5" in f becomes the int 5.
            Assert.Equal("C", loaded.ValueAs("c", ""));
            Assert.Equal(5, loaded.ValueAs("f", 0));
            Assert.Equal("1", loaded.GetChildNodes().First(n => n.Name == "root").GetAttribute("v"));
            // On b, ValueAs("k") finds the attribute value, so attributes are searched by name
            // too.
            Assert.Equal("K", loaded.GetChildNodes().First(n => n.Name == "b").ValueAs("k", ""));
            // ChildrenAs follows the name path root, then b, and yields b's children.
            Assert.Equal(new[] { "c" }, loaded.ChildrenAs("root", "b").Where(n => n.NodeType == XmlNodeType.Element).Select(n => n.Name));
        }

        [Fact]
        public void ChildrenReadAheadKeepTheStreamWhole()
        {
            var file = NewFile("x.xml");
            Sample().Save(file);
            var loaded = XmlChain.LoadDocument(file);
            // Reference sequence from a plain, uninterrupted enumeration of the streamed document.
            var plain = loaded.GetChildNodes().Select(n => n.NodeType + n.Name + n.Value).ToArray();

            var seen = new List<string>();
            foreach (var node in loaded.GetChildNodes())
            {
                seen.Add(node.NodeType + node.Name + node.Value);
                // Reading b's children in the middle of the outer loop must not move the outer
                // enumeration. The final assertion checks nothing was skipped or repeated. The
                // expected "c", "C", "c" are start tag, text and end tag, since end elements are
                // listed as nodes too.
                if (node.Name == "b" && node.NodeType == XmlNodeType.Element)
                    Assert.Equal(new[] { "c", "C", "c" }, node.GetChildNodes().Where(n => n.NodeType != XmlNodeType.Whitespace).Select(n => n.Name == "" ? n.Value : n.Name));
            }
            Assert.Equal(plain, seen);
        }

        [Fact]
        public void ChildrenOfAPassedNodeAreFoundAgain()
        {
            var file = NewFile("x.xml");
            Sample().Save(file);
            // ToList runs the stream to its end before b's children are asked for, so they must be
            // found again after the reader has passed them.
            var b = XmlChain.LoadDocument(file).GetChildNodes().ToList().First(n => n.Name == "b");
            Assert.Equal(new[] { "c", "C", "c" }, b.GetChildNodes().Where(n => n.NodeType != XmlNodeType.Whitespace).Select(n => n.Name == "" ? n.Value : n.Name));
        }

        [Fact]
        public void LoadedDocumentCanBeEdited()
        {
            var file = NewFile("x.xml");
            Sample().Save(file);
            var loaded = XmlChain.LoadDocument(file);
            // Nodes of a streamed document accept edits. Written output must include both the new
            // attribute and the new element.
            loaded.GetChildNodes().First(n => n.Name == "c").AddAttribute("n", "2");
            loaded.GetChildNodes().First(n => n.Name == "root").AddNode("g", "G");
            var text = Written(loaded);
            Assert.Contains("<c n=\"2\">C</c>", text);
            Assert.Contains("<g>G</g>", text);
        }

        [Fact]
        public void ReadDocumentIsSavedOverItsFile()
        {
            var file = NewFile("x.xml");
            Sample().Save(file);
            var loaded = XmlChain.LoadDocument(file);
            var c = loaded.GetChildNodes().ToList().First(n => n.Name == "c");
            // Opening with FileShare.None throws if the earlier load still holds the file, so this
            // proves the file is free before saving over it.
            using (File.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            c.AddAttribute("n", "2");
            loaded.Save(file);
            Assert.Contains("<c n=\"2\">C</c>", File.ReadAllText(file.FullName));
            // Saving over an existing file first moves its previous content to a "~"-prefixed
            // copy, which still has c without the attribute.
            Assert.Contains("<c>C</c>", File.ReadAllText(NewFile("~x.xml").FullName));
        }

        [Fact]
        public void InMemoryAndStreamedChainsAgree()
        {
            var file = NewFile("x.xml");
            var doc = Sample();
            doc.Save(file);
            var loaded = XmlChain.LoadDocument(file);
            // Whitespace nodes are ignored because an in-memory document and one read from a file
            // differ in them.
            Func<IEnumerable<XmlChain>, string[]> shape = nodes => nodes
                .Where(n => n.NodeType != XmlNodeType.Whitespace)
                .Select(n => n.NodeType + ":" + n.Name + ":" + n.Value + ":" + n.Depth).ToArray();

            Assert.Equal(shape(loaded.GetChildNodes()), shape(doc.GetChildNodes()));
            Assert.Equal("A", doc.ValueAs("a", ""));
            Assert.Equal(shape(loaded.ChildrenAs("root", "e")), shape(doc.ChildrenAs("root", "e")));
            var c = doc.GetChildNodes().First(n => n.Name == "c");
            // Parents go from the nearest ancestor outward.
            Assert.Equal(new[] { "b", "root" }, c.Parents.Select(p => p.Name));
            // Equality holds between chains from different sources when they describe the same
            // node.
            Assert.True(c.Equals(loaded.GetChildNodes().First(n => n.Name == "c")));
        }

        [Fact]
        public void NodeHelpers()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<root v=\"7\"><a>A-text</a><n>12</n><v>8</v></root>");
            var root = doc.DocumentElement;
            // Children lists direct child nodes only. On a null node it yields an empty sequence
            // instead of throwing.
            Assert.Equal(new[] { "a", "n", "v" }, root.Children().Select(n => n.Name));
            Assert.Empty(((XmlNode)null).Children());
            Assert.Equal("A-text", root.ChildAs("a").InnerText);
            Assert.Null(root.ChildAs("z"));
            Assert.Equal(12, root.ValueAs("n", 0));
            Assert.Equal(8, root.ValueAs("v", 0));
            Assert.Equal("none", root.ValueAs("z", "none"));
            // ParentNodes starts at the node itself (the text node "#text") and climbs to the
            // document node.
            Assert.Equal(new[] { "#text", "a", "root", "#document" }, root.FirstChild.FirstChild.ParentNodes().Select(n => n.Name));
            // An XmlNode, and below an XmlDocument, convert implicitly to XmlChain.
            XmlChain chain = root;
            Assert.Equal("A-text", chain.ValueAs("a", ""));

            // A self-closing element holds no text, read from memory or from a file; any chain hashes.
            var empty = new XmlDocument();
            empty.LoadXml("<r><e/><n>12</n></r>");
            XmlChain inMemory = empty;
            // <e/> has no text, so the default 5 is returned both in memory and after a file round
            // trip.
            Assert.Equal(5, inMemory.ValueAs("e", 5));
            var file = NewFile("e.xml");
            empty.Save(file.FullName);
            Assert.Equal(5, XmlChain.LoadDocument(file).ValueAs("e", 5));
            // Putting every chain into a HashSet needs working hash codes. The six entries come
            // out distinct.
            Assert.Equal(6, new HashSet<XmlChain>(inMemory.GetChildNodes()).Count);
        }
    }
}
