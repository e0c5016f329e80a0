/*
 * Dialog for choosing one or several files: a folder tree, the chosen folder's files filtered by
 * the kind in the combo box, a read-only path box and an editable file name box. Choosing a folder
 * or a kind relists the files and calls ValidateSelection. That call resolves the typed name, and
 * in multi-select mode the selected list items, against the chosen folder. The four Item views
 * share _file and _files: multi-select mode works on _files and single mode on _file, and the pair
 * views add the selected file kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
    internal class FileBrowserForm : SelectForm, ISelectionWindow<FileInfo>, ISelectionWindow<IEnumerable<FileInfo>>, ISelectionWindow<KeyValuePair<IFileKind, FileInfo>>, ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>>
    {
        readonly FolderTreeView _tree_view;
        /// <summary>
        /// _files is read by the Item views in multi-select mode and _file in single mode;
        /// ValidateSelection fills _file in both.
        /// </summary>
        IEnumerable<FileInfo> _files = Enumerable.Empty<FileInfo>();
        FileInfo _file;

        System.ComponentModel.IContainer components;
        System.Windows.Forms.TableLayoutPanel _tableLayoutPanel1;
        System.Windows.Forms.TextBox _textBox_file;
        System.Windows.Forms.TextBox _textBox_path;
        System.Windows.Forms.ListView _listView_file;
        System.Windows.Forms.ComboBox _comboBox_file_kind;

        /// <summary>
        /// In multi-select mode this reads the first of _files and a set replaces _files; a null
        /// value empties them.
        /// </summary>
        FileInfo ISelectionWindow<FileInfo>.Item
        {
            get
            {
                FileInfo result = _listView_file.MultiSelect ? _files.FirstOrDefault() : _file;

                return result;
            }

            set
            {
                if (_listView_file.MultiSelect)
                {
                    _files = value == null ? Enumerable.Empty<FileInfo>() : value.Cash().Repeat(1);
                    return;
                }

                _file = value;
            }
        }
        /// <summary>
        /// Setter: a null list keeps the current files; in single mode only the first element is
        /// kept and null is ignored.
        /// </summary>
        IEnumerable<FileInfo> ISelectionWindow<IEnumerable<FileInfo>>.Item
        {
            get
            {
                if (_listView_file.MultiSelect)
                    return _files;

                return _file.Cash().Repeat(1);
            }

            set
            {
                if (_listView_file.MultiSelect)
                {
                    _files = value ?? _files;
                    return;
                }

                if (value != null)
                    _file = value.FirstOrDefault();
            }
        }
        /// <summary>
        /// Pairs the single file with the kind selected in the combo box; the setter selects the
        /// kind before storing the file.
        /// </summary>
        KeyValuePair<IFileKind, FileInfo> ISelectionWindow<KeyValuePair<IFileKind, FileInfo>>.Item
        {
            get
            {
                KeyValuePair<IFileKind, FileInfo> result = ((ISelectionWindow<FileInfo>)this).Item.Cash().WithKey(SelectedFileKind);

                return result;
            }

            set
            {
                SelectedFileKind = value.Key;
                ((ISelectionWindow<FileInfo>)this).Item = value.Value;
            }
        }
        KeyValuePair<IFileKind, IEnumerable<FileInfo>> ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>>.Item
        {
            get
            {
                KeyValuePair<IFileKind, IEnumerable<FileInfo>> result = ((ISelectionWindow<IEnumerable<FileInfo>>)this).Item.Cash().WithKey(SelectedFileKind);

                return result;
            }

            set
            {
                SelectedFileKind = value.Key;
                ((ISelectionWindow<IEnumerable<FileInfo>>)this).Item = value.Value;
            }
        }
        protected override string ItemName { get { return "File"; } }

        internal FileBrowserForm(IFileKind defalutFilter, IEnumerable<IFileKind> filters = null, bool multiSelect = false)
        {
            // The default filter is required; it is merged with the given filters and duplicates
            // are removed.
            Checker.ArgumentNotNull(defalutFilter, 1);

            filters = (filters ?? filters.ToEmpty()).ConcatInFirst(defalutFilter).Distinct();

            InitializeComponent();

            // Set first because every Item view branches on it.
            _listView_file.MultiSelect = multiSelect;

            // The tree must exist before the combo box gets a selection, because setting
            // SelectedItem fires SelectedChanged, which reads the tree's folder.
            _tree_view = new FolderTreeView(null);
            _tree_view.TabIndex = 1;
            _tree_view.AfterSelect += _tree_view_AfterSelect;

            this._tableLayoutPanel1.Controls.Add(this._tree_view, 0, 1);

            this._comboBox_file_kind.Items.AddRange(filters.ToArray());
            this._comboBox_file_kind.SelectedItem = defalutFilter;
        }

        /// <summary>
        /// With no folder selected, _file becomes null and, in multi-select mode, _files becomes
        /// empty.
        /// </summary>
        protected override void ValidateSelection()
        {
            DirectoryInfo dir = _tree_view.SelectedFolder;
            _file = dir == null ? null : dir.GetRelativeFile(this._textBox_file.Text);

            if (this._listView_file.MultiSelect)
                _files = dir == null ? Enumerable.Empty<FileInfo>() : this._listView_file.SelectedItems.Cast<ListViewItem>().Select(lvi => dir.GetRelativeFile(lvi.Text)).Where().ToArray();
        }

        /// <summary>
        /// Validity depends only on the name in the file box, even in multi-select mode.
        /// </summary>
        protected override bool ValidSelectedItem { get { return _file != null; } }

        IFileKind SelectedFileKind
        {
            get { return (IFileKind)this._comboBox_file_kind.SelectedItem; }
            set { this._comboBox_file_kind.SelectedItem = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Opens on the folder of a preset file (the first of them in multi-select mode); set
            // before base.OnLoad.
            FileInfo file = ((ISelectionWindow<FileInfo>)this).Item;
            if (file != null)
                _tree_view.SelectedFolder = file.Directory;

            base.OnLoad(e);
        }

        void _tree_view_AfterSelect(object sender, TreeViewEventArgs e) { SelectedChanged(sender, e); }

        /// <summary>
        /// Runs on tree selection and on a change of file kind. The list is cleared before
        /// ValidateSelection, so in multi-select mode _files is empty after each such change. With
        /// no kind selected, every file is listed; each item holds the full path as Name and the
        /// file name as Text.
        /// </summary>
        private void SelectedChanged(object sender, EventArgs e)
        {
            this._listView_file.Items.Clear();

            ValidateSelection();

            IFileKind kind = SelectedFileKind;

            DirectoryInfo dir = _tree_view.SelectedFolder;
            if (dir != null)
            {
                this._textBox_path.Text = dir.FullNameValid();

                IEnumerable<FileInfo> files = kind == null ? dir.GetFiles() : dir.GetFiles(kind);
                this._listView_file.Items.AddRange(files.Select(file=>new ListViewItem() { Name = file.FullName, Text = file.Name }).ToArray());
                return;
            }

            this._textBox_path.Text = "";
        }

        /// <summary>
        /// Copies the first selected file name into the file box, which is what ValidateSelection
        /// resolves.
        /// </summary>
        private void _listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._listView_file.SelectedItems.Count > 0)
                this._textBox_file.Text = this._listView_file.SelectedItems[0].Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout: row 0 path box; row 1 folder tree (added in the constructor, column 0) and file
        /// list (column 1); row 2 file name box; row 3 file kind combo box.
        /// </summary>
        private void InitializeComponent()
        {
            this._tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._textBox_file = new System.Windows.Forms.TextBox();
            this._textBox_path = new System.Windows.Forms.TextBox();
            this._listView_file = new System.Windows.Forms.ListView();
            this._comboBox_file_kind = new System.Windows.Forms.ComboBox();
            this._tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            this._tableLayoutPanel1.ColumnCount = 2;
            this._tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel1.Controls.Add(this._textBox_file, 0, 2);
            this._tableLayoutPanel1.Controls.Add(this._textBox_path, 0, 0);
            this._tableLayoutPanel1.Controls.Add(this._listView_file, 1, 1);
            this._tableLayoutPanel1.Controls.Add(this._comboBox_file_kind, 0, 3);
            this._tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this._tableLayoutPanel1.Name = "_tableLayoutPanel1";
            this._tableLayoutPanel1.RowCount = 4;
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel1.Size = new System.Drawing.Size(384, 354);
            this._tableLayoutPanel1.TabIndex = 1;

            this._tableLayoutPanel1.SetColumnSpan(this._textBox_file, 2);
            this._textBox_file.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBox_file.Location = new System.Drawing.Point(3, 302);
            this._textBox_file.Name = "_textBox_file";
            this._textBox_file.Size = new System.Drawing.Size(378, 22);
            this._textBox_file.TabIndex = 2;
            this._textBox_file.WordWrap = false;

            this._tableLayoutPanel1.SetColumnSpan(this._textBox_path, 2);
            this._textBox_path.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBox_path.Location = new System.Drawing.Point(3, 3);
            this._textBox_path.Name = "_textBox_path";
            this._textBox_path.ReadOnly = true;
            this._textBox_path.Size = new System.Drawing.Size(378, 22);
            this._textBox_path.TabIndex = 0;

            this._listView_file.Dock = System.Windows.Forms.DockStyle.Fill;
            this._listView_file.Location = new System.Drawing.Point(195, 28);
            this._listView_file.Name = "_listView_file";
            this._listView_file.Size = new System.Drawing.Size(186, 268);
            this._listView_file.TabIndex = 1;
            this._listView_file.UseCompatibleStateImageBehavior = false;
            this._listView_file.View = System.Windows.Forms.View.List;
            this._listView_file.SelectedIndexChanged += new System.EventHandler(this._listView1_SelectedIndexChanged);

            this._tableLayoutPanel1.SetColumnSpan(this._comboBox_file_kind, 2);
            this._comboBox_file_kind.Dock = System.Windows.Forms.DockStyle.Fill;
            this._comboBox_file_kind.FormattingEnabled = true;
            this._comboBox_file_kind.Location = new System.Drawing.Point(3, 327);
            this._comboBox_file_kind.Name = "_comboBox_file_kind";
            this._comboBox_file_kind.Size = new System.Drawing.Size(378, 22);
            this._comboBox_file_kind.TabIndex = 3;
            this._comboBox_file_kind.SelectedIndexChanged += new System.EventHandler(this.SelectedChanged);

            this.ClientSize = new System.Drawing.Size(384, 384);
            this.Controls.Add(this._tableLayoutPanel1);
            this.Name = "FileBrowserForm";
            this.Controls.SetChildIndex(this._tableLayoutPanel1, 0);
            this._tableLayoutPanel1.ResumeLayout(false);
            this._tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        System.Windows.Forms.DialogResult ISelectionWindow.DialogResult { get { return this.DialogResult; } }
    }
}
