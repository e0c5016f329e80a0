/*
 * A WinForms control for editing a search pattern with a grid of option buttons, which turns the
 * pattern and options into StringSearchArgs. Each option is a ValueWatcher<bool> tied to one
 * button. The watchers' change events restyle the buttons, enforce which options can be combined,
 * and test the text as a regex. The option grid either sits in the lower split panel or is folded
 * under the toggle button, and the host is resized through IOnScreen. Saved states load from a
 * ListSelectionForm at construction and are written back by Exit.
 */
using PelsaVan.Text;
using System;
using System.Windows.Forms;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.ComponentModel;
using PelsaVan.Drawing;
using System.Drawing;
using System.Text.RegularExpressions;
using PelsaVan.Runtime.Serialization;

namespace PelsaVan.Windows.Forms
{
	public class StringSearchBox : UserControl
	{
		/// <summary>
		/// Phase 0 of CreateRegexPattern prefixes each of these characters with a backslash. The
		/// backslash is listed first; if it were replaced after the others, the backslashes they
		/// add would be doubled.
		/// </summary>
		internal const string __regex_pattern_chars = "\\()[]{}.+-*?|^$";

		/// <summary>
		/// Builds a one-line summary: nine one-character columns, one per option, each a space when
		/// off, then "/" and the pattern. For example, with only UseRegex on and IgnoreCase on,
		/// every column but the seventh is a space. Null or invalid args give just text, or "" when
		/// text is null.
		/// </summary>
		public static string ToString(StringSearchArgs args, string text = null, bool linesPattern = false)
		{
			var result = "";
			if (args != null && args.IsValid)
			{
				// The case and backward columns are inverted: they are marked when IgnoreCase or
				// Forward is off.
				result += !args.Option.IgnoreCase() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.CheckCase) : " ";
				result += args.Option.EachLine() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.EachLine) : " ";
				result += linesPattern ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.LinesPattern) : " ";
				result += args.Option.AsWord() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.AsWord) : " ";
				result += args.Option.Multiline() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.MultiLine) : " ";
				result += args.Option.IgnorePatternWhitespace() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.IgnoreWhite) : " ";
				result += args.Option.UseRegex() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.UseRegex) : " ";
				result += args.Option.Singleline() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.SingleLine) : " ";
				result += !args.Option.Forward() ? SetChar(StaticSerializableResource<ReplaceInterface>.Data.Backward) : " ";
				// The stored pattern wins; text is used only when Pattern is null.
				result = result + "/" + (args.Pattern ?? text ?? "");
			}
			else result = result + (text ?? "");
			return result;
		}

		/// <summary>
		/// Reduces a label to its first non-blank character, so each column in ToString is exactly
		/// one character wide. For example, "  Regex " gives "R", and null or blank gives " ".
		/// </summary>
		internal static string SetChar(string text)
		{
			// ボタンに区別して表示.
			var result = string.IsNullOrWhiteSpace(text) ? " " : text.Trim().Substring(0, 1);
			return result;
		}

		/// <summary>
		/// One saved entry in the list: the arguments, the raw text box text and the lines-pattern
		/// flag.
		/// </summary>
		[Serializable]
		sealed class State
			: PelsaVanCore.ElementValue<State>
		{
			public StringSearchArgs Arguments;
			public string Text;
			public State()
			{
			}
			public bool LinesPattern = true;

			/// <summary>
			/// Compares the flag and text first, then the arguments by pattern and option. An
			/// invalid argument set counts as equal to any other invalid one, whatever its pattern.
			/// </summary>
			public override bool Equals(State other)
			{
				if (other == null) return false;
				var result = LinesPattern == other.LinesPattern && Text == other.Text;
				if (!result) return false;

				if (Arguments == null) return other.Arguments == null;
				if (!Arguments.IsValid) return !other.Arguments.IsValid;
				result = result && Arguments.Pattern == other.Arguments.Pattern && (Arguments.Option == other.Arguments.Option);
				return result;
			}
			/// <summary>
			/// Mirrors Equals: null or invalid arguments add 0, so entries that Equals treats as
			/// the same hash alike.
			/// </summary>
			public override int GetHashCode()
			{
				var code = (Arguments == null || !Arguments.IsValid) ? 0 :
					(Arguments.Pattern.GetHashCode() ^ Arguments.Option.GetHashCode());
				int result = code ^ (Text == null ? 0 : Text.GetHashCode()) ^ LinesPattern.GetHashCode();
				return result;
			}
			/// <summary>
			/// Used for display in the list, so only the first line of the summary is kept, or ""
			/// when there is none.
			/// </summary>
			public override string ToString()
			{
				// 表示用なので、1行.
				var result = StringSearchBox.ToString(Arguments, Text, LinesPattern);
				return result.SplitToLines().FirstOrDefault("");
			}
		}

		/// <summary>
		/// Holds the saved states; it is imported in SetList and exported in Exit.
		/// </summary>
		ListSelectionForm<State> _list_form = new ListSelectionForm<State>();

		/// <summary>
		/// Called at the end of the private constructor, after every watcher exists. Binds the list
		/// window's visibility to _list_visible, loads the saved list and applies its top entry. It
		/// also wires Import to show the list, Export to store the current state, and a selection
		/// in the list to load that state.
		/// </summary>
		void SetList()
		{
			WindowForms.SetSyncVisible(_list_visible, _list_form);
			_list_form.ImportList();
			SetArgumentsCore(_list_form.TopItem);
			_button_import.Click += (_, __) => _list_visible.Value = true;
			_button_export.Click += (_, __) =>
			{
				var state = CreateCurrentState();
				// Only valid arguments are stored from the export button.
				if (state.Arguments.IsValid) _list_form.Item = state;
			};
			_list_form.ItemSelected += () => SetArgumentsCore(_list_form.Item);
		}

		/// <summary>
		/// Text is kept apart from Arguments because CreateArguments may drop comment lines from
		/// the pattern. Keeping Text lets a restored entry show exactly what was typed.
		/// </summary>
		State CreateCurrentState()
		{
			return new State
			{
				LinesPattern = _lines_pattern.Value,
				Text = _textBox_pattern.Text,
				Arguments = CreateArguments(),
			};
		}

		/// <summary>
		/// Called from the dialog's FormClosing. Unlike the export button, it stores the current
		/// state without checking validity, then writes the list and hides the list window.
		/// </summary>
		public void Exit()
		{
			_list_form.Item = CreateCurrentState();
			_list_form.ExportList();
			_list_visible.Value = false;
		}

		/// <summary>
		/// Relabels every button: full text while the option grid is shown, and only the first
		/// character (via SetChar) while it is folded.
		/// </summary>
		void UpdateText()
		{
			SetText(_button_check_case, StaticSerializableResource<ReplaceInterface>.Data.CheckCase);
			SetText(_button_each_line, StaticSerializableResource<ReplaceInterface>.Data.EachLine);
			SetText(_button_lines_pattern, StaticSerializableResource<ReplaceInterface>.Data.LinesPattern);
			SetText(_button_as_word, StaticSerializableResource<ReplaceInterface>.Data.AsWord);
			SetText(_button_multi_line, StaticSerializableResource<ReplaceInterface>.Data.MultiLine);
			SetText(_button_ignore_white, StaticSerializableResource<ReplaceInterface>.Data.IgnoreWhite);
			SetText(_button_regex, StaticSerializableResource<ReplaceInterface>.Data.UseRegex);
			SetText(_button_single_line, StaticSerializableResource<ReplaceInterface>.Data.SingleLine);
			SetText(_button_backward, StaticSerializableResource<ReplaceInterface>.Data.Backward);
			SetText(_button_to_regex, StaticSerializableResource<ReplaceInterface>.Data.ToRegex);
			SetText(_button_import, StaticSerializableResource<ReplaceInterface>.Data.ActionImport);
			SetText(_button_export, StaticSerializableResource<ReplaceInterface>.Data.ActionExport);
		}

		/// <summary>
		/// Label length follows _option, so this must run again whenever _option changes; the
		/// SetSync handler does that.
		/// </summary>
		void SetText(Button button, string text)
		{
			button.Text = _option.Value ? text : SetChar(text);
		}

		/// <summary>
		/// Builds the pattern box's context menu. The regex snippet items are enabled only while
		/// _regex is on. The group item wraps the selection in parentheses. Cut, copy and paste are
		/// always enabled.
		/// </summary>
		void MakeMenu()
		{
			var menu = new ContextMenuStrip();
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternAnyChar, @"."));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternSpaces, @"\s+"));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternLineHead, "^"));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternLineTail, "$"));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternWord, @"\b\w+\b"));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternNum, @"((\+|-|)\d+)(\.\d*|)"));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternInt, @"[0-9]{1,3}(,[0-9]{3})*"));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternHtmlTag, @"<a\s+("".*?""|'.*?'|[^""'])*?>(.*?)</a>"));
			menu.Items.Add(MakeMenu(_textBox_pattern, _regex, StaticSerializableResource<ReplaceInterface>.Data.PatternGroup, "( )", (_, __) =>
			{
				// Inserts ")" after the selection before "(" in front of it, so the first insert
				// does not shift pos. For example, "abc" with "b" selected (pos 1, len 1) becomes
				// "a(b)c", and b stays selected at position 2. With no selection, "()" is inserted
				// and the caret lands between the two.
				int pos = _textBox_pattern.SelectionStart;
				var len = _textBox_pattern.SelectionLength;
				var pattern = _textBox_pattern.Text;
				if (len > 0) pattern = pattern.Insert(pos + len, ")").Insert(pos, "(");
				else pattern = pattern.Insert(pos, "()");
				pos++;
				_textBox_pattern.Text = pattern;
				_textBox_pattern.Select(pos, len);
			}));
			menu.Items.Add(new ToolStripSeparator { Height = 5 });

			menu.Items.Add(MakeMenu(StaticSerializableResource<ReplaceInterface>.Data.ActionCut, (_, __) => _textBox_pattern.Cut()));
			menu.Items.Add(MakeMenu(StaticSerializableResource<ReplaceInterface>.Data.ActionCopy, (_, __) => _textBox_pattern.Copy()));
			menu.Items.Add(MakeMenu(StaticSerializableResource<ReplaceInterface>.Data.ActionPaste, (_, __) => _textBox_pattern.Paste()));

			menu.ShowImageMargin = false;
			menu.Width = 400;
			_textBox_pattern.ContextMenuStrip = menu;
		}
		/// <summary>
		/// The label reads "text : pattern". The default handler inserts the pattern at the caret
		/// without replacing the selection, then selects the inserted text.
		/// </summary>
		internal static ToolStripItem MakeMenu(TextBox textbox, ValueWatcher<bool> rependOn, string text, string pattern, EventHandler handle = null)
		{
			var item = MakeMenu(text + " : " + pattern,
				handle ?? ((_, __) =>
				{
					int pos = textbox.SelectionStart;
					textbox.Text = textbox.Text.Insert(pos, pattern);
					textbox.Select(pos, pattern.Length);
				}));
			// The handler stays subscribed for the watcher's lifetime. The next line sets the
			// starting state, because the handler only runs on later changes.
			rependOn.ValueChanged += () => item.Enabled = rependOn.Value;
			item.Enabled = rependOn.Value;
			return item;
		}
		internal static ToolStripItem MakeMenu(string text, EventHandler handle)
		{
			var item = new ToolStripButton();
			item.Text = text;
			item.Click += handle;
			return item;
		}

		/// <summary>
		/// Layout heights: ButtonHeight is the option button plus its 1-pixel margins. With the
		/// designer values, CriticalHeight is 160 + 1 + 40 = 201. CollapsableHeight is negative
		/// when the control is too short for the option grid.
		/// </summary>
		int ButtonHeight { get { return _button_option.Height + 2; } }
		int Panel2MinHeight { get { return 160; } }
		int CriticalHeight { get { return Panel2MinHeight + _splitContainer0.SplitterWidth + ButtonHeight; } }
		int CollapsableHeight { get { return this.Height - CriticalHeight; } }

		/// <summary>
		/// The watchers must exist before ___SetSync and SetSync subscribe to them. Setting _option
		/// to true then runs the SetSync handler, which places the grid and labels the buttons. The
		/// starting size is 350 by CriticalHeight + 10, which is 211 with the designer values.
		/// </summary>
		StringSearchBox()
		{
			InitializeComponent();

			// ボタンon/off のための状態管理.
			_check_case = new ValueWatcher<bool>();
			_each_line = new ValueWatcher<bool>();
			_lines_pattern = new ValueWatcher<bool>();
			_regex = new ValueWatcher<bool>();
			_multi_line = new ValueWatcher<bool>();
			_ignore_white = new ValueWatcher<bool>();
			_as_word = new ValueWatcher<bool>();
			_single_line = new ValueWatcher<bool>();
			_backward = new ValueWatcher<bool>();
			_option = new ValueWatcher<bool>();
			_list_visible = new ValueWatcher<bool>();

			___SetSync(_check_case, _button_check_case);
			___SetSync(_each_line, _button_each_line);
			___SetSync(_lines_pattern, _button_lines_pattern);
			___SetSync(_regex, _button_regex);
			___SetSync(_multi_line, _button_multi_line);
			___SetSync(_ignore_white, _button_ignore_white);
			___SetSync(_as_word, _button_as_word);
			___SetSync(_single_line, _button_single_line);
			___SetSync(_backward, _button_backward);
			SetSync();

			_option.Value = true;

			// 大きさ初期化.
			this.Size = new System.Drawing.Size(350, CriticalHeight + 10);
			// Pushes the splitter as far down as the minimum panel sizes allow. Any exception goes
			// to Inform instead of propagating.
			try { _splitContainer0.SplitterDistance = this.Height; }
			catch (Exception error) { error.Inform(); }

			_textBox_pattern.TextChanged += (_, __) => CheckChangedText();
			_button_to_regex.Click += (_, __) => this.CreateRegexPattern();

			SetList();
		}

		readonly IOnScreen _panel;
		readonly ValueWatcher<bool> _check_case, _each_line, _lines_pattern, _regex,
			_multi_line, _ignore_white, _as_word, _single_line, _backward, _option,
			_list_visible;
		/// <summary>
		/// strictEachLine pins EachLine on and marks the watcher unchangeable. UpdateEnable reads
		/// Changable, so the button stays disabled. MakeMenu runs here, after _regex exists in the
		/// chained constructor.
		/// </summary>
		public StringSearchBox(IOnScreen panel, bool strictEachLine = false)
			: this()
		{
			_panel = panel;
			if (strictEachLine)
			{
				_button_each_line.Enabled = false;
				_each_line.Value = true;
				_each_line.Changable = false;
			}
			MakeMenu();
		}

		/// <summary>
		/// A click flips the watcher, and each change restyles the button. The highlight colour is
		/// shown only while the button is also enabled. No styling is applied at hookup, only on
		/// the next change.
		/// </summary>
		internal static void ___SetSync(ValueWatcher<bool> value, Button button)
		{
			button.Click += (_, __) => value.Value = !value.Value;
			value.ValueChanged += () =>
			{
				button.BackColor = value.Value ? Color.Azure : SystemColors.Control;
				button.ForeColor = value.Value && button.Enabled ? Color.BlueViolet : SystemColors.ControlText;
				button.FlatStyle = value.Value ? FlatStyle.Flat : FlatStyle.Standard;
			};
		}
		/// <summary>
		/// Toggling _option moves the option grid into Panel2 when expanded, or into cell (1,1)
		/// beside the pattern box when folded. Row 3 (to-regex, import, export) gets ButtonHeight
		/// when expanded and 0 when folded. On expand the host grows by any shortfall: with Height
		/// 150 and CriticalHeight 201 it grows by 51. On fold the host shrinks to twice
		/// ButtonHeight.
		/// </summary>
		void SetSync()
		{
			_button_option.Click += (_, __) => _option.Value = !_option.Value;
			_option.ValueChanged += () =>
			{
				try
				{
					_button_option.Text = _option.Value ? "△" : "▽";
					if (_option.Value)
					{
						_tableLayoutPanel_text.Controls.Remove(_tableLayoutPanel_option);
						_tableLayoutPanel_option.RowStyles[3].SizeType = SizeType.Absolute;
						_tableLayoutPanel_option.RowStyles[3].Height = ButtonHeight;
						_splitContainer0.Panel2Collapsed = false;
						_splitContainer0.Panel2MinSize = Panel2MinHeight;
						_splitContainer0.Panel2.Controls.Add(_tableLayoutPanel_option);

						if (_panel != null && this.Visible && CollapsableHeight < 0)
							_panel.OnScreenSize = _panel.OnScreenSize.Add(0, -CollapsableHeight);
					}
					else
					{
						_splitContainer0.Panel2.Controls.Remove(_tableLayoutPanel_option);
						_splitContainer0.Panel2MinSize = 1;
						_splitContainer0.Panel2Collapsed = true;
						_tableLayoutPanel_option.RowStyles[3].SizeType = SizeType.Absolute;
						_tableLayoutPanel_option.RowStyles[3].Height = 0;
						_tableLayoutPanel_text.Controls.Add(_tableLayoutPanel_option, 1, 1);

						if (_panel != null && this.Visible)
							_panel.OnScreenSize = _panel.OnScreenSize.Add(0, -this.Height + ButtonHeight * 2);
					}
					// The splitter is set once after all layout changes, because SplitContainer's
					// own resize events make earlier adjustments unreliable.
					_splitContainer0.SplitterDistance = this.Height;
					// SplitContainer 内でサイズ調整する時は裏でイベント回ってたりしてタイミングが信用できないのでここでまとめて調整.
				}
				catch (Exception error) { error.Inform(); }
				UpdateEnable();
				UpdateText();
			};

			// These three watchers decide which buttons are enabled. The explicit OnValueChanged
			// runs UpdateEnable once so word wrap and scroll bars start out matching
			// _lines_pattern.
			_regex.ValueChanged += UpdateEnable;
			_each_line.ValueChanged += UpdateEnable;
			_lines_pattern.ValueChanged += UpdateEnable;
			_lines_pattern.OnValueChanged();
			// When the control is too short, the grid folds. The option button stays enabled only
			// if a host panel exists that can be enlarged to make room.
			this.SizeChanged += (_, __) =>
			{
				if (CollapsableHeight < 0)
				{
					_option.Value = false;
					_button_option.Enabled = _panel != null;
				}
				else _button_option.Enabled = true;
			};
		}

		/// <summary>
		/// First every button follows _option; while folded it returns early. Otherwise the
		/// dependency rules apply: As Word only without regex, Ignore White only with lines
		/// pattern. Multi-line and single-line can be chosen only with regex and without each-line;
		/// otherwise they are forced to regex AND each-line. For example, regex plus each-line
		/// disables both and forces them on.
		/// </summary>
		void UpdateEnable()
		{
			_textBox_pattern.WordWrap = !_lines_pattern.Value;
			_textBox_pattern.ScrollBars = _lines_pattern.Value ? ScrollBars.Horizontal : ScrollBars.None;

			_button_check_case.Enabled = _option.Value;
			_button_each_line.Enabled = _option.Value && _each_line.Changable;
			_button_lines_pattern.Enabled = _option.Value;
			_button_as_word.Enabled = _option.Value;
			_button_multi_line.Enabled = _option.Value;
			_button_ignore_white.Enabled = _option.Value;
			_button_regex.Enabled = _option.Value;
			_button_single_line.Enabled = _option.Value;
			_button_backward.Enabled = _option.Value;
			_button_to_regex.Enabled = _option.Value;
			_button_export.Enabled = _option.Value;
			_button_import.Enabled = _option.Value;
			if (!_option.Value) return; // 子が何か変わっても意味無し.

			_button_as_word.Enabled = !_regex.Value;
			if (!_button_as_word.Enabled) _as_word.Value = false;
			_button_multi_line.Enabled = _regex.Value && !_each_line.Value;
			if (!_button_multi_line.Enabled) _multi_line.Value = _regex.Value && _each_line.Value;
			_button_single_line.Enabled = _regex.Value && !_each_line.Value;
			if (!_button_single_line.Enabled) _single_line.Value = _regex.Value && _each_line.Value;
			_button_ignore_white.Enabled = _lines_pattern.Value;
			if (!_button_ignore_white.Enabled) _ignore_white.Value = false;
			_button_to_regex.Enabled = _regex.Value;

			CheckChangedText();
		}

		/// <summary>
		/// Any edit resets _parse_phase, so the to-regex steps start over. When lines pattern is
		/// off, line breaks are stripped; that assignment raises TextChanged again, but the second
		/// pass finds nothing to remove. With regex on, a pattern that fails to compile turns the
		/// text red and is reported through Inform.
		/// </summary>
		void CheckChangedText()
		{
			_parse_phase = 0;
			if (!_lines_pattern.Value) _textBox_pattern.Text = _textBox_pattern.Text.Replace("\r", "").Replace("\n", "");
			var color = System.Drawing.SystemColors.ControlText;
			if (_regex.Value)
			{
				try { new System.Text.RegularExpressions.Regex(_textBox_pattern.Text, Options.RegexOption()); }
				catch (Exception error) { error.Inform(); color = System.Drawing.Color.Red; }
			}
			_textBox_pattern.ForeColor = color;
		}

		int _parse_phase;
		void CreateRegexPattern()
		{
			// The phase is saved before the text is assigned because that assignment raises
			// TextChanged, and CheckChangedText resets _parse_phase to 0. Each click then advances
			// one step.
			var phase = _parse_phase + 1;
			var text = CreateRegexPattern(_textBox_pattern.Text, _parse_phase);
			_textBox_pattern.Text = text;
			_parse_phase = phase;
		}
		/// <summary>
		/// Phase 0 escapes metacharacters, so "a.b" becomes "a\.b". Phase 1 turns whitespace runs
		/// into \s+ and line-break runs into \s*\n. Phase 2 turns runs of word characters into
		/// character classes. Any other phase returns the text unchanged.
		/// </summary>
		public static string CreateRegexPattern(string text, int phase)
		{
			switch (phase)
			{
				case 0: // 制御文字(実値)をエスケープ.
					__regex_pattern_chars.Eval(c => text = text.Replace("" + c, @"\" + c));
					break;
				case 1: // 空白をコントロールコードとして置き換え.
					text = text.ReplaceByRegexWithoutTags(@"\s*\n", @"\s*\n").ReplaceByRegexWithoutTags(@"\s+", @"\s+");
					break;
				case 2: // キャラクタクラス化.
					// This string builds the match pattern before onMatch runs. Reassigning w
					// inside the lambda therefore changes only the per-match class, not the
					// pattern used to find matches.
					string w = @"[_a-zA-Z0-9]";
					MatchEvaluator onMatch = m =>
					{
						string result = "_";
						var c = m.Value[0];
						if ('A' <= c && c <= 'Z') result = "[A-Z]";
						else if ('a' <= c && c <= 'z') result = "[a-z]";
						else if ('0' <= c && c <= '9') result = "[0-9]";

						// A one-character run gives just its class. For example, "abc" gives
						// [a-z]{3}, and "ab12" gives ([a-z][a-z0-9]{3}). A leading underscore or
						// digit picks "_" or [0-9] as the first part.
						if (m.Length == 1) return result;
						w = "";
						if (m.Value.Contains('_')) w = "_";
						if (m.Value.Any(_c => 'a' <= _c && _c <= 'z')) w += "a-z";
						if (m.Value.Any(_c => 'A' <= _c && _c <= 'Z')) w += "A-Z";
						if (m.Value.Any(_c => '0' <= _c && _c <= '9')) w += "0-9";
						w = "[" + w + "]";

						if (result == w) return result + "{" + m.Length + "}";
						return "(" + result + w + "{" + (m.Length - 1) + "})";
					};
					// \s*\n and \s+ are swapped for placeholders with no word characters first, so
					// their letters s and n are not turned into classes, and are restored
					// afterwards.
					text = text.Replace(@"\s*\n", @"\\%$%\\").Replace(@"\s+", @"\\%%\\").ReplaceByRegex(w + @"+", onMatch).Replace(@"\\%%\\", @"\s+").Replace(@"\\%$%\\", @"\s*\n");
					break;
			}

			return text;
		}

		public StringSearchOptions Options
		{
			get
			{
				// Check Case maps to the absence of IgnoreCase, and Backward maps to
				// BackwardSearch.
				var result = (_each_line.Value ? StringSearchOptions.EachLine : (StringSearchOptions)0)
					| (_as_word.Value ? StringSearchOptions.AsWord : (StringSearchOptions)0)
					| (_backward.Value ? StringSearchOptions.BackwardSearch : (StringSearchOptions)0)
					| (_check_case.Value ? StringSearchOptions.None : StringSearchOptions.IgnoreCase)
					| (_ignore_white.Value ? StringSearchOptions.IgnorePatternWhitespace : (StringSearchOptions)0)
					| (_regex.Value ? StringSearchOptions.UseRegex : (StringSearchOptions)0)
					| (_multi_line.Value ? StringSearchOptions.Multiline : (StringSearchOptions)0)
					| (_single_line.Value ? StringSearchOptions.Singleline : 0);
				return result;
			}
		}

		public StringSearchArgs CreateArguments()
		{
			var pattern = _textBox_pattern.Text;
			// In plain-text mode with Ignore White on, lines that start with "#" after trimming
			// are dropped. For example, "foo", "# note", "bar" keeps foo and bar.
			if (!_regex.Value && _ignore_white.Value) // Regex だと逆効果.
			{
				// コメント行のスキップ.
				pattern = pattern.SplitToLines().Where(line => !line.Trim().StartsWith("#")).ToSingleString();
			}
			var arg = StringSearchArgs.FromPattern(pattern, Options);
			return arg;
		}
		/// <summary>
		/// Null is ignored. Lines-pattern mode turns on when the pattern contains a line break, and
		/// the pattern itself is shown because text is null.
		/// </summary>
		public void SetArguments(StringSearchArgs arg)
		{
			if (arg == null) return;
			SetArgumentsCore(arg, null, arg.Pattern.Contains('\n'));
		}
		void SetArgumentsCore(State state)
		{
			if (state == null) return;
			SetArgumentsCore(state.Arguments, state.Text, state.LinesPattern);
		}
		/// <summary>
		/// _lines_pattern is set before the text so the TextChanged check does not strip the line
		/// breaks from a multi-line pattern. Invalid arguments leave the control unchanged.
		/// </summary>
		void SetArgumentsCore(StringSearchArgs arg, string text, bool linesPattern)
		{
			if (arg == null || !arg.IsValid) return;
			_lines_pattern.Value = linesPattern;
			_ignore_white.Value = arg.Option.IgnorePatternWhitespace();
			_textBox_pattern.Text = text ?? arg.Pattern;
			_regex.Value = arg.Option.UseRegex();
			_each_line.Value = arg.Option.EachLine();
			_multi_line.Value = arg.Option.Multiline();
			_single_line.Value = arg.Option.Singleline();
			_check_case.Value = !arg.Option.IgnoreCase();
			_as_word.Value = arg.Option.AsWord();
			_backward.Value = arg.Option.RightToLeft();
		}

		/// <summary>
		/// Null or empty input is ignored. Line breaks are normalised to \r\n. In regex mode,
		/// phases 0 and 1 run here, and _parse_phase is set to 2 after the text assignment has
		/// reset it.
		/// </summary>
		public void SetPattern(string pattern)
		{
			if (!string.IsNullOrEmpty(pattern))
			{
				// 改行を揃えておく, "\r*\n" -> "\r\n".
				pattern = pattern.ReplaceByRegexWithoutTags(@"\r*\n", "\r\n");

				if (_regex.Value)
				{
					pattern = CreateRegexPattern(pattern, 0);
					pattern = CreateRegexPattern(pattern, 1);
				}

				_textBox_pattern.Text = pattern;
				if (_regex.Value) _parse_phase = 2;
			}
		}

		public bool ShowOption { get { return _option.Value; } set { _option.Value = value; } }

		/// <summary>ダイアログ作成のお手伝い.</summary>
		public static ISelectionWindow<StringSearchArgs> Dialog(bool strictEachLine = false)
		{
			return new SelectDialog(strictEachLine);
		}

		/// <summary>
		/// Passes itself as the IOnScreen host so the box can resize the dialog, and saves the list
		/// through Exit when closing.
		/// </summary>
		class SelectDialog
			: SelectForm, ISelectionWindow<StringSearchArgs>
		{
			readonly StringSearchBox _box;
			public SelectDialog(bool strictEachLine)
			{
				_box = new StringSearchBox(this, strictEachLine);
				AddFillControl(_box);
				FormClosing += (_, __) => _box.Exit();
			}

			public StringSearchArgs Item
			{
				get
				{
					// Rebuilt from the controls on each read. The setter ignores null or invalid
					// arguments.
					return _box.CreateArguments();
				}
				set
				{
					if (value != null && value.IsValid) _box.SetArguments(value);
				}
			}
			DialogResult ISelectionWindow.DialogResult { get { return this.DialogResult; } }
		}

		System.ComponentModel.IContainer components = null;
		System.Windows.Forms.SplitContainer _splitContainer0;
		System.Windows.Forms.TableLayoutPanel _tableLayoutPanel_text;
		System.Windows.Forms.Button _button_option;
		System.Windows.Forms.TextBox _textBox_pattern;
		System.Windows.Forms.TableLayoutPanel _tableLayoutPanel_option;
		System.Windows.Forms.Button _button_export;
		System.Windows.Forms.Button _button_import;
		System.Windows.Forms.Button _button_to_regex;
		System.Windows.Forms.Button _button_backward;
		System.Windows.Forms.Button _button_single_line;
		System.Windows.Forms.Button _button_regex;
		System.Windows.Forms.Button _button_ignore_white;
		System.Windows.Forms.Button _button_multi_line;
		System.Windows.Forms.Button _button_as_word;
		System.Windows.Forms.Button _button_lines_pattern;
		System.Windows.Forms.Button _button_each_line;
		System.Windows.Forms.Button _button_check_case;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: Panel2 is fixed, with minimum sizes 40 and 160. The option grid has
		/// three percentage rows and a 40-pixel last row. The "-" button captions are replaced by
		/// UpdateText.
		/// </summary>
		void InitializeComponent()
		{
			this._splitContainer0 = new System.Windows.Forms.SplitContainer();
			this._tableLayoutPanel_text = new System.Windows.Forms.TableLayoutPanel();
			this._textBox_pattern = new System.Windows.Forms.TextBox();
			this._button_option = new System.Windows.Forms.Button();
			this._tableLayoutPanel_option = new System.Windows.Forms.TableLayoutPanel();
			this._button_export = new System.Windows.Forms.Button();
			this._button_import = new System.Windows.Forms.Button();
			this._button_to_regex = new System.Windows.Forms.Button();
			this._button_backward = new System.Windows.Forms.Button();
			this._button_single_line = new System.Windows.Forms.Button();
			this._button_regex = new System.Windows.Forms.Button();
			this._button_ignore_white = new System.Windows.Forms.Button();
			this._button_multi_line = new System.Windows.Forms.Button();
			this._button_as_word = new System.Windows.Forms.Button();
			this._button_lines_pattern = new System.Windows.Forms.Button();
			this._button_each_line = new System.Windows.Forms.Button();
			this._button_check_case = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._splitContainer0)).BeginInit();
			this._splitContainer0.Panel1.SuspendLayout();
			this._splitContainer0.Panel2.SuspendLayout();
			this._splitContainer0.SuspendLayout();
			this._tableLayoutPanel_text.SuspendLayout();
			this._tableLayoutPanel_option.SuspendLayout();
			this.SuspendLayout();
			// 
			// _splitContainer0
			// 
			this._splitContainer0.Dock = System.Windows.Forms.DockStyle.Fill;
			this._splitContainer0.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this._splitContainer0.Location = new System.Drawing.Point(0, 0);
			this._splitContainer0.Margin = new System.Windows.Forms.Padding(0);
			this._splitContainer0.Name = "_splitContainer0";
			this._splitContainer0.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this._splitContainer0.Panel1.Controls.Add(this._tableLayoutPanel_text);
			this._splitContainer0.Panel1MinSize = 40;
			this._splitContainer0.Panel2.Controls.Add(this._tableLayoutPanel_option);
			this._splitContainer0.Panel2MinSize = 160;
			this._splitContainer0.Size = new System.Drawing.Size(350, 211);
			this._splitContainer0.SplitterWidth = 1;
			this._splitContainer0.TabIndex = 0;
			// 
			// _tableLayoutPanel_text
			// 
			this._tableLayoutPanel_text.ColumnCount = 2;
			this._tableLayoutPanel_text.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel_text.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			this._tableLayoutPanel_text.Controls.Add(this._textBox_pattern, 0, 0);
			this._tableLayoutPanel_text.Controls.Add(this._button_option, 1, 0);
			this._tableLayoutPanel_text.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableLayoutPanel_text.Location = new System.Drawing.Point(0, 0);
			this._tableLayoutPanel_text.Margin = new System.Windows.Forms.Padding(0);
			this._tableLayoutPanel_text.Name = "_tableLayoutPanel_text";
			this._tableLayoutPanel_text.RowCount = 2;
			this._tableLayoutPanel_text.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			this._tableLayoutPanel_text.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel_text.Size = new System.Drawing.Size(350, 50);
			this._tableLayoutPanel_text.TabIndex = 0;
			// 
			// _textBox_pattern
			// 
			this._textBox_pattern.Dock = System.Windows.Forms.DockStyle.Fill;
			this._textBox_pattern.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._textBox_pattern.Location = new System.Drawing.Point(1, 1);
			this._textBox_pattern.Margin = new System.Windows.Forms.Padding(1);
			this._textBox_pattern.Multiline = true;
			this._textBox_pattern.Name = "_textBox_pattern";
			this._tableLayoutPanel_text.SetRowSpan(this._textBox_pattern, 2);
			this._textBox_pattern.Size = new System.Drawing.Size(308, 48);
			this._textBox_pattern.TabIndex = 0;
			this._textBox_pattern.Text = "pattern";
			// 
			// _button_option
			// 
			this._button_option.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_option.Location = new System.Drawing.Point(311, 1);
			this._button_option.Margin = new System.Windows.Forms.Padding(1);
			this._button_option.Name = "_button_option";
			this._button_option.Size = new System.Drawing.Size(38, 38);
			this._button_option.TabIndex = 1;
			this._button_option.Text = "△";
			this._button_option.UseVisualStyleBackColor = true;
			// 
			// _tableLayoutPanel_option
			// 
			this._tableLayoutPanel_option.ColumnCount = 3;
			this._tableLayoutPanel_option.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
			this._tableLayoutPanel_option.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
			this._tableLayoutPanel_option.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
			this._tableLayoutPanel_option.Controls.Add(this._button_export, 2, 3);
			this._tableLayoutPanel_option.Controls.Add(this._button_import, 1, 3);
			this._tableLayoutPanel_option.Controls.Add(this._button_to_regex, 0, 3);
			this._tableLayoutPanel_option.Controls.Add(this._button_backward, 2, 2);
			this._tableLayoutPanel_option.Controls.Add(this._button_single_line, 1, 2);
			this._tableLayoutPanel_option.Controls.Add(this._button_regex, 0, 2);
			this._tableLayoutPanel_option.Controls.Add(this._button_ignore_white, 2, 1);
			this._tableLayoutPanel_option.Controls.Add(this._button_multi_line, 1, 1);
			this._tableLayoutPanel_option.Controls.Add(this._button_as_word, 0, 1);
			this._tableLayoutPanel_option.Controls.Add(this._button_lines_pattern, 2, 0);
			this._tableLayoutPanel_option.Controls.Add(this._button_each_line, 1, 0);
			this._tableLayoutPanel_option.Controls.Add(this._button_check_case, 0, 0);
			this._tableLayoutPanel_option.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableLayoutPanel_option.Location = new System.Drawing.Point(0, 0);
			this._tableLayoutPanel_option.Margin = new System.Windows.Forms.Padding(0);
			this._tableLayoutPanel_option.Name = "_tableLayoutPanel_option";
			this._tableLayoutPanel_option.RowCount = 4;
			this._tableLayoutPanel_option.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this._tableLayoutPanel_option.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this._tableLayoutPanel_option.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this._tableLayoutPanel_option.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			this._tableLayoutPanel_option.Size = new System.Drawing.Size(350, 160);
			this._tableLayoutPanel_option.TabIndex = 0;
			// 
			// _button_export
			// 
			this._button_export.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_export.Location = new System.Drawing.Point(232, 120);
			this._button_export.Margin = new System.Windows.Forms.Padding(0);
			this._button_export.Name = "_button_export";
			this._button_export.Size = new System.Drawing.Size(118, 40);
			this._button_export.TabIndex = 13;
			this._button_export.Text = "-";
			this._button_export.UseVisualStyleBackColor = true;
			// 
			// _button_import
			// 
			this._button_import.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_import.Location = new System.Drawing.Point(116, 120);
			this._button_import.Margin = new System.Windows.Forms.Padding(0);
			this._button_import.Name = "_button_import";
			this._button_import.Size = new System.Drawing.Size(116, 40);
			this._button_import.TabIndex = 12;
			this._button_import.Text = "-";
			this._button_import.UseVisualStyleBackColor = true;
			// 
			// _button_to_regex
			// 
			this._button_to_regex.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_to_regex.Location = new System.Drawing.Point(0, 120);
			this._button_to_regex.Margin = new System.Windows.Forms.Padding(0);
			this._button_to_regex.Name = "_button_to_regex";
			this._button_to_regex.Size = new System.Drawing.Size(116, 40);
			this._button_to_regex.TabIndex = 11;
			this._button_to_regex.Text = "-";
			this._button_to_regex.UseVisualStyleBackColor = true;
			// 
			// _button_backward
			// 
			this._button_backward.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_backward.Location = new System.Drawing.Point(232, 80);
			this._button_backward.Margin = new System.Windows.Forms.Padding(0);
			this._button_backward.Name = "_button_backward";
			this._button_backward.Size = new System.Drawing.Size(118, 40);
			this._button_backward.TabIndex = 10;
			this._button_backward.Text = "-";
			this._button_backward.UseVisualStyleBackColor = true;
			// 
			// _button_single_line
			// 
			this._button_single_line.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_single_line.Location = new System.Drawing.Point(116, 80);
			this._button_single_line.Margin = new System.Windows.Forms.Padding(0);
			this._button_single_line.Name = "_button_single_line";
			this._button_single_line.Size = new System.Drawing.Size(116, 40);
			this._button_single_line.TabIndex = 9;
			this._button_single_line.Text = "-";
			this._button_single_line.UseVisualStyleBackColor = true;
			// 
			// _button_regex
			// 
			this._button_regex.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_regex.Location = new System.Drawing.Point(0, 80);
			this._button_regex.Margin = new System.Windows.Forms.Padding(0);
			this._button_regex.Name = "_button_regex";
			this._button_regex.Size = new System.Drawing.Size(116, 40);
			this._button_regex.TabIndex = 8;
			this._button_regex.Text = "-";
			this._button_regex.UseVisualStyleBackColor = true;
			// 
			// _button_ignore_white
			// 
			this._button_ignore_white.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_ignore_white.Location = new System.Drawing.Point(232, 40);
			this._button_ignore_white.Margin = new System.Windows.Forms.Padding(0);
			this._button_ignore_white.Name = "_button_ignore_white";
			this._button_ignore_white.Size = new System.Drawing.Size(118, 40);
			this._button_ignore_white.TabIndex = 7;
			this._button_ignore_white.Text = "-";
			this._button_ignore_white.UseVisualStyleBackColor = true;
			// 
			// _button_multi_line
			// 
			this._button_multi_line.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_multi_line.Location = new System.Drawing.Point(116, 40);
			this._button_multi_line.Margin = new System.Windows.Forms.Padding(0);
			this._button_multi_line.Name = "_button_multi_line";
			this._button_multi_line.Size = new System.Drawing.Size(116, 40);
			this._button_multi_line.TabIndex = 6;
			this._button_multi_line.Text = "-";
			this._button_multi_line.UseVisualStyleBackColor = true;
			// 
			// _button_as_word
			// 
			this._button_as_word.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_as_word.Location = new System.Drawing.Point(0, 40);
			this._button_as_word.Margin = new System.Windows.Forms.Padding(0);
			this._button_as_word.Name = "_button_as_word";
			this._button_as_word.Size = new System.Drawing.Size(116, 40);
			this._button_as_word.TabIndex = 5;
			this._button_as_word.Text = "-";
			this._button_as_word.UseVisualStyleBackColor = true;
			// 
			// _button_lines_pattern
			// 
			this._button_lines_pattern.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_lines_pattern.Location = new System.Drawing.Point(232, 0);
			this._button_lines_pattern.Margin = new System.Windows.Forms.Padding(0);
			this._button_lines_pattern.Name = "_button_lines_pattern";
			this._button_lines_pattern.Size = new System.Drawing.Size(118, 40);
			this._button_lines_pattern.TabIndex = 4;
			this._button_lines_pattern.Text = "-";
			this._button_lines_pattern.UseVisualStyleBackColor = true;
			// 
			// _button_each_line
			// 
			this._button_each_line.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_each_line.Location = new System.Drawing.Point(116, 0);
			this._button_each_line.Margin = new System.Windows.Forms.Padding(0);
			this._button_each_line.Name = "_button_each_line";
			this._button_each_line.Size = new System.Drawing.Size(116, 40);
			this._button_each_line.TabIndex = 3;
			this._button_each_line.Text = "-";
			this._button_each_line.UseVisualStyleBackColor = true;
			// 
			// _button_check_case
			// 
			this._button_check_case.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_check_case.Location = new System.Drawing.Point(0, 0);
			this._button_check_case.Margin = new System.Windows.Forms.Padding(0);
			this._button_check_case.Name = "_button_check_case";
			this._button_check_case.Size = new System.Drawing.Size(116, 40);
			this._button_check_case.TabIndex = 2;
			this._button_check_case.Text = "-";
			this._button_check_case.UseVisualStyleBackColor = true;
			// 
			// StringSearchBox
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this._splitContainer0);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "StringSearchBox";
			this.Size = new System.Drawing.Size(350, 211);
			this._splitContainer0.Panel1.ResumeLayout(false);
			this._splitContainer0.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._splitContainer0)).EndInit();
			this._splitContainer0.ResumeLayout(false);
			this._tableLayoutPanel_text.ResumeLayout(false);
			this._tableLayoutPanel_text.PerformLayout();
			this._tableLayoutPanel_option.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
