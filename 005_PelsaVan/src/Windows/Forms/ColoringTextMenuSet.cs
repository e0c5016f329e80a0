/*
 * Wraps a ColoringTextBox page with file binders, an undo/redo history, a search/replace dialog, a
 * macro recorder, line-wise cut and paste commands and display settings. Every edit goes through
 * the macro recorder; its TextChanged event feeds the history. The history calls
 * HistoryStateUpdate on each change, which enables Undo and Redo, flags the page as modified
 * relative to the checkpoint and can highlight the ranges changed since then. Importing text
 * clears the history and sets a checkpoint, and exporting sets one. A nested subclass edits the
 * recorder's macro in a second page and can save or load it as C# code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PelsaVan.Collections;
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    public class ColoringTextMenuSet : MenuSetWithData<ColoringTextBox>
    {
        #region binder

        /// <summary>
        /// Builds one text binder per encoding yielded by TextEncorders.Universal combined with
        /// TextEncorders.Default, each with no extension. It adds a "txt" binder in the default
        /// encoding and an "rtf" binder. The rtf import lambda returns false, and of its two extra
        /// predicates the first is constant false and the second follows Content.CanColoring.
        /// </summary>
        protected override IEnumerable<IOBinder> CreateBinders()
        {
            IEnumerable<IOBinder> binders =
                TextEncorders.Universal.ConcatInFirst(TextEncorders.Default)
                    .Select(encode =>
                        Files.Text(encode, null, "Text (" + TextEncorders.Name(encode) + ")").Base.Bind<string>(
                            _ => ImportText(_),
                            ExportText))
                    .ConcatInFirst(
                        Files.Text(TextEncorders.Default, "txt", "Text (" + TextEncorders.Name(TextEncorders.Default) + ")").Base.Bind(
                            _ => ImportText(_),
                            ExportText),
                        Files.Text(Encoding.UTF8, "rtf", "Rich Text").Base.Bind(
                            _ => false,
                            ExportRtf,
                            () => false,
                            () => Content.CanColoring));
            return binders;
        }

        private string ExportText()
        {
            // Reads through the macro recorder, which is what Editor returns.
            string text = this.Editor.Text;
            // Marks the saved state as the checkpoint, so HistoryStateUpdate clears the page's
            // modified flag through IsCheckPoint.
            _history.SetCheckPoint();
            return text;
        }

        private string ExportRtf()
        {
            string text = this.Content.Rtf;
            _history.SetCheckPoint();
            return text;
        }

        protected bool ImportText(string data)
        {
            // IndexRange.Invalid is passed because there is no selection to restore in freshly
            // loaded text.
            this.Editor.SetTextAndSelection(data, IndexRange.Invalid);
            // Clearing before the checkpoint keeps Undo from returning to the text that was there
            // before the load; the method always reports success.
            _history.ResetHistory();
            _history.SetCheckPoint();
            return true;
        }

        #endregion binder

        #region initializer

        /// <summary>
        /// The order matters here: the history must exist before the undo and redo handlers and the
        /// recorder's TextChanged handler use it. The dialog must exist before the recorder is
        /// taken from its ReplaceBox. When reset is true, the page opens an empty document once it
        /// has loaded.
        /// </summary>
        protected ColoringTextMenuSet(PageInfo page, bool reset = false)
            : base(page)
        {
            this._history = new ColoringTextHistory(this);
            this._undo.Click += (__, _) => this._history.Undo();
            this._redo.Click += (__, _) => this._history.Redo();
            // StrictEachLineSearch and MakeLineTags are virtual, so a subclass's overrides run
            // here, during base construction.
            this._replace_dialog = StringReplaceBox.Dialog(this.StrictEachLineSearch, this.MakeLineTags());
            this._macro_recorder = this._replace_dialog
                .ReplaceBox
                .SetEditor(
                    this.MakeCoreEditor(),
                    (s, r) =>
                    {
                        // When the dialog's search arguments already match Found's pattern and
                        // option, nothing is copied. Otherwise they are copied into Found, and the
                        // coloring is reset only when the second argument is null.
                        if (this.Found.Args.Pattern == s.Pattern && this.Found.Args.Option == s.Option) return;
                        this.Found.Args.CopyFrom(s);
                        if (r == null) this.Content.ResetColor();
                    },
                    this._macro_record);
            // Every text change from the recorder becomes a history record, which MakeState turns
            // into a TextChanged state.
            this._macro_recorder.TextChanged += (info, _) => this._history.RecordChanged(info);
            this.SettingMacroEditor();
            this._replace_dialog.ReplaceBox.SearchBox.SetArguments(this.Found.Args);
            if (reset)
                this.PageInfo.Loaded += () =>
                {
                    this.Open((object)"");
                    this.Content.ResetColor();
                };
        }

        public static TabForm.IContentsFactory PageFactory()
        {
            return TabForm.PageFactory("Text",
                (pageInfo, arg) =>
                {
                    var set = new ColoringTextMenuSet(pageInfo, false);
                    // Whatever Open returns becomes SkipTextSet on the new content.
                    set.Content.SkipTextSet = set.Open(arg);
                    return set;
                }, true);
        }

        #endregion

        #region override

        protected override void SettingExporting()
        {
            base.SettingExporting();
            // Saves the current coloring arguments to the initializer file named after the
            // ColoringArgs type, overwriting any existing file.
            Files.SerialXml<ColoringTextBox.ColoringArgs[]>("Serialized Object Xml File")
                .Save(Files.InitializerFile(typeof(ColoringTextBox.ColoringArgs).Name),
                    Content.ColoringArguments,
                    FileOpenOptions.Override);
            StaticSerializableResource<ReplaceInterface>.Export();
        }

        protected override void SettingImported()
        {
            // The current array is passed as the second argument to Load alongside the file.
            Content.ColoringArguments =
                Files.SerialXml<ColoringTextBox.ColoringArgs[]>("Serialized Object Xml File")
                .Load(Files.InitializerFile(typeof(ColoringTextBox.ColoringArgs).Name), Content.ColoringArguments);
            // Reading Found has a side effect: if no entry carries the search marker, it creates
            // or relabels one.
            Console.WriteLine(this.Found.Color);
            base.SettingImported();
        }

        #endregion override

        /// <summary>
        /// Marks the coloring entry that Found treats as the live search-pattern highlight.
        /// </summary>
        private const string __found_message = "SEARCH PATTERN";
        /// <summary>
        /// Passed as the second MenuStripItem argument for every Edit menu entry; the display
        /// entries further down use 32 instead.
        /// </summary>
        protected const int indexEdit = 16;
        private const int indexMacro = 123;

        /// <summary>
        /// Returns the first coloring entry tagged with the marker. If none is tagged and the list
        /// is empty, a yellow \w+ entry is created first. In either case the last entry is then
        /// tagged. For example, with untagged entries [A, B], B is relabelled and returned, and A
        /// is left unchanged.
        /// </summary>
        public ColoringTextBox.ColoringArgs Found
        {
            get
            {
                var args = this.Content.ColoringArguments.Where(arg => arg.Message == __found_message).FirstOrDefault();
                if (args == null)
                {
                    if (this.Content.ColoringArguments.Length == 0)
                        this.Content.ColoringArguments = new[]
                            {
                                GuiMaker.ColoringArgs(StringSearchArgs.FromPattern(@"\w+", StringSearchOptions.UseJapanses),
                                Color.Yellow, false)
                            };
                    args = this.Content.ColoringArguments.LastOrDefault();
                    args.Message = __found_message;
                }

                return args;
            }
        }

        /// <summary>
        /// All text reads and writes in this class go through the recorder rather than the raw
        /// editor from MakeCoreEditor, so edits reach the history.
        /// </summary>
        public TextMacroRecorder Editor => this._macro_recorder;

        protected virtual TextEditor MakeCoreEditor() => this.Content.GetEditor();

        protected virtual bool StrictEachLineSearch => false;

        /// <summary>
        /// A counter shared by the number-insertion commands and exposed as the Integer menu item;
        /// it keeps its value between insertions.
        /// </summary>
        private readonly ValueTextBinderInt _integer = new ValueTextBinderInt();

        protected virtual KeyValuePair<string, Func<int, string>>[] MakeLineTags()
        {
            var factory = TypeInference<int>.Factory;
            // Builds a single tag keyed "LineNumber" from a function over Content.ListItems,
            // wrapped with TypeInference.Cash.
            return TypeInference.Array(new[] { TypeInference.Cash(factory.Func<string>(this.Content.ListItems)).WithKey("LineNumber") });
        }

        #region history

        /// <summary>
        /// The Click handlers are wired in the constructor, and HistoryStateUpdate sets the Enabled
        /// flags.
        /// </summary>
        private readonly ToolStripMenuItem _undo = new ToolStripMenuItem { };
        private readonly ToolStripMenuItem _redo = new ToolStripMenuItem { };

        [MenuStripItem(1, indexEdit, "Edit", -1, -1, Shortcut = Keys.Control | Keys.Z)]
        public ToolStripMenuItem Undo { get { return this._undo; } }

        [MenuStripItem(2, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.Y)]
        public ToolStripMenuItem Redo { get { return this._redo; } }

        private readonly ColoringTextHistory _history;

        /// <summary>
        /// Turns each recorded argument into one of three state kinds: coloring toggles,
        /// incremental text changes, or full text snapshots. It also caches, per TextChanged state,
        /// the combined change between that state and the checkpoint.
        /// </summary>
        private sealed class ColoringTextHistory : ApplicationHistory
        {
            #region ColoringState

            /// <summary>
            /// Captures the Coloring value at record time, which is after the toggle has been
            /// applied. Apply restores that value and Undo sets its negation. For example,
            /// switching coloring on records true, so Undo turns it off.
            /// </summary>
            private sealed class ColoringState : State.Change
            {
                private readonly ColoringTextMenuSet _owner;
                private readonly bool _can_coloring;

                public ColoringState(ColoringTextMenuSet owner)
                {
                    this._owner = owner;
                    this._can_coloring = owner.Coloring;
                }

                public sealed override void Undo()
                {
                    this._owner.Coloring = !this._can_coloring;
                }

                public sealed override void Apply()
                {
                    this._owner.Coloring = this._can_coloring;
                }
            }

            #endregion

            #region TextState

            /// <summary>
            /// A full snapshot of text and selection, made for any record that is neither the
            /// coloring marker nor a StringChangedRanges.
            /// </summary>
            sealed class TextState : State.Result
            {
                private readonly ColoringTextMenuSet _owner;
                private readonly string _text;
                private readonly IndexRange _selection;

                public TextState(ColoringTextMenuSet owner)
                {
                    this._owner = owner;
                    this._text = owner.Editor.Text;
                    this._selection = owner.Editor.Selection;
                }

                public sealed override void Apply()
                {
                    this._owner.Editor.SetTextAndSelection(this._text, this._selection);
                }
            }

            #endregion

            #region TextChanged

            /// <summary>
            /// One edit, stored as ranges from Origin to Text, together with the selection at
            /// record time. CombinedFromCheckPoint holds this edit merged with every TextChanged
            /// edit back to the checkpoint; null means not yet computed.
            /// </summary>
            class TextChanged : State.Result
            {
                private readonly ColoringTextMenuSet _owner;
                private readonly StringChangedRanges _ranges;
                private readonly IndexRange _selection;

                public StringChangedRanges CombinedFromCheckPoint { get; set; }

                public StringChangedRanges Ranges
                {
                    get { return this._ranges; }
                }

                public TextChanged(ColoringTextMenuSet owner, StringChangedRanges ranges)
                    : this(owner, ranges, owner.Editor.Selection)
                {
                }

                private TextChanged(ColoringTextMenuSet owner, StringChangedRanges ranges, IndexRange selection)
                {
                    this._owner = owner;
                    this._ranges = ranges;
                    this._selection = selection;
                    this.CombinedFromCheckPoint = null;
                }

                /// <summary>
                /// Merges consecutive edits into a single undo step, or returns null to keep them
                /// separate. An empty edit yields to the other one. Merging needs both edits to
                /// have exactly one range, with this edit's result text equal to the next edit's
                /// origin. Either both are insertions where the next one starts at the end (Next)
                /// of this insertion and adds at most 2 characters, or both are deletions that meet
                /// at the same position.
                /// </summary>
                public sealed override State TryToCombine(State next)
                {
                    if (this._ranges.Ranges.Count == 0) return next;
                    var n = next as TextChanged;
                    if (n != null)
                    {
                        if (n._ranges.Ranges.Count == 0) return this;
                        if (this._ranges.Text == n._ranges.Origin)
                        {
                            if (this._ranges.Ranges.Count == 1
                                && n._ranges.Ranges.Count == 1)
                            {
                                StringChangedRanges.ChangedRange c1 = this._ranges.Ranges[0],
                                    c2 = n._ranges.Ranges[0];

                                //add order
                                if (c1.InOrigin.Length == 0
                                    && c1.InResult.Next == c2.InOrigin.Start
                                    && c2.InOrigin.Length == 0
                                    && c2.InResult.Length <= 2)
                                    return new TextChanged(this._owner, (this._ranges.Combine(n._ranges)), this._selection);

                                //remove order
                                if (c1.InResult.Length == 0
                                    && c2.InResult.Length == 0
                                    && ((c1.InResult.Next == c2.InOrigin.Start)
                                    || (c1.InResult.Start == c2.InOrigin.Next)))
                                    return new TextChanged(this._owner, (this._ranges.Combine(n._ranges)), this._selection);
                            }
                        }
                    }
                    // The merged state keeps the first edit's selection, so undoing it restores
                    // the caret to where it was before the whole run.
                    return null;
                }

                public sealed override void Apply()
                {
                    // Restores the text after this edit, with the selection captured when the edit
                    // was recorded.
                    this._owner.Editor.SetTextAndSelection(this._ranges.Text, this._selection);
                }
            }

            #endregion

            private const string __coloring = "COLORING";

            private readonly ColoringTextMenuSet _owner;

            public ColoringTextHistory(ColoringTextMenuSet owner)
            {
                this._owner = owner;
            }

            protected override void OnCheckPointChanged()
            {
                // Cached combinations are relative to the old checkpoint, so all of them are
                // dropped before the UI is refreshed.
                foreach (TextChanged state in this.AllStates().Select(state => state as TextChanged).Where(state => state != null))
                {
                    state.CombinedFromCheckPoint = null;
                }
                this.OnStateChanged();
            }

            protected override void OnStateChanged()
            {
                this._owner.HistoryStateUpdate();
            }

            public void RecordColoring()
            {
                this.Record(__coloring);
            }

            public void RecordChanged(StringChangedRanges args)
            {
                this.Record(args);
            }

            protected sealed override State MakeState(object arg)
            {
                // This is a string equality check, so the coloring marker maps to a ColoringState
                // while other strings fall through to a TextState.
                if (arg as string == __coloring)
                    return new ColoringState(this._owner);
                var a = arg as StringChangedRanges;
                if (a != null)
                    return new TextChanged(this._owner, a);
                return new TextState(this._owner);
            }

            /// <summary>
            /// Returns positions in the currently shown text that differ from the checkpoint text,
            /// for highlighting. It walks from the present toward the checkpoint, pushing
            /// TextChanged states until it meets a non-TextChanged state or one whose combination
            /// is already cached. It then folds the cached value back toward the present, storing
            /// each intermediate combination so later calls stop early.
            /// </summary>
            public IEnumerable<IndexRange> ChangedRanges()
            {
                // When the checkpoint lies ahead (after undoing past it), the chain runs from the
                // current text forward to the checkpoint. The first element CurrentToCheckPoint
                // yields is skipped here.
                if (this.CheckPointIsNext)
                {
                    var next = this.Next as TextChanged;
                    if (next == null) return Enumerable.Empty<IndexRange>();
                    if (next.CombinedFromCheckPoint == null)
                    {
                        var queue = StaticContainer<Stack<TextChanged>>.Take();
                        queue.Clear();
                        foreach (TextChanged state in this.CurrentToCheckPoint().Skip(1).Select(state => state as TextChanged).TakeWhile(state => state != null))
                        {
                            queue.Push(state);
                            if (state.CombinedFromCheckPoint != null) break;
                        }
                        // The top of the stack is the state farthest from the present, or the
                        // cached one the walk stopped at; an uncached top is seeded with its own
                        // ranges.
                        if (queue.Peek().CombinedFromCheckPoint == null) queue.Peek().CombinedFromCheckPoint = queue.Peek().Ranges;
                        while (queue.Count >= 2)
                        {
                            var c = queue.Pop();
                            var s = queue.Peek();
                            // Moving forward, this state's ranges come first and the farther
                            // combination follows, so the combined origin is the current text.
                            s.CombinedFromCheckPoint = s.Ranges.Combine(c.CombinedFromCheckPoint);
                        }
                        StaticContainer<Stack<TextChanged>>.Return(queue);
                    }
                    // InOrigin positions are used because the combined origin is the text now
                    // shown.
                    return next.CombinedFromCheckPoint.Ranges.Select(range => range.InOrigin);
                }
                else
                {
                    var current = this.Current as TextChanged;
                    if (current == null) return Enumerable.Empty<IndexRange>();
                    if (current.CombinedFromCheckPoint == null)
                    {
                        var queue = StaticContainer<Stack<TextChanged>>.Take();
                        queue.Clear();
                        foreach (TextChanged state in this.CurrentToCheckPoint().Select(state => state as TextChanged).TakeWhile(state => state != null))
                        {
                            queue.Push(state);
                            if (state.CombinedFromCheckPoint != null) break;
                        }
                        if (queue.Peek().CombinedFromCheckPoint == null) queue.Peek().CombinedFromCheckPoint = queue.Peek().Ranges;
                        while (queue.Count >= 2)
                        {
                            var c = queue.Pop();
                            var s = queue.Peek();
                            // Moving backward, the combination from the checkpoint comes first and
                            // this state's ranges follow, so the combined result is the current
                            // text.
                            s.CombinedFromCheckPoint = c.CombinedFromCheckPoint.Combine(s.Ranges);
                        }
                        StaticContainer<Stack<TextChanged>>.Return(queue);
                    }
                    // InResult positions are used because the combined result is the text now
                    // shown.
                    return current.CombinedFromCheckPoint.Ranges.Select(range => range.InResult);
                }
            }
        }

        #endregion

        #region functionality

        #region Cut Paste With LineTags

        [MenuStripItem(65, indexEdit, "Edit", -1, -1, Shortcut = Keys.Control | Keys.X), ContextStripItem(1, 0)]
        public void Cut() { this.Content.Cut(); }

        [MenuStripItem(66, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.C), ContextStripItem(2, 0)]
        public void Copy() { this.Content.Copy(); }

        [MenuStripItem(67, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.V), ContextStripItem(3, 0)]
        public void Paste() { this.Content.Paste(); }

        #endregion

        #region ReplaceWindow

        [MenuStripItem(129, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.F)]
        public void Search() { this.ShowReplaceDialog(false); }

        [MenuStripItem(130, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.H)]
        public void Replace() { this.ShowReplaceDialog(true); }

        [MenuStripItem(131, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.Shift | Keys.H)]
        public Form ReplaceDialog => this._replace_dialog;

        private readonly StringReplaceBox.EditDialog _replace_dialog;

        /// <summary>
        /// When the argument is true, the selected text becomes the search pattern; otherwise the
        /// dialog is loaded with Found's arguments. Search passes false and Replace passes true.
        /// The dialog is shown modeless and then focused.
        /// </summary>
        private void ShowReplaceDialog(bool search)
        {
            string s = this.Editor.SelectedText;
            if (search) this._replace_dialog.ReplaceBox.SearchBox.SetPattern(s);
            else this._replace_dialog.ReplaceBox.SearchBox.SetArguments(this.Found.Args);
            this._replace_dialog.Show();
            this._replace_dialog.Focus();
        }

        #endregion

        #region Macro

        [MenuStripItem(193, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.Shift | Keys.X)]
        public void CutHead()
        {
            // Per line, group 2 is the first character and group 3 the rest, group 4 a
            // single-character line, and the empty alternative an empty line. For example, "abc"
            // copies "a" and leaves "bc", and "x" copies "x" and leaves an empty line.
            var s = StringSearchArgs.FromPattern(@"^((.)(.+?)|(.)|)$", StringSearchOptions.DotMatchNewLine | StringSearchOptions.FromLineToLine);
            var r = StringEditArgs.FromPattern(@"\3", StringEditOptions.ReplaceOnce);
            var rcopy = StringEditArgs.FromPattern(@"\2\4", StringEditOptions.ReplaceOnce);
            CutWith(this._macro_recorder, s, r, rcopy, true);
        }

        [MenuStripItem(194, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.Alt | Keys.X)]
        public void CutTail()
        {
            // Group 2 is all but the last character and group 3 the last, so "abc" copies "c" and
            // leaves "ab".
            var s = StringSearchArgs.FromPattern(@"^((.+?)(.)|(.)|)$", StringSearchOptions.DotMatchNewLine | StringSearchOptions.FromLineToLine);
            var r = StringEditArgs.FromPattern(@"\2", StringEditOptions.ReplaceOnce);
            var rcopy = StringEditArgs.FromPattern(@"\3\4", StringEditOptions.ReplaceOnce);
            CutWith(this._macro_recorder, s, r, rcopy, false);
        }

        /// <summary>
        /// Copies the part selected by rcopy, optionally joins it line by line with the clipboard,
        /// then removes it with r. The clipboard is set before the replacement runs. If GetText
        /// returns null, nothing is copied or removed.
        /// </summary>
        private static void CutWith(TextMacroRecorder recorder, StringSearchArgs s, StringEditArgs r, StringEditArgs rcopy, bool zipTail)
        {
            const StringSearchPlaces copy_place = StringSearchPlaces.CoreString | StringSearchPlaces.Limited;
            var text = recorder.GetText(copy_place, s, rcopy);
            if (text == null) return;

            var clip = Clipboard.GetText();
            if (clip != null)
            {
                var cl = text.SplitToLines();
                var nl = clip.SplitToLines();
                // The join happens only when the line counts match. CutHead prepends the clipboard
                // line, so cutting "a" from "abc" and then "b" leaves "ab" on the clipboard.
                // CutTail appends, so cutting "c" and then "b" gives "bc".
                if (cl.Length == nl.Length)
                {
                    text = cl.Zip(nl, (copyl, clipl) => zipTail ? clipl + copyl : copyl + clipl)
                        .ToSingleStringLines();
                }
            }
            else
            {
                // Without clipboard text, the recorder's line separator is converted to CRLF.
                text = text.Replace(recorder.NewLine, "\r\n");
            }

            Clipboard.SetText(text);
            recorder.InvokeReplace(copy_place, s, r);
        }

        [MenuStripItem(195, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.Shift | Keys.V)]
        public void PasteHead()
        {
            PasteLines(this._macro_recorder, @"\#0\1");
        }

        [MenuStripItem(196, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.Alt | Keys.V)]
        public void PasteTail()
        {
            PasteLines(this._macro_recorder, @"\1\#0");
        }

        /// <summary>
        /// Each target line is rewritten with editPattern, where \1 is the original line and \#0 is
        /// filled by TextTagFunction. That function picks a clipboard line by the line's index
        /// within the limited range, modulo the clipboard line count. For example, clipboard lines
        /// "x","y" over five lines give x, y, x, y, x.
        /// </summary>
        private static void PasteLines(TextMacroRecorder recorder, string editPattern)
        {
            var text = Clipboard.GetText();
            if (text == null) return;
            var lines = text.SplitToLines();
            var s = StringSearchArgs.FromPattern(@"^((.+?)|)$", StringSearchOptions.DotMatchNewLine | StringSearchOptions.FromLineToLine);
            var r = StringEditArgs.FromPattern(editPattern, StringEditOptions.ReplaceOnce | StringEditOptions.FromLineToLine);
            const StringSearchPlaces copy_place = StringSearchPlaces.CoreString | StringSearchPlaces.Limited;
            r.TextTagFunction = (source, g, i) => lines[(source.LineInLimitedRange(source.InnerRangeInLimited.Start) % lines.Length)];
            recorder.InvokeReplace(copy_place, s, r);
        }

        [MenuStripItem(197, indexEdit, -1, -1, Shortcut = Keys.Alt | Keys.Oemplus)]
        public virtual void InsertDate()
        {
            this.Content.Paste(DateTime.Now.ToLongDateString());
        }

        [MenuStripItem(198, indexEdit, -1, -1, Shortcut = Keys.Alt | Keys.OemSemicolon)]
        public virtual void InsertTime()
        {
            this.Content.Paste(DateTime.Now.ToLongTimeString());
        }

        [MenuStripItem(199, indexEdit, -1, -1, Shortcut = Keys.Control | Keys.Alt | Keys.Shift | Keys.V)]
        public void InsertNumberToHead()
        {
            this.InsertNumberCore(@"\@@@\1");
        }

        [MenuStripItem(200, indexEdit, -1, -1)]
        public void InsertNumberToTail()
        {
            this.InsertNumberCore(@"\1\@@@");
        }

        private void InsertNumberCore(string repalcement)
        {
            const StringSearchPlaces copy_place = StringSearchPlaces.CoreString | StringSearchPlaces.Limited;
            var s = StringSearchArgs.FromPattern(@"^((.+?)|)$", StringSearchOptions.DotMatchNewLine | StringSearchOptions.FromLineToLine);
            var r = StringEditArgs.FromPattern(repalcement, StringEditOptions.UseNumberTag | StringEditOptions.ReplaceOnce);
            // Each call returns the counter and then increments it, formatted to three digits. For
            // example, Value 7 yields "007", then "008", and so on; the counter is not reset
            // between commands.
            r.NumberTagFunction = (source, g, i) => (this._integer.Value++).ToString("D3");
            this.Editor.InvokeReplace(copy_place, s, r);
        }

        [MenuStripItem(201, indexEdit, -1, -1)]
        public ValueTextBinderInt Integer { get { return this._integer; } }

        #endregion Macro

        #endregion functionality

        #region TextMacroRecorder

        /// <summary>
        /// The recorder wraps the editor from MakeCoreEditor and is what Editor returns.
        /// </summary>
        private readonly TextMacroRecorder _macro_recorder;
        [MenuStripItem(513, indexEdit, -1, -1)]
        [ToolStripItem(1, "●", indexMacro, "Macro", BaseStrip = StripPlace.ToolBottom)]
        public ValueWatcher<bool> RecordMacro { get { return this._macro_record; } }

        /// <summary>
        /// The recording flag is handed to the recorder in the constructor. When it turns true,
        /// SettingMacroEditor re-applies the current text and selection to the recorder.
        /// </summary>
        private readonly ValueWatcher<bool> _macro_record = new ValueWatcher<bool>();
        #region Play

        [MenuStripItem(515, indexEdit, -1, -1)]
        [ToolStripItem(3, " >", indexMacro, null, BaseStrip = StripPlace.ToolBottom)]
        public void PlayMacro()
        {
            // Plays the recorded macro using the replace dialog's edit box and its TextTag.
            this._macro_recorder.InvokeMacro(this._replace_dialog.ReplaceBox.EditBox.TextTag, this._replace_dialog.ReplaceBox.EditBox);
        }

        #endregion Play

        #region MacroEditor

        [MenuStripItem(514, indexEdit, -1, -1)]
        [ToolStripItem(2, "[ ]", indexMacro, null, BaseStrip = StripPlace.ToolBottom)]
        public ValueWatcher<bool> MacroEditor => this._macro_recorder_visible;

        private readonly ValueWatcher<bool> _macro_recorder_visible = new ValueWatcher<bool>();
        private MacroTextMenuSet _macro_menu;
        /// <summary>
        /// Must run after _macro_recorder is set, since both handlers use it. Showing the editor
        /// creates the macro page only once, titles it after this page, and swaps the recorder's
        /// MacroEditor for the page's editor, carrying the old text over. Hiding it closes the
        /// page; if the close is refused, the flag is set back to true. Otherwise the page's text
        /// and selection are copied into the MacroEditor the recorder reports after being cleared.
        /// </summary>
        private void SettingMacroEditor()
        {
            this._macro_record.ValueChanged += () =>
            {
                if (this._macro_record.Value) this._macro_recorder.SetTextAndSelection(this.Editor.Text, this.Editor.Selection);
            };

            this._macro_recorder_visible.ValueChanged += () =>
            {
                if (this._macro_recorder_visible.Value)
                {
                    if (this._macro_menu == null)
                        this._macro_menu = this.PageInfo.AddPage(this.MacroEditorFactory()) as MacroTextMenuSet;
                    this._macro_menu.PageInfo.Title = this.PageInfo.Title + " -M";
                    this._macro_menu.PageInfo.Closed += () => this._macro_recorder_visible.Value = false;
                    var editor = this._macro_recorder.MacroEditor;
                    this._macro_recorder.MacroEditor = this._macro_menu.Editor;
                    this._macro_menu.Open(editor.Text);
                }
                else
                {
                    if (this._macro_menu.PageInfo.ClosePage())
                    {
                        var editor = this._macro_recorder.MacroEditor;
                        this._macro_recorder.MacroEditor = null;
                        this._macro_menu = null;
                        this._macro_recorder.MacroEditor.SetTextAndSelection(editor.Text, editor.Selection);
                    }
                    else this._macro_recorder_visible.Value = true;
                }
            };
        }

        public TabForm.IContentsFactory MacroEditorFactory()
        {
            var owner = this;
            return TabForm.PageFactory("MacroEditor",
                (pageInfo, arg) => new MacroTextMenuSet(pageInfo, owner) { Content = { SkipTextSet = true } }, true);
        }

        /// <summary>
        /// A page that edits macro text. It has its own history and recorder, and uses the owner's
        /// recorder to convert between plain macro text and C# code.
        /// </summary>
        private class MacroTextMenuSet : ColoringTextMenuSet
        {
            private const int indexMacro2 = 1234;

            private readonly ColoringTextMenuSet _owner;
            public MacroTextMenuSet(PageInfo page, ColoringTextMenuSet owner)
                : base(page)
            {
                Checker.ArgumentNotNull(owner);
                this._owner = owner;
            }

            protected override IEnumerable<IOBinder> CreateBinders()
            {
                IEnumerable<IOBinder> binders = base.CreateBinders()
                    .ConcatInFirst(
                        Files.Text(Encoding.UTF8, "cs", "C# code").Base.Bind(
                            _ => ImportCode(_),
                            ExportCode));
                return binders;
            }

            private string ExportCode()
            {
                // ExportText also sets this page's checkpoint; the owner's recorder then wraps the
                // text as code.
                var data = this._owner._macro_recorder.CreateCode(this.ExportText());
                return data;
            }

            private bool ImportCode(string data)
            {
                // Strips the code wrapper with the owner's recorder before loading, so the import
                // also clears this page's history.
                this.ImportText(this._owner._macro_recorder.GetInnerCode(data));
                return true;
            }

            #region Play

            [MenuStripItem(257, indexEdit, -1, -1, Shortcut = Keys.F5)]
            [ToolStripItem(1, ">", indexMacro2, "MacroPlayer", BaseStrip = StripPlace.ToolTop)]
            public void InvokeMacro()
            {
                // Plays the owner's macro, not this page's text directly.
                this._owner.PlayMacro();
            }

            #endregion
        }

        #endregion MacroEditor

        #endregion TextMacroRecorder

        #region ColoringTextBox

        [MenuStripItem(0, 32, -1, -1)]
        public void Font()
        {
            // Apply updates the color and font while the dialog stays open, OK applies them again,
            // and any exception is passed to Inform.
            try
            {
                FontDialog dialog = new FontDialog()
                {
                    FontMustExist = true,
                    AllowVectorFonts = true,
                    AllowVerticalFonts = true,
                    AllowSimulations = true,
                    ShowColor = true,
                    ShowEffects = true,
                    FixedPitchOnly = true,
                    Font = this.ControlFont,
                    Color = this.ControlTextColor,
                    ShowApply = true,
                };
                dialog.Apply += (_, __) =>
                {
                    this.ControlTextColor = dialog.Color;
                    this.ControlFont = dialog.Font;
                };
                if (dialog.ShowDialog(this.PageInfo.Window) == DialogResult.OK)
                {
                    this.ControlTextColor = dialog.Color;
                    this.ControlFont = dialog.Font;
                }
            }
            catch (Exception ex)
            {
                ex.Inform();
            }
        }

        [MenuStripItem(1, 32, -1, -1)]
        public void DefaultBackgroundColor()
        {
            Color c = this.ControlBackgroundColor;
            // The current color is passed as both the second and third arguments, and the setter
            // ignores a result with the same ARGB value.
            this.ControlBackgroundColor = GuiSynchronizer.ShowDialogSelectOrDefault(
                WindowForms.ColorBrowser(), c, c, this.PageInfo.Window, null, false, null);
        }

        [MenuStripItem(2, 32, -1, -1)]
        public void DefaultTextColor()
        {
            Color c = this.ControlTextColor;
            this.ControlTextColor = GuiSynchronizer.ShowDialogSelectOrDefault(
                WindowForms.ColorBrowser(), c, c, this.PageInfo.Window, null, false, null);
        }

        [MenuStripItem(3, 32, -1, -1)]
        public void ColoringDialog()
        {
            var d = new ColoringArgsDialog();
            // The dialog works on clones, so edits don't touch the live arguments unless accepted;
            // a null result leaves everything unchanged.
            var accept = GuiSynchronizer.ShowDialogSelectOrDefault<IEnumerable<ColoringTextBox.ColoringArgs>>(d,
                this.Content.ColoringArguments.Select(arg => arg.Clone()),
                null, this.PageInfo.Window, null, false, null);
            if (accept != null)
            {
                this.Content.ColoringArguments = accept.ToArray();
                // Reading Found after replacing the list makes sure one entry carries the search
                // marker, relabelling the last entry if none does.
                Console.WriteLine(this.Found.Color);
                this.Content.ResetColor();
            }
        }

        [MenuStripItem(65, 32, -1, -1, Shortcut = Keys.Alt | Keys.F3)]
        public bool Coloring
        {
            get { return this.Content.CanColoring; }
            set
            {
                // XOR acts as an inequality test, so setting the same value records nothing.
                if (this.Content.CanColoring ^ value)
                {
                    // The change is applied with recording suppressed, and then a single
                    // ColoringState capturing the new value is recorded.
                    this._history.IgnoreRecording(() => this.Content.CanColoring = value);
                    this._history.RecordColoring();
                }
            }
        }

        [MenuStripItem(66, 32, -1, -1, Shortcut = Keys.Alt | Keys.F5)]
        public bool IndicateHistory
        {
            get { return this.Content.ManualyColoring; }
            set
            {
                if (this.Content.ManualyColoring ^ value)
                {
                    this.Content.ManualyColoring = value;
                    // Refreshes the history-range highlight and the colors, because ChangedRanges
                    // is applied only while this flag is on.
                    this.HistoryStateUpdate();
                    this.Content.ResetColor();
                }
            }
        }

        [ApplicationSetting]
        public Font ControlFont
        {
            get { return this.Content.Font; }
            set
            {
                this.Content.Font = value;
                var text = this.Editor.Text;
                var sel = this.Editor.Selection;
                // The text and selection are captured before ResetText and written back
                // afterwards, so a font change keeps the document and caret.
                this.Content.ResetText();
                this.Editor.SetTextAndSelection(text, sel);
            }
        }

        [ApplicationSetting]
        public Color ControlBackgroundColor
        {
            get { return this.Content.TextAreaBackColor; }
            set
            {
                // Compares by ARGB value so that a named color and an equal unnamed one count as
                // the same and trigger no recolor.
                if (this.Content.TextAreaBackColor.ToArgb() == value.ToArgb()) return;
                this.Content.TextAreaBackColor = value;
                this.Content.ResetColor();
            }
        }

        [ApplicationSetting]
        public Color ControlTextColor
        {
            get { return this.Content.ForeColor; }
            set
            {
                if (this.Content.ForeColor.ToArgb() == value.ToArgb()) return;
                this.Content.ForeColor = value;
                this.Content.ResetColor();
            }
        }

        /// <summary>
        /// Called on every history state change. It highlights ranges changed since the checkpoint
        /// only when IndicateHistory is on, and marks the page as needing a close check whenever
        /// the history is away from the checkpoint.
        /// </summary>
        private void HistoryStateUpdate()
        {
            if (this.IndicateHistory) this.Content.SetManualColoringRange(this._history.ChangedRanges());
            this._undo.Enabled = this._history.CanUndo;
            this._redo.Enabled = this._history.CanRedo;
            this.PageInfo.CheckClose.Value = !this._history.IsCheckPoint;
        }

        #endregion

        public override string ToString()
        {
            // Matches the "Text" name used by PageFactory.
            return "Text";
        }
    }
}
