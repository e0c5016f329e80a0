/*
 * Combines a search-pattern box and a replacement box in one control and turns its buttons into
 * search and replace calls on a text editor. The constructor builds both boxes and fills the
 * placement choices. SetForm then ties the control to whatever form holds it. SetEditor sends each
 * button press through argument creation, a validity check and the caller's hook before handing
 * the arguments to one shared TextMacroRecorder. EditDialog wraps the control in its own dialog
 * and calls SetForm only after adding it, so a parent form exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    public partial class StringReplaceBox : UserControl
    {
        private readonly StringSearchBox _search;
        private readonly StringEditBox _edit;
        /// <summary>
        /// Both child boxes get the same panel, but strictEachLine reaches only the search box and
        /// fromLineTags only the edit box.
        /// </summary>
        public StringReplaceBox(IOnScreen panel,bool strictEachLine,KeyValuePair<string,Func<int,string>>[] fromLineTags)
        {
            InitializeComponent();
            // These resource strings replace the English captions set by the designer.
            this.button_r_all.Text = StaticSerializableResource<ReplaceInterface>.Data.ReplaceAll;
            this.button_r_next.Text = StaticSerializableResource<ReplaceInterface>.Data.ReplaceNext;
            this.button_r_first.Text = StaticSerializableResource<ReplaceInterface>.Data.ReplaceFirst;
            this.button_s_next.Text = StaticSerializableResource<ReplaceInterface>.Data.SearchNext;
            this.button_s_first.Text = StaticSerializableResource<ReplaceInterface>.Data.SearchFirst;
            this.button_cancel.Text = StaticSerializableResource<ReplaceInterface>.Data.Cancel;
            this._search = new StringSearchBox(panel,strictEachLine);
            this._edit = new StringEditBox(panel, fromLineTags);
            this._search.Dock = DockStyle.Fill;
            this._edit.Dock = DockStyle.Fill;
            this._splitContainer0.Panel1.Controls.Add(this._search);
            this._splitContainer0.Panel2.Controls.Add(this._edit);
            // Only these two places are offered, and only ReplaceAll reads this combo box; the
            // other buttons pass fixed places.
            this.comboBox_place.Items.AddRange(new object[] { StringSearchPlaces.BeginCurretLineEmptyChar, StringSearchPlaces.Current});
        }
        public StringSearchBox SearchBox { get { return this._search; } }
        public StringEditBox EditBox { get { return this._edit; } }
        public void SetForm()
        {
            var form = ParentForm;
            // With no parent form there is nothing to close, so Cancel is hidden and nothing else
            // is wired. SetForm must therefore run after the control is placed on a form.
            if(form==null)
            {
                button_cancel.Visible = false;
                return;
            }
            this.button_cancel.Visible = true;
            this.button_cancel.Click += (_, __) => form.Close();
            form.CancelButton = button_cancel;
            // With the designer sizes (ReplaceAll 120 wide, the other two 100, all 30 high), this
            // gives 120*2+100+100 = 440 by 30*4 = 120.
            var size = new System.Drawing.Size(
                button_r_all.Width * 2 + button_r_next.Width + button_r_first.Width,
                button_r_all.Height * 4);
            form.MinimumSize = size;
            // The size and the combo selection are applied when the form is first shown. Selecting
            // index 0 there makes ReplaceAll default to BeginCurretLineEmptyChar.
            form.Shown += (_, __) =>
            {
                form.Size = size;
                _search.ShowOption = true;
                _edit.ShowOption = true;
                _edit.ShowOption = false;
                _search.ShowOption = false;
                comboBox_place.SelectedIndex = 0;
            };
            // Closing the form calls Exit on both child boxes.
            form.FormClosing += (_, __) => { _search.Exit(); _edit.Exit(); };
        }

        /// <summary>
        /// This shared no-op hook stands in for a null argsSetter, so the click handlers can call
        /// it without checking for null.
        /// </summary>
        static readonly Action<StringSearchArgs, StringEditArgs> avg = (s, r) => { };
        public TextMacroRecorder SetEditor(TextEditor editor, Action<StringSearchArgs, StringEditArgs> argsSetter,ValueWatcher<bool> rec=null)
        {
            Checker.ArgumentNotNull(editor);
            var macro = new TextMacroRecorder(editor,rec);
            argsSetter = (argsSetter == null) ? avg : argsSetter;
            button_r_all.Click += (_, __) =>
            {
                var sa = _search.CreateArguments();
                var ra = _edit.CreateArguments(false);
                // Invalid input ends the click quietly, so nothing reaches the hook or the
                // recorder.
                if (!sa.IsValid || !ra.IsValid)
                {
                    return;
                }
                argsSetter(sa, ra);
                // SelectedItem is a boxed enum, or null before anything is selected; in that case
                // the place falls back to BeginCurretLineEmptyChar.
                var place = (comboBox_place.SelectedItem as StringSearchPlaces?) ?? StringSearchPlaces.BeginCurretLineEmptyChar;
                macro.InvokeReplace(place, sa, ra, _edit.GetCode(false));
            };
            button_r_next.Click += (_, __) =>
            {
                var sa = _search.CreateArguments();
                var ra = _edit.CreateArguments(false);
                if (!sa.IsValid || !ra.IsValid)
                {
                    return;
                }
                argsSetter(sa, ra);
                macro.InvokeReplace(StringSearchPlaces.CurrentOrAfterSkip, sa, ra, _edit.GetCode(false));
            };
            button_r_first.Click += (_, __) =>
            {
                var sa = _search.CreateArguments();
                var ra = _edit.CreateArguments(false);
                if (!sa.IsValid || !ra.IsValid)
                {
                    return;
                }
                argsSetter(sa, ra);
                macro.InvokeReplace(StringSearchPlaces.CurrentOrAfter, sa, ra, _edit.GetCode(false));
            };
            button_s_next.Click += (_, __) =>
            {
                var sa = _search.CreateArguments();
                if (!sa.IsValid)
                {
                    return;
                }
                // Search-only buttons pass null as the edit arguments, so a hook must accept a
                // null second parameter.
                argsSetter(sa, null);
                macro.Select(StringSearchPlaces.CurrentOrAfterSkip, sa);
            };
            button_s_first.Click += (_, __) =>
            {
                var sa = _search.CreateArguments();
                if (!sa.IsValid)
                {
                    return;
                }
                argsSetter(sa, null);
                macro.Select(StringSearchPlaces.CurrentOrAfter, sa);
            };
            // All five buttons drive this single recorder, which the caller receives.
            return macro;
        }
        public static EditDialog Dialog(bool strictEachLine=false, params KeyValuePair<string,Func<int, string>>[]fromLineTags)
        {
            return new EditDialog(strictEachLine, fromLineTags);
        }
        public class EditDialog : DialogFormCore
        {
            private readonly StringReplaceBox _box;
            private readonly OnScreenMove _panel_move;
            public EditDialog(bool strictEachLine, KeyValuePair<string, Func<int, string>>[] fromLineTags)
            {
                _box = new StringReplaceBox(WindowForms.WindowArea(this), strictEachLine, fromLineTags);
                _box.Dock = DockStyle.Fill;
                this.Controls.Add(_box);
                // Adding the control before SetForm gives it a ParentForm, so Cancel, the minimum
                // size and the close handling get wired.
                _box.SetForm();
                _panel_move = new OnScreenAero(PanelForm);
                _panel_move.SetEvent(_box._tableLayoutPanel0);
            }
            public StringReplaceBox ReplaceBox { get { return this._box; } }
        }
    }
}
