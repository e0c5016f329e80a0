/*
 * A base dialog with OK and Cancel buttons in a bottom panel, which derived forms extend with
 * their own controls and selection rules. OK calls the ValidateSelection hook, sets
 * DialogResult.OK and closes. OnClosing then asks ValidSelectedItem and either cancels the close
 * with a message naming ItemName or raises ItemSelected. DialogResult starts at Retry, is reset to
 * None when shown, and is also exposed through ISelectionWindow.
 */
namespace PelsaVan.Windows.Forms
{
    // 必要なReference
    // System.Drawing
    // System.Windows.Forms
    using System.Windows.Forms;
    using System.ComponentModel;
    using System;
    using PelsaVan.IO;

    /// <summary>
    /// 選択フォーム
    /// </summary>
    public class SelectForm : DialogFormCore, ISelectionWindow, IOnScreen
    {
        /// <summary>
        /// 選択完了時
        /// </summary>
        public event Action ItemSelected;
        /// <summary>
        /// 選択項目名
        /// </summary>
        protected virtual string ItemName
        {
            get
            {
                // Default name for the message shown by OnClosing; derived forms override it.
                return "Item";
            }
        }

        /// <summary>
        /// 構築処理
        /// </summary>
        public SelectForm()
        {
            InitializeComponent();
            // DialogResult reads Retry until OnShown resets it to None, so a read before the form
            // is shown gives Retry.
            DialogResult = DialogResult.Retry;
            // The mover is created for PanelForm and bound to the bottom button panel; PanelMove
            // exposes it to derived forms.
            _panel_move = new OnScreenAero(PanelForm);
            _panel_move.SetEvent(_tableLayoutPanel0);
        }

        /// <summary>
        /// 残りの領域を埋める
        /// </summary>
        /// <param name="control">埋めるコントロール</param>
        public void AddFillControl(Control control)
        {
            // Rejects a null control before any of its properties is touched.
            Checker.ArgumentNotNull(control, 1, null);

            control.Dock = DockStyle.Top;
            // In WinForms Anchor and Dock exclude each other and the last one set wins, so this
            // leaves the control undocked and anchored on all four sides with the size set below.
            control.Anchor = AnchorStyles.Top
                | AnchorStyles.Bottom
                | AnchorStyles.Left
                | AnchorStyles.Right;
            // Leaves room for the 30-pixel button row: with the designer client height of 406 the
            // control gets 376.
            control.Height = ClientSize.Height - (int)_tableLayoutPanel0.RowStyles[0].Height;
            control.Width = ClientSize.Width;
            Controls.Add(control);
        }
        /// <summary>
        /// 選択肢検定を行うか
        /// </summary>
        public bool UseStrictSelection
        {
            get
            {
                // The value is just the Cancel button's visibility; setting it shows or hides that
                // button and does nothing more.
                return _button_cansel.Visible;
            }
            set
            {
                _button_cansel.Visible = value;
            }
        }

        /// <summary>
        /// 子で個別オーバーライド用
        /// </summary>
        protected virtual void ValidateSelection()
        {
        }
        /// <summary>
        /// 選択アイテムが有効かを判定
        /// </summary>
        protected virtual bool ValidSelectedItem
        {
            get
            {
                // The base rule accepts any selection; an override returning false keeps the
                // dialog open after OK.
                return true;
            }
        }
        /// <summary>
        /// 選択完了時処理
        /// </summary>
        protected virtual void OnItemSelected()
        {
            // Reached from OnClosing only after an OK close has passed ValidSelectedItem.
            if (ItemSelected != null)
                ItemSelected();
        }

        /// <summary>
        /// パネル移動
        /// </summary>
        protected OnScreenMove PanelMove
        {
            get
            {
                return _panel_move;
            }
        }


        /// <summary>
        /// フォームが表示された直後に発生
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            // From here on DialogResult is None until a button sets OK or Cancel.
            DialogResult = DialogResult.None;
            Focus();
            base.OnShown(e);
        }
        /// <summary>
        /// Form が閉じられる前に発生します
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Only an OK close is checked; Cancel and other closes go straight to the base
            // handler.
            if (DialogResult == DialogResult.OK)
            {
                if (!ValidSelectedItem)
                {
                    // Resetting to None together with e.Cancel keeps a modal dialog open so the
                    // user can choose again.
                    DialogResult = DialogResult.None;
                    MessageBox.Show(ItemName + " Is NOT Selected!");
                    e.Cancel = true;
                }
                else
                {
                    // ItemSelected is raised before base.OnClosing, so its handlers run before the
                    // Closing event's subscribers, which could still cancel the close.
                    OnItemSelected();
                }
            }
            base.OnClosing(e);
        }

        private void _button_ok_Click(object sender, EventArgs e)
        {
            // The hook runs before DialogResult becomes OK, giving a derived form the chance to
            // prepare state that ValidSelectedItem checks in OnClosing.
            ValidateSelection();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void _button_cansel_Click(object sender, EventArgs e)
        {
            // The button also carries DialogResult.Cancel and is the form's CancelButton, so Esc
            // leads here too.
            DialogResult = DialogResult.Cancel;
            Close();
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
            this._tableLayoutPanel0 = new System.Windows.Forms.TableLayoutPanel();
            this._button_ok = new System.Windows.Forms.Button();
            this._button_cansel = new System.Windows.Forms.Button();
            this._tableLayoutPanel0.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tableLayoutPanel0
            // 
            this._tableLayoutPanel0.ColumnCount = 3;
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this._tableLayoutPanel0.Controls.Add(this._button_ok, 1, 0);
            this._tableLayoutPanel0.Controls.Add(this._button_cansel, 2, 0);
            this._tableLayoutPanel0.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._tableLayoutPanel0.Location = new System.Drawing.Point(0, 376);
            this._tableLayoutPanel0.Name = "_tableLayoutPanel0";
            this._tableLayoutPanel0.RowCount = 1;
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.Size = new System.Drawing.Size(384, 30);
            this._tableLayoutPanel0.TabIndex = 0;
            // 
            // _button_ok
            // 
            this._button_ok.Dock = System.Windows.Forms.DockStyle.Fill;
            this._button_ok.Location = new System.Drawing.Point(187, 3);
            this._button_ok.Name = "_button_ok";
            this._button_ok.Size = new System.Drawing.Size(94, 24);
            this._button_ok.TabIndex = 0;
            this._button_ok.Text = "OK";
            this._button_ok.UseVisualStyleBackColor = true;
            this._button_ok.Click += new System.EventHandler(this._button_ok_Click);
            // 
            // _button_cansel
            // 
            this._button_cansel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._button_cansel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._button_cansel.Location = new System.Drawing.Point(287, 3);
            this._button_cansel.Name = "_button_cansel";
            this._button_cansel.Size = new System.Drawing.Size(94, 24);
            this._button_cansel.TabIndex = 1;
            this._button_cansel.Text = "Cansel";
            this._button_cansel.UseVisualStyleBackColor = true;
            this._button_cansel.Click += new System.EventHandler(this._button_cansel_Click);
            // 
            // SelectForm
            // 
            this.AcceptButton = this._button_ok;
            this.CancelButton = this._button_cansel;
            this.ClientSize = new System.Drawing.Size(384, 406);
            this.Controls.Add(this._tableLayoutPanel0);
            this.Name = "SelectForm";
            this._tableLayoutPanel0.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private readonly OnScreenMove _panel_move;
        private IContainer components;
        private Button _button_ok;
        private Button _button_cansel;
        /// <summary>
        /// Internal rather than private so derived forms such as ListSelectionForm can place extra
        /// controls in its free first column.
        /// </summary>
        internal TableLayoutPanel _tableLayoutPanel0;

        #endregion

        DialogResult ISelectionWindow.DialogResult
        {
            get
            {
                return DialogResult;
            }
        }
    }
}
