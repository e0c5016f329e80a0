/*
 * A selection dialog over a list box of T items, built on SelectForm. The constructor adds a
 * Delete button to the base form's bottom panel and records the last list-box selection, which
 * Item then returns. ImportList and ExportList move the whole list to and from an XML file named
 * from a fixed prefix plus T's type string, so every form of the same T shares one file. Setting
 * Item moves an object to the top of the list, and TopItem reads the top entry back.
 */
namespace PelsaVan.Windows.Forms
{
    // 必要なReference
    // System.Windows.Forms
    using System.IO;
    using System.ComponentModel;
    using PelsaVan.IO;
    using System.Windows.Forms;
    using PelsaVan.Reflection;
    using System.Linq;

    /// <summary>
    /// 複数行決定フォーム
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ListSelectionForm<T> : SelectForm, ISelectionWindow<T>
        where T : class
    {
        /// <summary>
        /// アイテム
        /// </summary>
        public T Item
        {
            // Returns the item last picked in the list box, not the one written through the
            // setter; it stays null until a selection happens.
            get
            {
                return _selected_item;
            }
            set
            {
                // Removing first means an object already listed moves to index 0 rather than
                // appearing twice, and one not yet listed is simply added at the top; the
                // selection field is left unchanged.
                _listBox_items.Items.Remove(value);
                _listBox_items.Items.Insert(0, value);
            }
        }
        /// <summary>
        /// 先頭アイテム
        /// </summary>
        public T TopItem
        {
            get
            {
                // An empty list yields null, and a first entry that is not a T also yields null
                // through the as cast.
                if (_listBox_items.Items.Count == 0)
                    return default(T);
                var item = _listBox_items.Items[0] as T;
                return item;
            }
        }
        /// <summary>
        /// 選択項目名
        /// </summary>
        protected override string ItemName
        {
            get
            {
                // Feeds the base form's "Is NOT Selected!" message, which reads "String Is NOT
                // Selected!" for T = string.
                return typeof(T).Name;
            }
        }
        /// <summary>
        /// Prefix of the initializer file name used by both import and export, so the two must stay
        /// in step.
        /// </summary>
        private const string __header = "ListOf";
        private T _selected_item = default(T);
        /// <summary>
        /// 構築処理
        /// </summary>
        public ListSelectionForm()
        {
            InitializeComponent();
            Button button = new Button();
            button.Text = "Delete";
            button.Click += (a, _) =>
            {
                var index = _listBox_items.SelectedIndex;
                if (index < 0)
                    return;
                _listBox_items.Items.RemoveAt(index);
            };
            button.Dock = DockStyle.Right;
            button.Width = 100;
            // Column 0 is the percent-width column left free by the base form's OK and Cancel
            // buttons, so Delete sits to their left.
            _tableLayoutPanel0.Controls.Add(button, 0, 0);
            _listBox_items.SelectedIndexChanged += (a, _) =>
            {
                var index = _listBox_items.SelectedIndex;
                // When the selection is cleared (index -1), _selected_item keeps its previous
                // value instead of going back to null.
                if (index < 0)
                    return;
                _selected_item = _listBox_items.SelectedItem as T;
            };
        }

        /// <summary>
        /// リストをインポート
        /// </summary>
        public void ImportList()
        {
            // The file name is "ListOf" followed by T's type string, the same as in ExportList, so
            // a later import for the same T reads back what was exported.
            T[] objs = Files.SerialXml<T[]>("Serialized Object Xml File", null, new string[0])
                .Load(Files.InitializerFile(__header + typeof(T).ToTypeString(default(TypeStringFormats), null)), null);
            // Existing entries are cleared before loading, so a null load result leaves the list
            // empty.
            _listBox_items.Items.Clear();
            if (objs != null)
                _listBox_items.Items.AddRange(objs);
        }
        /// <summary>
        /// リストをエクスポート
        /// </summary>
        public void ExportList()
        {
            // Entries that are not T become null elements through the as cast, so the array keeps
            // the list's length.
            T[] objs = _listBox_items.Items.Cast<object>().Select(obj => obj as T).ToArray();

            Files.SerialXml<T[]>("Serialized Object Xml File", null, new string[0])
                .Save(Files.InitializerFile(__header + typeof(T).ToTypeString(default(TypeStringFormats), null)), objs, FileOpenOptions.Override);
        }
        /// <summary>
        /// ダイアローグ結果
        /// </summary>
        DialogResult ISelectionWindow.DialogResult
        {
            get
            {
                return DialogResult;
            }
        }
        #region Windows フォーム デザイナによって生成されたコード

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this._listBox_items = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // _listBox_items
            // 
            this._listBox_items.Dock = System.Windows.Forms.DockStyle.Fill;
            this._listBox_items.FormattingEnabled = true;
            this._listBox_items.ItemHeight = 14;
            this._listBox_items.Location = new System.Drawing.Point(0, 0);
            this._listBox_items.Name = "_listBox_items";
            this._listBox_items.Size = new System.Drawing.Size(384, 254);
            this._listBox_items.TabIndex = 1;
            // 
            // ListSelectionForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 284);
            this.Controls.Add(this._listBox_items);
            this.Name = "ListSelectionForm";
            this.UseStrictSelection = true;
            this.Controls.SetChildIndex(this._listBox_items, 0);
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components;
        /// <summary>
        /// Holds the T objects; filled by ImportList and the Item setter, emptied by the Delete
        /// button or by ImportList.
        /// </summary>
        private ListBox _listBox_items;

        #endregion
    }
}
