/*
 * A line writer that shows each completed line in a message box, with sub as the caption when one
 * is given.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PelsaVan.IO
{
    [Serializable]
    sealed class TextWriterMessageBox : TextWriterLines
    {
        static TextWriter _item;

        public static TextWriter Item(IWin32Window owner)
        {
            // Without an owner, one shared instance is reused. With an owner, a new writer is
            // created on each call.
            if (owner == null)
            {
                if (_item == null)
                {
                    _item = new TextWriterMessageBox(null);
                }

                return _item;
            }
            else
            {
                return new TextWriterMessageBox(owner);
            }
        }

        readonly IWin32Window _owner;

        TextWriterMessageBox(IWin32Window owner)
        {
            _owner = owner;
        }

        protected override void OutputLine(string main, string sub = null)
        {
            // A null sub uses the text-only overload, so no caption is set.
            if (sub == null)
            {
                MessageBox.Show(_owner, main);
            }
            else
            {
                MessageBox.Show(_owner, main, sub);
            }
        }
    }
}
