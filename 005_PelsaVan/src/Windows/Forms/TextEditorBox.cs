/*
 * Adapts a WinForms TextBoxBase to the editor core: text, length and selection are read straight
 * from the control, and updates are written inside GuiMaker.InvokeFreezing. When setSync is true,
 * edits made in the control are reported through ValuesChanged on a one-millisecond timer tick
 * instead of inside the TextChanged event. The generic subclass only retypes Base to the concrete
 * control type.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Text;
using PelsaVan.ComponentModel;

namespace PelsaVan.Windows.Forms
{
    public abstract class TextEditorBox : TextEditor.Core
    {
        private readonly TextBoxBase _base;
        private readonly string _new_line;

        protected override void SetValuesImpl(StringChangedRanges changedText, IndexRange selection)
        {
            GuiMaker.InvokeFreezing(_base, () =>
            {
                if (changedText != null) { _base.Text = changedText.Text; }
                if (selection.IsValid)
                {
                    // The selection is applied only if IndexRange.FromLength contains it, taking
                    // the length of the text just set, or of the current text when no new text was
                    // given.
                    if (IndexRange.FromLength((changedText != null ? changedText.Text : _base.Text).Length).Contains(selection))
                    {
                        _base.Select(selection.Start, selection.Length);
                    }
                }
            });
        }

        public TextBoxBase Base { get { return _base; } }

        protected TextEditorBox(TextBoxBase @base, bool setSync = true)
        {
            Checker.ArgumentNotNull(@base, 1);
            _base = @base;
            // RichTextBox gets "\n" as its line break, and any other text box gets "\r\n".
            _new_line = _base is RichTextBox ? "\n" : "\r\n";
            if (setSync)
            {
                var timer = new Timer();
                timer.Enabled = false;
                timer.Interval = 1;
                // The tick disables the timer first, so several TextChanged events before it fires
                // produce a single ValuesChanged call.
                timer.Tick += (_, __) =>
                {
                    timer.Enabled = false;
                    ValuesChanged();
                };
                _base.TextChanged += (_, __) =>
                {
                    if (Sync) { timer.Enabled = true; }
                };
            }
        }

        protected sealed override string NewLineImpl()
        {
            return _new_line;
        }

        protected sealed override string GetTextImpl()
        {
            return _base.Text;
        }

        protected sealed override int GetTextLengthImpl()
        {
            return _base.TextLength;
        }

        protected sealed override IndexRange GetSelectionImpl()
        {
            var index = new IndexRange(_base.SelectionStart, _base.SelectionLength);
            return index;
        }

        public override string ToString()
        {
            return _base.ToString();
        }
    }

    public class TextEditorBox<TBase> : TextEditorBox, IComposite<TBase>
        where TBase : TextBoxBase
    {
        public new TBase Base { get { return base.Base as TBase; } }

        public TextEditorBox(TBase @base, bool setSync = true)
            : base(@base, setSync) { }
    }
}
