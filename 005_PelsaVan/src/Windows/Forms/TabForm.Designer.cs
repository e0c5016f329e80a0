using System;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public sealed partial class TabForm
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true、破棄しない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._tabControl_main = new System.Windows.Forms.TabControl();
            this._contextMenuStrip_tab = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._newPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._divideFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._combineFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._closePageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._closeFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._closeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._moveNextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._movePrevToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._factory_tab = new System.Windows.Forms.TabPage();
            this._tableLayoutPanel0 = new System.Windows.Forms.TableLayoutPanel();
            this._tabControl_main.SuspendLayout();
            this._contextMenuStrip_tab.SuspendLayout();
            this._factory_tab.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabControl_main
            // 
            this._tabControl_main.ContextMenuStrip = this._contextMenuStrip_tab;
            this._tabControl_main.Controls.Add(this._factory_tab);
            this._tabControl_main.Cursor = System.Windows.Forms.Cursors.Default;
            this._tabControl_main.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabControl_main.ItemSize = new System.Drawing.Size(20, 15);
            this._tabControl_main.Location = new System.Drawing.Point(0, 0);
            this._tabControl_main.Name = "_tabControl_main";
            this._tabControl_main.SelectedIndex = 0;
            this._tabControl_main.Size = new System.Drawing.Size(384, 384);
            this._tabControl_main.TabIndex = 0;
            this._tabControl_main.MouseDown += new System.Windows.Forms.MouseEventHandler(this._tabControl_main_MouseDown);
            // 
            // _contextMenuStrip_tab
            // 
            this._contextMenuStrip_tab.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._newPageToolStripMenuItem,
            this._divideFormToolStripMenuItem,
            this._combineFormToolStripMenuItem,
            this._toolStripSeparator1,
            this._closePageToolStripMenuItem,
            this._closeFormToolStripMenuItem,
            this._closeAllToolStripMenuItem,
            this._toolStripSeparator2,
            this._moveNextToolStripMenuItem,
            this._movePrevToolStripMenuItem});
            this._contextMenuStrip_tab.Name = "_contextMenuStrip0";
            this._contextMenuStrip_tab.ShowImageMargin = false;
            this._contextMenuStrip_tab.Size = new System.Drawing.Size(138, 214);
            // 
            // _newPageToolStripMenuItem
            // 
            this._newPageToolStripMenuItem.Name = "_newPageToolStripMenuItem";
            this._newPageToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._newPageToolStripMenuItem.Text = "&New Page";
            this._newPageToolStripMenuItem.Click += new System.EventHandler(this._newPageToolStripMenuItem_Click);
            // 
            // _divideFormToolStripMenuItem
            // 
            this._divideFormToolStripMenuItem.Name = "_divideFormToolStripMenuItem";
            this._divideFormToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._divideFormToolStripMenuItem.Text = "&Divide Form";
            this._divideFormToolStripMenuItem.Click += new System.EventHandler(this._divideFormToolStripMenuItem_Click);
            // 
            // _combineFormToolStripMenuItem
            // 
            this._combineFormToolStripMenuItem.Name = "_combineFormToolStripMenuItem";
            this._combineFormToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._combineFormToolStripMenuItem.Text = "&Combine Form";
            this._combineFormToolStripMenuItem.Click += new System.EventHandler(this._combineFormToolStripMenuItem_Click);
            // 
            // _toolStripSeparator1
            // 
            this._toolStripSeparator1.Name = "_toolStripSeparator1";
            this._toolStripSeparator1.Size = new System.Drawing.Size(134, 6);
            // 
            // _closePageToolStripMenuItem
            // 
            this._closePageToolStripMenuItem.Name = "_closePageToolStripMenuItem";
            this._closePageToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._closePageToolStripMenuItem.Text = "Close &Page";
            this._closePageToolStripMenuItem.Click += new System.EventHandler(this._closePageToolStripMenuItem_Click);
            // 
            // _closeFormToolStripMenuItem
            // 
            this._closeFormToolStripMenuItem.Name = "_closeFormToolStripMenuItem";
            this._closeFormToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._closeFormToolStripMenuItem.Text = "Close &Form";
            this._closeFormToolStripMenuItem.Click += new System.EventHandler(this._closeFormToolStripMenuItem_Click);
            // 
            // _closeAllToolStripMenuItem
            // 
            this._closeAllToolStripMenuItem.Name = "_closeAllToolStripMenuItem";
            this._closeAllToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._closeAllToolStripMenuItem.Text = "Close &All";
            this._closeAllToolStripMenuItem.Click += new System.EventHandler(this._closeAllToolStripMenuItem_Click);
            // 
            // _toolStripSeparator2
            // 
            this._toolStripSeparator2.Name = "_toolStripSeparator2";
            this._toolStripSeparator2.Size = new System.Drawing.Size(134, 6);
            // 
            // _moveNextToolStripMenuItem
            // 
            this._moveNextToolStripMenuItem.Name = "_moveNextToolStripMenuItem";
            this._moveNextToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._moveNextToolStripMenuItem.Text = "Move &Next";
            this._moveNextToolStripMenuItem.Click += new System.EventHandler(this._moveNextToolStripMenuItem_Click);
            // 
            // _movePrevToolStripMenuItem
            // 
            this._movePrevToolStripMenuItem.Name = "_movePrevToolStripMenuItem";
            this._movePrevToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this._movePrevToolStripMenuItem.Text = "Move &Prev";
            this._movePrevToolStripMenuItem.Click += new System.EventHandler(this._movePrevToolStripMenuItem_Click);
            // 
            // _factory_tab
            // 
            this._factory_tab.Controls.Add(this._tableLayoutPanel0);
            this._factory_tab.Location = new System.Drawing.Point(4, 19);
            this._factory_tab.Name = "_factory_tab";
            this._factory_tab.Padding = new System.Windows.Forms.Padding(3);
            this._factory_tab.Size = new System.Drawing.Size(376, 361);
            this._factory_tab.TabIndex = 1;
            this._factory_tab.Text = "New";
            this._factory_tab.UseVisualStyleBackColor = true;
            // 
            // _tableLayoutPanel0
            // 
            this._tableLayoutPanel0.ColumnCount = 2;
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel0.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanel0.Location = new System.Drawing.Point(3, 3);
            this._tableLayoutPanel0.Name = "_tableLayoutPanel0";
            this._tableLayoutPanel0.RowCount = 2;
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.Size = new System.Drawing.Size(370, 355);
            this._tableLayoutPanel0.TabIndex = 0;
            // 
            // TabForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 384);
            this.ControlBox = false;
            this.Controls.Add(this._tabControl_main);
            this.Cursor = System.Windows.Forms.Cursors.NoMove2D;
            this.Name = "TabForm";
            this._tabControl_main.ResumeLayout(false);
            this._contextMenuStrip_tab.ResumeLayout(false);
            this._factory_tab.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl _tabControl_main;
        private System.Windows.Forms.TabPage _factory_tab;
        private System.Windows.Forms.ContextMenuStrip _contextMenuStrip_tab;
        private System.Windows.Forms.ToolStripMenuItem _newPageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _divideFormToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _combineFormToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator _toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem _closePageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _closeFormToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _closeAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator _toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem _moveNextToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _movePrevToolStripMenuItem;
        private System.Windows.Forms.TableLayoutPanel _tableLayoutPanel0;
    }
}
