/*
 * A line writer that sets a tool strip item's Text to each completed line, joining main and sub.
 */
using System.Windows.Forms;

namespace PelsaVan.IO
{
    sealed class TextWriterStripItem : TextWriterLines
    {
        readonly ToolStripItem _strip_item;

        public TextWriterStripItem(ToolStripItem stripItem)
        {
            Checker.ArgumentNotNull(stripItem, 1);

            _strip_item = stripItem;
        }

        protected override void OutputLine(string main, string sub = null)
        {
            // Assigned directly, without the Invoke that TextWriterControl uses.
            _strip_item.Text = main + (sub ?? "");
        }
    }
}
