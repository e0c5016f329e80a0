/*
 * A single shared line writer that shows each completed line in the console window title.
 */
using System;
using System.IO;

namespace PelsaVan.IO
{
    sealed class TextWriterConsoleText : TextWriterLines
    {
        static TextWriter _item;

        public static TextWriter Item
        {
            get
            {
                if (_item == null)
                {
                    // Created on first access and then reused, so all callers share the same line
                    // buffer.
                    _item = new TextWriterConsoleText();
                }

                return _item;
            }
        }

        TextWriterConsoleText()
        {
        }

        protected override void OutputLine(string main, string sub = null)
        {
            Console.Title = main + (sub ?? "");
        }
    }
}
