/*
 * A line writer that puts each completed line into a WinForms control's Text.
 */
using System;
using System.Windows.Forms;

namespace PelsaVan.IO
{
    sealed class TextWriterControl : TextWriterLines
    {
        readonly Control _control;

        public TextWriterControl(Control control)
        {
            Checker.ArgumentNotNull(control, 1);

            _control = control;
        }

        protected override void OutputLine(string main, string sub = null)
        {
            // Invoke runs the update on the control's UI thread and waits for it to finish.
            _control.Invoke(new Action(delegate
            {
                _control.Text = main + (sub ?? "");
            }));
        }
    }
}
