/*
 * Records edits made to a wrapped editor as C# statements in a separate macro editor, and can
 * compile and replay them. Each change reported to CheckValuesImpl becomes text.Replace lines
 * built from ranges. InvokeReplace pauses that recording and writes one search-and-replace
 * statement instead. InvokeMacro wraps the macro text in a lambda between the two marker comments,
 * compiles it with the shared compiler and runs it on the current text. Compile or run errors are
 * written back into the macro as comment lines.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using PelsaVan.Numerics;
using PelsaVan.Text;
using PelsaVan.Reflection;

namespace PelsaVan.Windows.Forms
{
    public class TextMacroRecorder : TextEditor.Composite
    {
        /// <summary>
        /// Static and shared by every instance; it compiles source that returns a function taking
        /// the text, a search-arguments factory and an edit-arguments factory, and giving back the
        /// edited text.
        /// </summary>
        private static readonly CSharpFunctionCompiler<Func<string,Func<string, StringSearchOptions, StringSearchArgs>, Func<string, StringEditOptions, string, StringEditArgs>, string>> __compiler =
            new CSharpFunctionCompiler<Func<string, Func<string, StringSearchOptions, StringSearchArgs>, Func<string, StringEditOptions, string, StringEditArgs>, string>>(null, (CompilerOptions)852000, "MethodClass", "MethodFunction");

        /// <summary>
        /// Marks where the macro text starts inside generated code; GetInnerCode searches for it to
        /// cut the macro back out.
        /// </summary>
        public const string CodeBlockBegin = @"//-#BEGINING-OF-EDITED-CODE";

        public const string CodeBlockEnd = @"//#-ENDING-OF-EDITED-CODE";

        private readonly ClrCodeLiteralizer _literalizer;

        /// <summary>
        /// Recording switch; without a watcher from the caller, a new one set to true is made, so
        /// recording starts on.
        /// </summary>
        private readonly ValueWatcher<bool> _rec;

        private TextEditor _editor = new TextEditorCash();

        public TextMacroRecorder(TextEditor editor, ValueWatcher<bool> rec = null, ClrCodeLiteralizer literalizer = null)
            : base(editor)
        {
            _literalizer = literalizer ?? new ClrCodeLiteralizer();
            _rec = rec;
            if (_rec == null)
            {
                _rec = new ValueWatcher<bool>();
                _rec.Value = true;
            }
        }

        public TextEditor MacroEditor
        {
            get { return _editor; }
            // Null is replaced by a new in-memory editor, so the getter never returns null.
            set { _editor = value ?? new TextEditorCash(); }
        }

        public ValueWatcher<bool> Record { get { return _rec; } }

        protected sealed override void CheckValuesImpl(ref StringChangedRanges changedText, ref IndexRange selection)
        {
            // The ref values are only read, so recording never alters the change being applied.
            WriteChangedMacro(changedText);
        }

        private void WriteChangedMacro(StringChangedRanges changedText)
        {
            // Nothing is written while recording is off or when the change carries no text.
            if (!Record.Value) { return; }
            if (changedText == null) { return; }
            var editor = MacroEditor;
            if (editor == null) { return; }
            var builder = StaticStringBuilder.ToBuilder(editor.Text);
            foreach (var c in changedText.Ranges.OrderBy(c => c.InResult.Start))
            {
                // Each changed range turns into one line such as text = text.Replace(new
                // IndexRange(3, 2), "ab");. The lines run one after another, so each starts where
                // the range lies after the earlier ones were replaced.
                builder.Append(ValiableOfText).Append(" = ").Append(ValiableOfText).Append(".Replace(new IndexRange(")
                    .Append(_literalizer.Literalize(c.InResult.Start)).Append(", ").Append(_literalizer.Literalize(c.InOrigin.Length)).Append("), ")
                    .Append(_literalizer.Literalize(c.TextInResult))
                    .Append(");")
                    .Append(editor.NewLine);
            }
            {
                // The new lines follow the existing macro text, and the caret is then placed at
                // its end.
                var source = StaticStringBuilder.ReturnString(builder);
                { editor.SetTextAndSelection(source, IndexRange.FromStartEmpty(source.Length)); }
            }
        }

        public void Select(StringSearchPlaces place, StringSearchArgs search = null)
        {
            var range = GuiMaker.Place(this, place, search);
            if (range.IsValid) { Selection = range; }
        }

        public string GetText(StringSearchPlaces place, StringSearchArgs search, StringEditArgs edit, string code = null)
        {
            var range = GuiMaker.Place(this, place, search);
            if (!range.IsValid) { return null; }
            var txt = Text;
            var txtReplaced = edit == null ? txt : txt.Replace(search, edit, range);
            // The change in total text length is passed to AddLength, so the substring is taken
            // over the text after replacement rather than the original span.
            range = range.AddLength(txtReplaced.Length - txt.Length);
            if (!range.IsValid) { return null; }
            var replaced = txtReplaced.Substring(range);
            return replaced;
        }

        public void InvokeReplace(StringSearchPlaces place, StringSearchArgs search = null, StringEditArgs edit = null, string code = null)
        {
            Checker.ArgumentNotNull(search, 1);
            Checker.ArgumentNotNull(edit, 1);
            var range = GuiMaker.Place(this, place, search);
            if (!range.IsValid) { return; }
            InvokeReplace(search, edit, code, range);
        }

        public void InvokeReplace(StringSearchArgs search, StringEditArgs edit, string code = null, IndexRange range = default(IndexRange))
        {
            Checker.ArgumentNotNull(search, 1);
            Checker.ArgumentNotNull(edit, 1);
            var origRec = Record.Value;
            try
            {
                // Recording is paused so that Replace below is not also written by CheckValuesImpl
                // as range lines; the finally block restores the earlier state even if Replace
                // throws.
                Record.Value = false;
                var txt = Text;
                // A range covering the whole text becomes the default value, so the written macro
                // leaves out the range argument.
                if (range == IndexRange.FromLength(txt.Length)) { range = default(IndexRange); }
                if (origRec) { RecordReplaceMacro(search, edit, code, range); }
                Replace(search, edit, range);
            }
            finally
            {
                Record.Value = origRec;
            }
        }

        /// <summary>
        /// Writes whatever Record holds, and leaves the caret after the new statement.
        /// </summary>
        public void RecordReplaceMacro(StringSearchArgs search, StringEditArgs edit, string code, IndexRange range = default(IndexRange))
        {
            Checker.ArgumentNotNull(search, 1);
            Checker.ArgumentNotNull(edit, 1);
            var editor = MacroEditor;
            var builder = StaticStringBuilder.ToBuilder(editor.Text);
            WriteReplaceMacro(builder, search, edit, code, range);
            var source = StaticStringBuilder.ReturnString(builder);
            editor.SetTextAndSelection(source, IndexRange.FromStartEmpty(source.Length));
        }

        /// <summary>
        /// Produces text = text.Replace( followed by CreateSearchArgs(pattern, option) and
        /// CreateEditArgs(pattern, option, code), each on its own indented line, then an optional
        /// new IndexRange(start, length) line and a closing ");".
        /// </summary>
        public void WriteReplaceMacro(StringBuilder builder, StringSearchArgs search, StringEditArgs edit, string code, IndexRange range = default(IndexRange))
        {
            Checker.ArgumentNotNull(builder, 1);
            Checker.ArgumentNotNull(search, 1);
            Checker.ArgumentNotNull(edit, 1);
            builder.Append(ValiableOfText).Append(" = ").Append(ValiableOfText).Append(".Replace(");
            WriteReplaceMacroArgs(builder, search);
            builder.Append(",");
            WriteReplaceMacroArgs(builder, edit, code);
            // The default range means the whole text, so no IndexRange argument is written.
            if (range != default(IndexRange))
            {
                builder.Append(",")
                    .AppendLine()
                    .Append(Indent).Append("new IndexRange(").Append(_literalizer.Literalize(range.Start)).Append(", ").Append(_literalizer.Literalize(range.Length)).Append(")");
            }
            else
            {
                builder.AppendLine();
            }
            builder.Append(");")
                .AppendLine();
        }

        private void WriteReplaceMacroArgs(StringBuilder builder, StringSearchArgs search)
        {
            builder.AppendLine()
                .Append(Indent).Append(FunctionOfSearchArgs).Append("(").Append(_literalizer.Literalize(search.Pattern))
                .Append(", ").Append(_literalizer.Literalize(search.Option,
                    t => t.ToTypeString(default(TypeStringFormats))))
                .Append(")");
        }

        private void WriteReplaceMacroArgs(StringBuilder builder, StringEditArgs edit, string code)
        {
            builder.AppendLine()
                .Append(Indent).Append(FunctionOfEditArgs).Append("(").Append(_literalizer.Literalize(edit.Pattern))
                .Append(", ").Append(_literalizer.Literalize(edit.Option,
                    t => t.ToTypeString(default(TypeStringFormats))))
                .Append(", ").Append(_literalizer.Literalize(code))
                .Append(")");
        }

        public string CreateCode(string innerCode)
        {
            // When the inner code is null, the macro editor's current text is wrapped instead.
            var funcSource = __compiler.CreateCode(CreateInnerCode(MacroEditor, innerCode), true);
            return funcSource;
        }

        public string GetInnerCode(string code)
        {
            Checker.ArgumentNotNull(code, 1);
            var lines = code.SplitToLines();
            // begin is the line after the first begin marker, or 0 if there is none; end is the
            // line before the last end marker, or the last line if there is none. For the lines a,
            // BEGIN, x, y, END, b this gives x and y.
            var begin = lines.Indexed().Where(line => line.Element.Contains(CodeBlockBegin)).Select(line => line.Index + 1).FirstOrDefault();
            var end = lines.Indexed().Where(line => line.Element.Contains(CodeBlockEnd)).Select(line => line.Index - 1).LastOrDefault(lines.Length - 1);
            code = lines.Where((_, i) => (begin <= i) && (i <= end)).ToSingleStringLines();
            return code;
        }

        private string CreateInnerCode(TextEditor macroEditor,string innerCode)
        {
            Checker.ArgumentNotNull(macroEditor, 1);
            innerCode = innerCode ?? macroEditor.Text;
            // Builds return((text,CreateSearchArgs,CreateEditArgs)=>{ with the markers around the
            // macro, then ;return text;}); so the macro statements reassign the text parameter and
            // the lambda returns its final value.
            var invokeMacro =
                "return((" + ValiableOfText + "," + FunctionOfSearchArgs + "," + FunctionOfEditArgs + ")=>{" + macroEditor.NewLine +
                CodeBlockBegin + macroEditor.NewLine +
                innerCode + macroEditor.NewLine +
                CodeBlockEnd + macroEditor.NewLine +
                ";return text;});";
            return invokeMacro;
        }

        public bool InvokeMacro(TagGetter textTag, IIOValue<int> value)
        {
            // Recording is switched off so the macro's own edit is not recorded, and it stays off
            // after the call.
            Record.Value = false;
            var macro = MacroEditor;
            var errors = new StringWriter();
            var func = __compiler.CompileFunction(CreateInnerCode(macro, null), true, errors);
            if (func != null)
            {
                try
                {
                    var f = func.Invoke();
                    // Search arguments come from StringSearchArgs.FromPattern, and edit arguments
                    // from StringEditBox.CreateArguments with textTag and value bound in; the
                    // current selection is set again unchanged.
                    var replaced = f(Text, StringSearchArgs.FromPattern, (pattern, option, code) => StringEditBox.CreateArguments(pattern, option, textTag, code, value));
                    SetTextAndSelection(replaced, Selection);
                    return true;
                }
                catch (Exception ex)
                {
                    ex.Inform(errors);
                }
            }
            // Reached when compilation gives no function or the run throws: the collected messages
            // are appended after a blank line, each prefixed with //, and the caret moves to the
            // end.
            var err = macro.Text + macro.NewLine + macro.NewLine + errors.GetStringBuilder().ToString().SplitToLines().Select(line => "//" + line).ToSingleStringLines() + macro.NewLine;
            var r = IndexRange.FromStartEmpty(err.Length);
            macro.SetTextAndSelection(err, r);
            return false;
        }

        /// <summary>
        /// These names appear both in the written statements and as the lambda parameters in
        /// CreateInnerCode, so an override changes both in step.
        /// </summary>
        public virtual string Indent { get { return "    "; } }
        public virtual string FunctionOfSearchArgs { get { return "CreateSearchArgs"; } }
        public virtual string FunctionOfEditArgs { get { return "CreateEditArgs"; } }
        public virtual string ValiableOfText { get { return "text"; } }
    }
}
