/*
 * Keeps text and selection only in memory and serves as the default macro buffer of
 * TextMacroRecorder. Text starts empty and the selection invalid, and null text or an invalid
 * selection leaves the stored values unchanged.
 */
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public class TextEditorCash : TextEditor.Core
    {
        private string _text = "";
        private IndexRange _selection = IndexRange.Invalid;

        public TextEditorCash() { }

        protected override void SetValuesImpl(PelsaVan.Text.StringChangedRanges changedText, IndexRange selection)
        {
            if (changedText != null) { _text = changedText.Text; }
            if (selection.IsValid) { _selection = selection; }
        }

        protected override string GetTextImpl()
        {
            return _text;
        }

        protected override IndexRange GetSelectionImpl()
        {
            return _selection;
        }
    }
}
