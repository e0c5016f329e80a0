/*
 * Edits a multiline pattern string together with six option toggles and an optional calculation
 * expression, and turns them into StringEditArgs. The constructor binds each toggle watcher to its
 * button and wires layout handlers; Options, the pattern text, the tag getter built from the
 * caller's line functions and, when calculation is on, a compiled expression over i, line and num
 * are combined by CreateArguments. A list form stores State snapshots: construction loads the
 * saved list and applies its top item, the export button stores the current state, and Exit stores
 * it and writes the list. Expanding or collapsing the option panel moves the option table between
 * layouts and may resize the hosting screen area. SelectDialog wraps the control in a selection
 * form.
 */
namespace PelsaVan.Windows.Forms
{
    using PelsaVan.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Drawing;
    using PelsaVan.Text;

    /// <summary>
    /// The IIOValue&lt;int&gt; value is the spin box number, which CreateArguments passes to the
    /// number tag series along with the compiled expression.
    /// </summary>
    public class StringEditBox : UserControl, IIOValue<int>
    {
        /// <summary>
        /// Screen area resized when the option panel opens or closes; when null no resizing happens
        /// and the option button is disabled once the control is too small.
        /// </summary>
        readonly IOnScreen _panel;
        /// <summary>
        /// The first seven watchers follow toggle buttons, _option decides whether the option panel
        /// is expanded, and _list_visible is tied to the list form's visibility.
        /// </summary>
        readonly ValueWatcher<bool> _regex,
            _match,
            _case,
            _tag,
            _number,
            _keep_line,
            _calc,
            _option,
            _list_visible;
        /// <summary>
        /// Stays null when no usable line function was given to the constructor.
        /// </summary>
        readonly TagGetter _text_tag;
        /// <summary>
        /// Labels for the context menu, aligned by index with the line functions, so entry n
        /// inserts the token \#n.
        /// </summary>
        readonly ReadOnlyCollection<string> _tag_labels;
        ListSelectionForm<State> _list_form = new ListSelectionForm<State>();

        System.ComponentModel.IContainer components = null;
        SplitContainer _splitContainer0;
        TableLayoutPanel _tableLayoutPanel_text;
        Button _button_option;
        TextBox _textBox_pattern;
        TableLayoutPanel _tableLayoutPanel_option;
        Button _button_export;
        Button _button_import;
        Button _button_calc;
        Button _button_keep_line;
        Button _button_number;
        Button _button_tag;
        Button _button_case;
        Button _button_match;
        Button _button_regex;
        TextBox _textBox_calc;
        Label label1;
        Label label2;
        NumericUpDown _numericUpDown_i;

        /// <summary>
        /// Snapshot of the editor held by the list form; Number is stored and restored but takes no
        /// part in Equals or GetHashCode.
        /// </summary>
        [Serializable]
        sealed class State : PelsaVan.ComponentModel.PelsaVanCore.ElementValue<State>
        {
            public StringEditArgs Arguments;
            public string Text;
            public bool Calculate;
            public int Number;
            public string Code;

            /// <summary>
            /// Text, Calculate and Code must match first; then null arguments match only null,
            /// invalid arguments match only invalid ones, and valid ones must agree on Pattern and
            /// Option.
            /// </summary>
            public sealed override bool Equals(State other)
            {
                if (other == null) return false;
                var t = Text == other.Text &&
                    Calculate == other.Calculate &&
                    Code == other.Code;
                if (!t) return false;
                if (Arguments == null)
                    return other.Arguments == null;
                if (!Arguments.IsValid) return !other.Arguments.IsValid;//isvalid もしくは 引数と一致
                t = t &&
                    Arguments.Pattern == other.Arguments.Pattern &&
                    Arguments.Option == other.Arguments.Option;
                return t;
            }
            public sealed override int GetHashCode()
            {
                // Invalid arguments hash to 0, so all invalid argument sets land on the same hash,
                // as Equals treats them alike.
                var h = (Arguments == null || !Arguments.IsValid ? 0 :
                    Arguments.Pattern.GetHashCode() ^
                    Arguments.Option.GetHashCode()) ^ 
                    (Text == null ? 0 : Text.GetHashCode()) ^
                    (Code == null ? 0 : Code.GetHashCode()) ^
                    Calculate.GetHashCode();
                return h;
            }
            public sealed override string ToString()
            {
                var t = StringEditBox.ToString(Arguments, Text, Calculate ? null : Code ?? "");
                // Only the first line is kept, so a multiline pattern shows as one list entry.
                t = t.SplitToLines().FirstOrDefault("");
                return t;
            }
        }

        /// <summary>
        /// Shared by all instances; CreateArguments feeds it the calculation text wrapped as a
        /// lambda over three ints.
        /// </summary>
        static CSharpFunctionCompiler<Func<int, int, int, object>> __compiler = new CSharpFunctionCompiler<Func<int, int, int, object>>(null, CompilerOptions.IgnoreAccess, "MethodClass", "MethodFunction");
        /// <summary>
        /// With valid arguments the result is six columns, each an option's marker or a space, then
        /// "/" and the pattern (text if the pattern is null), then "/ /" and the code when code is
        /// not null; e.g. only regex on with pattern a+ gives the regex marker, five spaces and
        /// /a+. Null or invalid arguments give just the text.
        /// </summary>
        public static string ToString(StringEditArgs args, string text = null, string code = null)
        {
            var s = "";
            if (args != null && args.IsValid)
            {
                s += args.Option.UseTagRegex() ?
                    StringSearchBox.SetChar(ReplaceInterface.Data.Regex) : " ";
                s += args.Option.UseTagSearch() ?
                    StringSearchBox.SetChar(ReplaceInterface.Data.MatchTag) : " ";
                s += args.Option.UseTagUpperLower() ?
                    StringSearchBox.SetChar(ReplaceInterface.Data.CaseChange) : " ";
                s += args.Option.UseTagText() ?
                    StringSearchBox.SetChar(ReplaceInterface.Data.TextTag) : " ";
                s += args.Option.UseTagNumber() ?
                    StringSearchBox.SetChar(ReplaceInterface.Data.NumberTag) : " ";
                s += args.Option.KeepNumberOfLine() ?
                    StringSearchBox.SetChar(ReplaceInterface.Data.KeepLine) : " ";
                s += "/" + (args.Pattern ?? text ?? "");

                if(code != null) s += "/ /" + code;
            }
            else s += text ?? "";
            return s;
        }

        /// <summary>
        /// ImportList must run before TopItem is read so the most recently saved state is restored
        /// on construction; a null top item is ignored by SetArgumentsCore.
        /// </summary>
        private void SetList()
        {
            WindowForms.SetSyncVisible(_list_visible, _list_form);
            _list_form.ImportList();
            SetArgumentsCore(_list_form.TopItem);

            // Import only shows the list; a pick reaches the editor through ItemSelected below.
            _button_import.Click += (_, __) => _list_visible.Value = true;
            _button_export.Click += (_, __) =>
            {
                var val = CreateCurrentState();
                // Only states with valid arguments are added to the list.
                if(val.Arguments.IsValid) _list_form.Item = val;
            };
            _list_form.ItemSelected += () => { SetArgumentsCore(_list_form.Item); };
        }
        /// <summary>
        /// Arguments are built without code so no compilation runs here; the code is kept in Code
        /// alongside the Calculate flag.
        /// </summary>
        State CreateCurrentState()
        {
            return new State
            {
                Number = TypeInference.ReturnAs<IIOValue<int>>(this).Value,
                Code = _textBox_calc.Text,
                Calculate = _calc.Value,
                Text = _textBox_pattern.Text,
                Arguments = CreateArguments(true),
            };
        }

        /// <summary>
        /// Unlike export, this stores the current state without checking that its arguments are
        /// valid, then writes the list and hides the list form.
        /// </summary>
        public void Exit()
        {
            _list_form.Item = CreateCurrentState();
            _list_form.ExportList();
            _list_visible.Value = false;
        }

        private void UpdateText()
        {
            SetText(_button_regex, ReplaceInterface.Data.Regex);
            SetText(_button_match, ReplaceInterface.Data.MatchTag);
            SetText(_button_case, ReplaceInterface.Data.CaseChange);
            SetText(_button_tag, ReplaceInterface.Data.TextTag);
            SetText(_button_number, ReplaceInterface.Data.NumberTag);
            SetText(_button_keep_line, ReplaceInterface.Data.KeepLine);
            SetText(_button_calc, ReplaceInterface.Data.CalculateNumber);
            SetText(_button_import, ReplaceInterface.Data.ActionImport);
            SetText(_button_export,ReplaceInterface.Data.ActionExport);
            
        }
        /// <summary>
        /// Expanded panels show the full label, collapsed ones the short marker from SetChar.
        /// </summary>
        private void SetText(Button button, string text)
        {
            button.Text = _option.Value ? text : StringSearchBox.SetChar(text);
        }

        /// <summary>
        /// The insertion entries each pass the related option watcher along with the token they put
        /// into the pattern box.
        /// </summary>
        private void MakeMenu()
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add(StringSearchBox.MakeMenu(_textBox_pattern, _regex,
                ReplaceInterface.Data.PatternNextLine, @"\n"));
            menu.Items.Add(StringSearchBox.MakeMenu(_textBox_pattern, _number,
                ReplaceInterface.Data.PatternNumber, @"\@@@"));
            // Token \#n matches index n in the tag function built by the constructor.
            foreach (var pair in _tag_labels.Indexed())
                menu.Items.Add(StringSearchBox.MakeMenu(_textBox_pattern, _tag,
                    pair.Element, @"\#" + pair.Index));

            menu.Items.Add(new ToolStripSeparator() { Height = 5 });
            menu.Items.Add(StringSearchBox.MakeMenu(ReplaceInterface.Data.ActionCut, (_, __) => _textBox_pattern.Cut()));
            menu.Items.Add(StringSearchBox.MakeMenu(ReplaceInterface.Data.ActionCopy, (_, __) => _textBox_pattern.Copy()));
            menu.Items.Add(StringSearchBox.MakeMenu(ReplaceInterface.Data.ActionPaste, (_, __) => _textBox_pattern.Paste()));

            menu.ShowImageMargin = false;
            menu.Width = 400;

            _textBox_pattern.ContextMenuStrip = menu;
        }

        int ButtonHeight { get { return _button_option.Height + 2; } }// パディング2
        /// <summary>
        /// The extra 20 matches the calculation row height set in the _calc handler, shown only
        /// when both calculation and option panel are on.
        /// </summary>
        int Panel2MinHeight { get { return 120 + ((_calc.Value && _option.Value) ? 20 : 0); } }
        /// <summary>
        /// Example: a 38-pixel option button gives ButtonHeight 40, so with the 1-pixel splitter
        /// this is 120 + 1 + 40 = 161, or 181 with the calculation row.
        /// </summary>
        int CriticalHeight { get { return Panel2MinHeight + _splitContainer0.SplitterWidth + ButtonHeight; } }
        /// <summary>
        /// Negative means the control is too short for the expanded option panel.
        /// </summary>
        int CollapsableHeight { get { return Height - CriticalHeight; } }

        /// <summary>
        /// Watchers must exist before the button syncs and SetSync attach to them, and SetSync must
        /// run before _option is set so its handler lays out the panel.
        /// </summary>
        private StringEditBox()
        {
            InitializeComponent();

            TypeInference.SetNew(out _regex);
            TypeInference.SetNew(out _match);
            TypeInference.SetNew(out _case);
            TypeInference.SetNew(out _tag);
            TypeInference.SetNew(out _number);
            TypeInference.SetNew(out _keep_line);
            TypeInference.SetNew(out _calc);
            TypeInference.SetNew(out _option);
            TypeInference.SetNew(out _list_visible);

            StringSearchBox.___SetSync(_regex, _button_regex);
            StringSearchBox.___SetSync(_match, _button_match);
            StringSearchBox.___SetSync(_case, _button_case);
            StringSearchBox.___SetSync(_tag, _button_tag);
            StringSearchBox.___SetSync(_number, _button_number);
            StringSearchBox.___SetSync(_keep_line, _button_keep_line);
            StringSearchBox.___SetSync(_calc, _button_calc);

            SetSync();

            _option.Value = true;
            // Sizing 10 pixels above CriticalHeight keeps the SizeChanged handler from collapsing
            // the panel straight away.
            this.Size = new Size(350, CriticalHeight + 10);
            // The split container throws when the distance breaks its min sizes; the error is
            // reported and construction goes on.
            try { _splitContainer0.SplitterDistance = Panel2MinHeight; }
            catch (Exception e) { e.Inform(); }

            _textBox_pattern.WordWrap = false;
            _textBox_pattern.ScrollBars = ScrollBars.Horizontal;

            UpdateEnable();
            SetList();
        }
        public StringEditBox(IOnScreen panel, params KeyValuePair<string, Func<int, string>>[] fromLineTags)
            : this()
        {
            _panel = panel;
            // Pairs with a null key or value are dropped, and labels and functions come from the
            // same filtered sequence, so their indices stay aligned.
            var pairs = fromLineTags.Where(pair => pair.Key != null && pair.Value != null);
            var func_list = pairs.SelectValue().ToArray();
            _tag_labels = pairs.SelectKey().ToArray().ToReadOnlyCollection();
            if (func_list.Length > 0)
            {
                // An index outside the list, or a line function that throws, yields an empty
                // string instead of an exception.
                Func<int, int, string> func = (index, line) =>
                    {
                        if (index < 0 || func_list.Length <= index) return "";
                        try
                        {
                            var temp = func_list[index](line);
                            return temp;
                        }
                        catch (Exception)
                        {
                        }
                        return "";
                    };
                _text_tag = StringEditArgs.TextTag(func);
            }
            else
            {
                // With no line functions the text tag option is switched off and locked.
                _button_tag.Enabled = false;
                _tag.Value = false;
                _tag.Changable = false;
            }

            MakeMenu();
        }
        private void SetSync()
        {
            _button_option.Click += (_, __) => _option.Value = !_option.Value;

            // Expanding moves the option table into the lower split panel; collapsing moves it
            // into the cell under the option button and hides the lower panel.
            _option.ValueChanged += () =>
            {
                if (!_option.Value) _calc.OnValueChanged(); // windows formがバグってるっぽいから
                try
                {
                    _button_option.Text = _option.Value ? "△" : "▽";
                    if (_option.Value)
                    {
                        _tableLayoutPanel_text.Controls.Remove(_tableLayoutPanel_option);
                        _splitContainer0.Panel2Collapsed = false;
                        _splitContainer0.Panel2MinSize = Panel2MinHeight;
                        _splitContainer0.Panel2.Controls.Add(_tableLayoutPanel_option);
                        // Grows the screen area by the shortfall, e.g. Height 150 against
                        // CriticalHeight 161 adds 11 pixels.
                        if (_panel != null && Visible && CollapsableHeight < 0)
                            _panel.OnScreenSize += new Size(0, -CollapsableHeight);
                    }
                    else
                    {
                        _splitContainer0.Panel2.Controls.Remove(_tableLayoutPanel_option);
                        _splitContainer0.Panel2MinSize = 1;
                        _splitContainer0.Panel2Collapsed = true;
                        _tableLayoutPanel_text.Controls.Add(_tableLayoutPanel_option, 1, 1);
                        // Shrinks to two button heights, e.g. Height 201 with ButtonHeight 40
                        // changes the size by -121.
                        if (_panel != null && Visible)
                            _panel.OnScreenSize += new Size(0, -Height + ButtonHeight * 2);
                    }
                    // Setting the distance to the full height pushes the splitter as far down as
                    // Panel2MinSize allows.
                    _splitContainer0.SplitterDistance = Height;
                }
                catch (Exception e) { e.Inform(); }

                UpdateEnable();
                UpdateText();

                // Re-running the calculation handler after expanding gives row 3 its height for
                // the new layout.
                if (_option.Value) _calc.OnValueChanged();
            };
            // Row 3 holds the calculation controls; its height and Panel2MinHeight both depend on
            // the calculation and option flags together.
            _calc.ValueChanged += () =>
            {
                if (_calc.Value && _option.Value)
                {
                    _tableLayoutPanel_option.RowStyles[3].SizeType = SizeType.Absolute;
                    _tableLayoutPanel_option.RowStyles[3].Height = 20;
                }
                else
                {
                    _tableLayoutPanel_option.RowStyles[3].SizeType = SizeType.Absolute;
                    _tableLayoutPanel_option.RowStyles[3].Height = 0;
                }
                try
                {
                    _splitContainer0.Panel2MinSize = Panel2MinHeight;
                    _splitContainer0.SplitterDistance = this.Height;
                }
                catch (Exception e) { e.Inform(); }
            };
            // Applies the initial row 3 height before any toggle is clicked.
            _calc.OnValueChanged();
            _match.ValueChanged += UpdateEnable;
            // A control too short for the option panel is forced to collapse; the option button
            // stays usable only with a screen area that can grow.
            this.SizeChanged += (_, __) =>
                {
                    if (CollapsableHeight < 0)
                    {
                        _option.Value = false;
                        _button_option.Enabled = _panel != null;
                        return;
                    }
                    _button_option.Enabled = true;
                };
        }

        /// <summary>
        /// Collapsed, the pattern box wraps without scroll bars and every option button is
        /// disabled; expanded, the case button also needs the match toggle, and case is switched
        /// off when match is off.
        /// </summary>
        private void UpdateEnable()
        {
            _textBox_pattern.WordWrap = !_option.Value;
            _textBox_pattern.ScrollBars = _option.Value ?
                ScrollBars.Horizontal : ScrollBars.None;
            _button_regex.Enabled = _option.Value;
            _button_match.Enabled = _option.Value;
            _button_case.Enabled = _option.Value;
            _button_tag.Enabled = _option.Value;
            _button_number.Enabled = _option.Value;
            _button_keep_line.Enabled = _option.Value;
            _button_calc.Enabled = _option.Value;
            _button_import.Enabled = _option.Value;
            _button_export.Enabled = _option.Value;
            if (!_option.Value) return;
            _button_case.Enabled = _match.Value;
            if (!_button_case.Enabled) _case.Value = false;
        }

        /// <summary>
        /// Null when calculation is off or withoutCode is set, which CreateArguments reads as no
        /// number function.
        /// </summary>
        public string GetCode(bool withoutCode = false)
        {
            var code = _calc.Value && !withoutCode ? _textBox_calc.Text : null;
            return code;
        }
        public TagGetter TextTag { get { return _text_tag; } }
        int IIOValue<int>.Value
        {
            get { return OperationInfoConverter.ToInt(_numericUpDown_i.Value); }
            set
            {
                // Clamping keeps out-of-range values from throwing, e.g. 1000000000 becomes
                // 99999999 with the designer limits.
                _numericUpDown_i.Value = TypeInference.Limit(value,
                    OperationInfoConverter.ToInt(_numericUpDown_i.Minimum),
                    OperationInfoConverter.ToInt(_numericUpDown_i.Maximum));
            }
        }
        public StringEditOptions Options
        {
            get
            {
                // The calculation toggle is not part of these flags; it only decides whether code
                // is passed.
                var option = (_regex.Value ? StringEditOptions.UseRegexTag : 0) |
                    (_match.Value ? StringEditOptions.UseMatchTag : 0) |
                    (_case.Value ? StringEditOptions.UseCaseTag : 0) |
                    (_tag.Value ? StringEditOptions.UseTextTag : 0) |
                    (_number.Value ? StringEditOptions.UseNumberTag : 0) |
                    (_keep_line.Value ? StringEditOptions.KeepSameNumberOfLines : 0);
                return option;
            }
        }
        /// <summary>
        /// Example: code i+num is compiled as return(i,line,num)=&gt; i+num ; and invoking the
        /// result yields the function for the number tag series. A null compile result leaves the
        /// arguments without a number function.
        /// </summary>
        public static StringEditArgs CreateArguments(
            string pattern, StringEditOptions option, TagGetter textTag,
            string code, IIOValue<int> value)
        {
            var arg = StringEditArgs
                .FromPattern(pattern, option, textTag);
            if (code != null && value != null)
            {
                var str = "return(i,line,num)=> " + code + " ;";
                var compile_func = __compiler
                    .CompileFunction(str,true,null);
                if(compile_func != null)  arg.NumberTagFunction =
                    StringEditArgs.NumberTagSeries(
                        value,
                        compile_func(),//呼び出し
                        1);
            }
            return arg;
        }
        public StringEditArgs CreateArguments(bool withoutCode = false)
        {
            var arg = CreateArguments
                (_textBox_pattern.Text, Options, _text_tag,
                GetCode(withoutCode), this);
            return arg;
        }
        /// <summary>
        /// Applies only the pattern and flags: calculation turns off, the number resets to 0 and
        /// the code box keeps its text.
        /// </summary>
        public void SetArguments(StringEditArgs arg)
        {
            if (arg == null) return;
            SetArgumentsCore(arg, null, false, 0, null);
        }
        private void SetArgumentsCore(State state)
        {
            if (state == null) return;
            SetArgumentsCore(state.Arguments, state.Text, state.Calculate, state.Number, state.Code);
        }
        private void SetArgumentsCore(
            StringEditArgs arg, string text,
            bool calculate, int number, string code)
        {
            // Null or invalid arguments leave every control unchanged.
            if (arg == null || !arg.IsValid) return;

            _calc.Value = calculate;
            TypeInference.ReturnAs<IIOValue<int>>(this).Value = number;
            if (code != null) _textBox_calc.Text = code;
            // Stored text, when present, wins over the argument pattern.
            _textBox_pattern.Text = text ?? arg.Pattern;
            _regex.Value = arg.Option.UseTagRegex();
            _match.Value = arg.Option.UseTagSearch();
            _case.Value = arg.Option.UseTagUpperLower();
            _tag.Value = arg.Option.UseTagText();
            _number.Value = arg.Option.UseTagNumber();
            _keep_line.Value = arg.Option.KeepNumberOfLine();
        }

        /// <summary>
        /// Empty input is ignored; line breaks become CRLF so the multiline TextBox shows them,
        /// e.g. a\nb and a\r\r\nb both become a\r\nb.
        /// </summary>
        public void SetPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern)) return;
            pattern = pattern.ReplaceByRegexWithoutTags(@"\r*\n", "\r\n");
            _textBox_pattern.Text = pattern;
        }

        public bool ShowOption
        {
            get { return _option.Value; }
            set { _option.Value = value; }
        }

        public static ISelectionWindow<StringEditArgs>
            Dialog(params KeyValuePair<string, Func<int, string>>[] fromLineTags)
        {
            var dialog = new SelectDialog(fromLineTags);
            return dialog;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the split sizes set here are replaced by the constructor and the option
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            _splitContainer0 = new SplitContainer();
            _tableLayoutPanel_text = new TableLayoutPanel();
            _textBox_pattern = new TextBox();
            _button_option = new Button();
            _tableLayoutPanel_option = new TableLayoutPanel();
            label2 = new Label();
            _button_export = new Button();
            _button_import = new Button();
            _button_calc = new Button();
            _button_keep_line = new Button();
            _button_number = new Button();
            _button_tag = new Button();
            _button_case = new Button();
            _button_match = new Button();
            _button_regex = new Button();
            _textBox_calc = new TextBox();
            label1 = new Label();
            _numericUpDown_i = new NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)_splitContainer0).BeginInit();
            _splitContainer0.Panel1.SuspendLayout();
            _splitContainer0.Panel2.SuspendLayout();
            _splitContainer0.SuspendLayout();
            _tableLayoutPanel_text.SuspendLayout();
            _tableLayoutPanel_option.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)_numericUpDown_i).BeginInit();
            SuspendLayout();
            // 
            // _splitContainer0
            // 
            _splitContainer0.Dock = DockStyle.Fill;
            _splitContainer0.FixedPanel = FixedPanel.Panel2;
            _splitContainer0.Location = new Point(0, 0);
            _splitContainer0.Margin = new Padding(0);
            _splitContainer0.Name = "_splitContainer0";
            _splitContainer0.Orientation = Orientation.Horizontal;
            _splitContainer0.Panel1.Controls.Add(_tableLayoutPanel_text);
            _splitContainer0.Panel1MinSize = 40;
            _splitContainer0.Panel2.Controls.Add(_tableLayoutPanel_option);
            _splitContainer0.Panel2MinSize = 140;
            _splitContainer0.Size = new Size(350, 201);
            _splitContainer0.SplitterDistance = 60;
            _splitContainer0.SplitterWidth = 1;
            _splitContainer0.TabIndex = 0;
            // 
            // _tableLayoutPanel_text
            // 
            _tableLayoutPanel_text.ColumnCount = 2;
            _tableLayoutPanel_text.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            _tableLayoutPanel_text.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
            _tableLayoutPanel_text.Controls.Add(_textBox_pattern, 0, 0);
            _tableLayoutPanel_text.Controls.Add(_button_option, 1, 0);
            _tableLayoutPanel_text.Dock = DockStyle.Fill;
            _tableLayoutPanel_text.Location = new Point(0, 0);
            _tableLayoutPanel_text.Margin = new Padding(0);
            _tableLayoutPanel_text.Name = "_tableLayoutPanel_text";
            _tableLayoutPanel_text.RowCount = 2;
            _tableLayoutPanel_text.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            _tableLayoutPanel_text.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            _tableLayoutPanel_text.Size = new Size(350, 60);
            _tableLayoutPanel_text.TabIndex = 0;
            // 
            // _textBox_pattern
            // 
            _textBox_pattern.Dock = DockStyle.Fill;
            _textBox_pattern.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _textBox_pattern.Location = new Point(1, 1);
            _textBox_pattern.Margin = new Padding(1);
            _textBox_pattern.Multiline = true;
            _textBox_pattern.Name = "_textBox_pattern";
            _tableLayoutPanel_text.SetRowSpan(_textBox_pattern, 2);
            _textBox_pattern.Size = new Size(308, 58);
            _textBox_pattern.TabIndex = 0;
            _textBox_pattern.Text = "pattern";
            // 
            // _button_option
            // 
            _button_option.Dock = DockStyle.Fill;
            _button_option.Location = new Point(311, 1);
            _button_option.Margin = new Padding(1);
            _button_option.Name = "_button_option";
            _button_option.Size = new Size(38, 38);
            _button_option.TabIndex = 1;
            _button_option.Text = "△";
            _button_option.UseVisualStyleBackColor = true;
            // 
            // _tableLayoutPanel_option
            // 
            _tableLayoutPanel_option.ColumnCount = 4;
            _tableLayoutPanel_option.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10.00033F));
            _tableLayoutPanel_option.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 23.33078F));
            _tableLayoutPanel_option.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33445F));
            _tableLayoutPanel_option.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33444F));
            _tableLayoutPanel_option.Controls.Add(label2, 2, 3);
            _tableLayoutPanel_option.Controls.Add(_button_export, 3, 2);
            _tableLayoutPanel_option.Controls.Add(_button_import, 2, 2);
            _tableLayoutPanel_option.Controls.Add(_button_calc, 0, 2);
            _tableLayoutPanel_option.Controls.Add(_button_keep_line, 3, 1);
            _tableLayoutPanel_option.Controls.Add(_button_number, 2, 1);
            _tableLayoutPanel_option.Controls.Add(_button_tag, 0, 1);
            _tableLayoutPanel_option.Controls.Add(_button_case, 3, 0);
            _tableLayoutPanel_option.Controls.Add(_button_match, 2, 0);
            _tableLayoutPanel_option.Controls.Add(_button_regex, 0, 0);
            _tableLayoutPanel_option.Controls.Add(_textBox_calc, 3, 3);
            _tableLayoutPanel_option.Controls.Add(label1, 0, 3);
            _tableLayoutPanel_option.Controls.Add(_numericUpDown_i, 1, 3);
            _tableLayoutPanel_option.Dock = DockStyle.Fill;
            _tableLayoutPanel_option.Location = new Point(0, 0);
            _tableLayoutPanel_option.Margin = new Padding(0);
            _tableLayoutPanel_option.Name = "_tableLayoutPanel_option";
            _tableLayoutPanel_option.RowCount = 4;
            _tableLayoutPanel_option.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33332F));
            _tableLayoutPanel_option.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33334F));
            _tableLayoutPanel_option.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33334F));
            _tableLayoutPanel_option.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            _tableLayoutPanel_option.Size = new Size(350, 140);
            _tableLayoutPanel_option.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Dock = DockStyle.Fill;
            label2.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label2.Location = new Point(116, 119);
            label2.Margin = new Padding(0);
            label2.Name = "label2";
            label2.Size = new Size(116, 21);
            label2.TabIndex = 16;
            label2.Text = "(i, line, num) =>";
            label2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // _button_export
            // 
            _button_export.Dock = DockStyle.Fill;
            _button_export.Location = new Point(232, 79);
            _button_export.Margin = new Padding(0);
            _button_export.Name = "_button_export";
            _button_export.Size = new Size(118, 40);
            _button_export.TabIndex = 13;
            _button_export.Text = "-";
            _button_export.UseVisualStyleBackColor = true;
            // 
            // _button_import
            // 
            _button_import.Dock = DockStyle.Fill;
            _button_import.Location = new Point(116, 79);
            _button_import.Margin = new Padding(0);
            _button_import.Name = "_button_import";
            _button_import.Size = new Size(116, 40);
            _button_import.TabIndex = 12;
            _button_import.Text = "-";
            _button_import.UseVisualStyleBackColor = true;
            // 
            // _button_calc
            // 
            _tableLayoutPanel_option.SetColumnSpan(_button_calc, 2);
            _button_calc.Dock = DockStyle.Fill;
            _button_calc.Location = new Point(0, 79);
            _button_calc.Margin = new Padding(0);
            _button_calc.Name = "_button_calc";
            _button_calc.Size = new Size(116, 40);
            _button_calc.TabIndex = 11;
            _button_calc.Text = "-";
            _button_calc.UseVisualStyleBackColor = true;
            // 
            // _button_keep_line
            // 
            _button_keep_line.Dock = DockStyle.Fill;
            _button_keep_line.Location = new Point(232, 39);
            _button_keep_line.Margin = new Padding(0);
            _button_keep_line.Name = "_button_keep_line";
            _button_keep_line.Size = new Size(118, 40);
            _button_keep_line.TabIndex = 7;
            _button_keep_line.Text = "-";
            _button_keep_line.UseVisualStyleBackColor = true;
            // 
            // _button_number
            // 
            _button_number.Dock = DockStyle.Fill;
            _button_number.Location = new Point(116, 39);
            _button_number.Margin = new Padding(0);
            _button_number.Name = "_button_number";
            _button_number.Size = new Size(116, 40);
            _button_number.TabIndex = 6;
            _button_number.Text = "-";
            _button_number.UseVisualStyleBackColor = true;
            // 
            // _button_tag
            // 
            _tableLayoutPanel_option.SetColumnSpan(_button_tag, 2);
            _button_tag.Dock = DockStyle.Fill;
            _button_tag.Location = new Point(0, 39);
            _button_tag.Margin = new Padding(0);
            _button_tag.Name = "_button_tag";
            _button_tag.Size = new Size(116, 40);
            _button_tag.TabIndex = 5;
            _button_tag.Text = "-";
            _button_tag.UseVisualStyleBackColor = true;
            // 
            // _button_case
            // 
            _button_case.Dock = DockStyle.Fill;
            _button_case.Location = new Point(232, 0);
            _button_case.Margin = new Padding(0);
            _button_case.Name = "_button_case";
            _button_case.Size = new Size(118, 39);
            _button_case.TabIndex = 4;
            _button_case.Text = "-";
            _button_case.UseVisualStyleBackColor = true;
            // 
            // _button_match
            // 
            _button_match.Dock = DockStyle.Fill;
            _button_match.Location = new Point(116, 0);
            _button_match.Margin = new Padding(0);
            _button_match.Name = "_button_match";
            _button_match.Size = new Size(116, 39);
            _button_match.TabIndex = 3;
            _button_match.Text = "-";
            _button_match.UseVisualStyleBackColor = true;
            // 
            // _button_regex
            // 
            _tableLayoutPanel_option.SetColumnSpan(_button_regex, 2);
            _button_regex.Dock = DockStyle.Fill;
            _button_regex.Location = new Point(0, 0);
            _button_regex.Margin = new Padding(0);
            _button_regex.Name = "_button_regex";
            _button_regex.Size = new Size(116, 39);
            _button_regex.TabIndex = 2;
            _button_regex.Text = "-";
            _button_regex.UseVisualStyleBackColor = true;
            // 
            // _textBox_calc
            // 
            _textBox_calc.Dock = DockStyle.Bottom;
            _textBox_calc.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _textBox_calc.Location = new Point(232, 120);
            _textBox_calc.Margin = new Padding(0);
            _textBox_calc.Name = "_textBox_calc";
            _textBox_calc.Size = new Size(118, 20);
            _textBox_calc.TabIndex = 14;
            _textBox_calc.Text = "i+num";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Dock = DockStyle.Fill;
            label1.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.Location = new Point(0, 119);
            label1.Margin = new Padding(0);
            label1.Name = "label1";
            label1.Size = new Size(35, 21);
            label1.TabIndex = 15;
            label1.Text = "i =";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // _numericUpDown_i
            // 
            _numericUpDown_i.BorderStyle = BorderStyle.None;
            _numericUpDown_i.Dock = DockStyle.Fill;
            _numericUpDown_i.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _numericUpDown_i.Location = new Point(35, 123);
            _numericUpDown_i.Margin = new Padding(0, 4, 0, 0);
            _numericUpDown_i.Maximum = 99999999m;
            _numericUpDown_i.Minimum = -99999999m;
            _numericUpDown_i.Name = "_numericUpDown_i";
            _numericUpDown_i.Size = new Size(81, 16);
            _numericUpDown_i.TabIndex = 17;
            // 
            // StringEditBox
            // 
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(_splitContainer0);
            Margin = new Padding(0);
            Name = "StringEditBox";
            Size = new Size(350, 201);
            _splitContainer0.Panel1.ResumeLayout(false);
            _splitContainer0.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)_splitContainer0).EndInit();
            _splitContainer0.ResumeLayout(false);
            _tableLayoutPanel_text.ResumeLayout(false);
            _tableLayoutPanel_text.PerformLayout();
            _tableLayoutPanel_option.ResumeLayout(false);
            _tableLayoutPanel_option.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)_numericUpDown_i).EndInit();
            ResumeLayout(false);
        }


        /// <summary>
        /// Hosts the editor filling its window area and saves the state list through Exit when the
        /// form closes.
        /// </summary>
        class SelectDialog : SelectForm, ISelectionWindow<StringEditArgs>
        {
            readonly StringEditBox _box;

            public SelectDialog(params KeyValuePair<string, Func<int, string>>[] fromLineTags)
            {
                _box = new StringEditBox(this.WindowArea(), fromLineTags);

                this.AddFillControl(_box);
                this.FormClosing += (_, __) => _box.Exit();
            }

            public StringEditArgs Item
            {
                // The getter includes the code, so reading Item compiles the expression when
                // calculation is on.
                get { return _box.CreateArguments(false); }
                set
                {
                    // Null or invalid values are ignored, leaving the editor as it was.
                    if(value!=null && value.IsValid)
                        _box.SetArguments(value);
                }
            }
            DialogResult ISelectionWindow.DialogResult { get { return DialogResult; } }
        }
    }
}
