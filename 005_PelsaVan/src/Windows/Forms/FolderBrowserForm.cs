/*
 * Dialog for choosing one folder from a folder tree built from the given roots, with the chosen
 * folder's path shown above it. The tree's selection is copied into _folder on each change and by
 * ValidateSelection. A preset folder is applied to the tree when set and again on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
    internal sealed class FolderBrowserForm : SelectForm, ISelectionWindow<DirectoryInfo>
    {
        readonly FolderTreeView _tree_view;
        DirectoryInfo _folder;

        System.ComponentModel.IContainer components;
        System.Windows.Forms.TableLayoutPanel _tableLayoutPanel1;
        System.Windows.Forms.TextBox _textBox_path;

        DirectoryInfo ISelectionWindow<DirectoryInfo>.Item
        {
            get { return _folder; }

            // A null value keeps the current folder; otherwise the tree selects the new one at
            // once.
            set
            {
                _folder = value ?? _folder;
                _tree_view.SelectedFolder = _folder;
            }
        }
        protected override string ItemName { get { return "Folder"; } }

        internal FolderBrowserForm(IEnumerable<DirectoryInfo> roots = null)
        {
            InitializeComponent();

            _tree_view = new FolderTreeView(roots);
            _tree_view.TabIndex = 1;
            _tree_view.AfterSelect += _tree_view_AfterSelect;

            this._tableLayoutPanel1.Controls.Add(_tree_view, 0, 1);
        }

        protected override void ValidateSelection() { _folder = _tree_view.SelectedFolder; }

        /// <summary>
        /// The selection counts as valid only when a folder is chosen.
        /// </summary>
        protected override bool ValidSelectedItem { get { return _folder != null; } }

        protected override void OnLoad(EventArgs e)
        {
            // Reapplies the preset folder and focuses the tree before the base load runs.
            _tree_view.SelectedFolder = _folder;
            _tree_view.Select();

            base.OnLoad(e);
        }

        /// <summary>
        /// Keeps _folder and the path box in step with the tree; no folder shows an empty path.
        /// </summary>
        void _tree_view_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ValidateSelection();

            _textBox_path.Text = _folder == null ? "" : _folder.FullNameValid();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region 代码

        private void InitializeComponent()
        {
            this._tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._textBox_path = new System.Windows.Forms.TextBox();
            this._tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            this._tableLayoutPanel1.ColumnCount = 1;
            this._tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel1.Controls.Add(this._textBox_path, 0, 0);
            this._tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this._tableLayoutPanel1.Name = "_tableLayoutPanel1";
            this._tableLayoutPanel1.RowCount = 2;
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel1.Size = new System.Drawing.Size(384, 354);
            this._tableLayoutPanel1.TabIndex = 0;

            this._textBox_path.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBox_path.Location = new System.Drawing.Point(3, 3);
            this._textBox_path.Name = "_textBox_path";
            this._textBox_path.ReadOnly = true;
            this._textBox_path.Size = new System.Drawing.Size(378, 22);
            this._textBox_path.TabIndex = 0;

            this.ClientSize = new System.Drawing.Size(384, 384);
            this.Controls.Add(this._tableLayoutPanel1);
            this.Name = "FolderBrowserForm";
            this.Controls.SetChildIndex(this._tableLayoutPanel1, 0);
            this._tableLayoutPanel1.ResumeLayout(false);
            this._tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        System.Windows.Forms.DialogResult ISelectionWindow.DialogResult { get { return this.DialogResult; } }
        #endregion
    }
}
