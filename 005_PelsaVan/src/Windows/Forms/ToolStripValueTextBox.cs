/*
 * Tool-strip text box kept in step with a ValueTextBinder: changes in the binder rewrite the text,
 * each edit is pushed into the binder and read back, and Enter raises CallValidate.
 */
using System;
using System.Windows.Forms;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;

namespace PelsaVan.Windows.Forms
{
    public class ToolStripValueTextBox<T> : ToolStripTextBox
    {
        readonly ValueTextBinder<T> _value;
        public ToolStripValueTextBox(ValueTextBinder<T> valueText)
        {
            Checker.ArgumentNotNull(valueText, 1);
            _value = valueText;
            _value.ValueChanged += 
                () => this.Text = _value.Text;
        }
        public ValueTextBinder<T> Value { get { return _value; } }

        public event Action CallValidate;

        /// <summary>
        /// The constructor only subscribes to changes, so call this to show the binder's current
        /// text.
        /// </summary>
        public void OnLoad()
        {
            Text = _value.Text;
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter)
                if (CallValidate != null)
                    CallValidate();
            base.OnKeyUp(e);
        }
        protected override void OnTextChanged(EventArgs e)
        {
            // Empty text is not pushed, so clearing the box leaves the binder unchanged; the
            // read-back shows the binder's own text and moves the caret to the end.
            if (this.Text.Length != 0)
            {
                _value.Text = this.Text;
                this.Text = _value.Text;
                this.SelectionStart = this.Text.Length;
            }
            base.OnTextChanged(e);
        }
    }
}
