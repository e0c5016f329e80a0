using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// A rich text box that colours its text by search rules. Each rule colours the text or the
    /// background of its matches; later rules paint over earlier ones. Manual ranges (for example
    /// the ranges changed since the last save) are marked on top of the rules.
    /// </summary>
    public class ColoringTextBox : RichTextBox
    {
        /// <summary>
        /// One colouring rule: the matches of Args (or of one of their groups) get Color, as the
        /// text colour when ForText is set, otherwise as the background.
        /// </summary>
        [Serializable]
        public sealed class ColoringArgs
        {
            private StringSearchArgs _args;
            private Color _color;
            private bool _for_text;
            private int _group;
            private string _message;

            public ColoringArgs(StringSearchArgs args, Color color, bool forText, int group)
            {
                _args = args;
                _color = color;
                _for_text = forText;
                _group = group;
            }

            public string Message { get { return _message; } set { _message = value; } }
            public Color Color { get { return _color; } set { _color = value; } }
            public bool ForText { get { return _for_text; } set { _for_text = value; } }
            public StringSearchArgs Args { get { return _args; } set { _args = value; } }

            /// <summary>
            /// Exchanges every setting with the other rule.
            /// </summary>
            public void Swap(ColoringArgs other)
            {
                var temp = (ColoringArgs)other.MemberwiseClone();
                other._args = _args; other._color = _color; other._for_text = _for_text; other._group = _group; other._message = _message;
                _args = temp._args; _color = temp._color; _for_text = temp._for_text; _group = temp._group; _message = temp._message;
            }

            /// <summary>
            /// The copy has its own search arguments, so changing them leaves this rule as it is.
            /// </summary>
            public ColoringArgs Clone()
            {
                var clone = (ColoringArgs)MemberwiseClone();
                if (_args != null) { clone._args = StringSearchArgs.FromPattern(_args.Pattern, _args.Option); }
                return clone;
            }

            /// <summary>
            /// The ranges of the matches (or of the rule's group) in the text. An invalid pattern
            /// colours nothing.
            /// </summary>
            internal IEnumerable<IndexRange> Ranges(string text)
            {
                if (_args == null || !_args.IsValid) { return Enumerable.Empty<IndexRange>(); }
                return _args.Matches(text).Select(match => match.Groups[_group]).Where(g => g.Success && g.Length > 0)
                    .Select(g => new IndexRange(g.Index, g.Length));
            }
        }

        private static readonly Color __manual_color = Color.LightSkyBlue;

        private ColoringArgs[] _arguments = new ColoringArgs[0];
        private IndexRange[] _manual_ranges = new IndexRange[0];
        private bool _can_coloring = true;
        private bool _coloring = false;
        private TextEditor _editor;

        public ColoringTextBox()
        {
            DetectUrls = false;
            HideSelection = false;
        }

        /// <summary>
        /// Whether the rules colour the text. Changing it recolours.
        /// </summary>
        public bool CanColoring
        {
            get { return _can_coloring; }
            set
            {
                _can_coloring = value;
                ResetColor();
            }
        }

        /// <summary>
        /// Whether the manual ranges are marked. The caller recolours after changing it.
        /// </summary>
        public bool ManualyColoring { get; set; }

        /// <summary>
        /// Set when the page has already put its text in, from a file or as a new page.
        /// </summary>
        public bool SkipTextSet { get; set; }

        /// <summary>
        /// The rules in painting order. Null is taken as no rules.
        /// </summary>
        public ColoringArgs[] ColoringArguments
        {
            get { return _arguments; }
            set
            {
                _arguments = value ?? new ColoringArgs[0];
                ResetColor();
            }
        }

        /// <summary>
        /// The background behind the text that no rule colours.
        /// </summary>
        public Color TextAreaBackColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        /// <summary>
        /// Marks the ranges while ManualyColoring is set; ranges outside the text are cut to it.
        /// </summary>
        public void SetManualColoringRange(IEnumerable<IndexRange> ranges)
        {
            _manual_ranges = ranges.ToArray();
            if (ManualyColoring) { ResetColor(); }
        }

        /// <summary>
        /// Paints the whole text again: first the plain colours, then each rule, then the manual
        /// ranges. The selection is kept.
        /// </summary>
        public void ResetColor()
        {
            if (_coloring) { return; }
            _coloring = true;
            var start = SelectionStart;
            var length = SelectionLength;
            try
            {
                this.InvokeFreezing(() =>
                {
                    SelectAll();
                    SelectionColor = ForeColor;
                    SelectionBackColor = TextAreaBackColor;
                    var text = Text;
                    var whole = IndexRange.FromLength(text.Length);
                    if (_can_coloring)
                    {
                        foreach (var arg in _arguments.Where(arg => arg != null))
                        {
                            foreach (var range in arg.Ranges(text)) { Paint(range, arg.Color, arg.ForText); }
                        }
                    }
                    if (ManualyColoring)
                    {
                        foreach (var range in _manual_ranges.Select(range => range.In(whole, true)).Where(range => range.IsValid))
                        {
                            Paint(range, __manual_color, false);
                        }
                    }
                    Select(start, length);
                });
            }
            finally
            {
                _coloring = false;
            }
        }

        private void Paint(IndexRange range, Color color, bool forText)
        {
            Select(range.Start, range.Length);
            if (forText) { SelectionColor = color; }
            else { SelectionBackColor = color; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (_can_coloring || ManualyColoring) { ResetColor(); }
        }

        /// <summary>
        /// The editor over this box; the same one on every call.
        /// </summary>
        public TextEditor GetEditor()
        {
            return _editor ?? (_editor = new TextEditorBox<ColoringTextBox>(this));
        }

        /// <summary>
        /// The number of the line (from 0) as it is shown to the user (from 1).
        /// </summary>
        public string ListItems(int line)
        {
            return (line + 1).ToString();
        }

        /// <summary>
        /// Puts the text in place of the selection.
        /// </summary>
        public void Paste(string text)
        {
            SelectedText = text;
        }
    }
}
