namespace PelsaVan.CodeToHtml
{
    /// <summary>
    /// 折りたたみのスクリプトです。
    /// 「- &lt;!-- collapseN --&gt;」の印を押すと、その直後から始まる class="collapseN" の範囲を(行番号の列もコードの列も)隠し、印を「+」にします。もう一度押すと戻します。
    /// </summary>
    public static class CollapceJavaScript
    {
        public const string Code = @"
function collapseToggle(mark, name) {
    var fold = mark.firstChild.data.charAt(0) == '-';
    var spans = document.getElementsByClassName(name);
    for (var i = 0; i < spans.length; i++) {
        spans[i].style.display = fold ? 'none' : '';
    }
    mark.firstChild.data = fold ? '+ ' : '- ';
}
window.addEventListener('load', function () {
    var marks = document.getElementsByTagName('code');
    for (var i = 0; i < marks.length; i++) {
        var mark = marks[i];
        var comment = mark.lastChild;
        var next = mark.nextSibling;
        if (!comment || comment.nodeType != 8 || !next || next.className != comment.data.trim()) {
            continue;
        }
        mark.style.cursor = 'pointer';
        mark.onclick = function () { collapseToggle(this, this.lastChild.data.trim()); };
    }
});
";
    }
}
