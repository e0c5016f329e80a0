using System.Windows.Forms;

using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    public partial class StringReplaceBox : UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// 使用中のすべてのリソースをクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を破棄しない場合は false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region コンポーネント デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this._tableLayoutPanel0 = new System.Windows.Forms.TableLayoutPanel();
            this.button_r_all = new System.Windows.Forms.Button();
            this.button_r_next = new System.Windows.Forms.Button();
            this.button_r_first = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.button_s_next = new System.Windows.Forms.Button();
            this._splitContainer0 = new System.Windows.Forms.SplitContainer();
            this.button_s_first = new System.Windows.Forms.Button();
            this.comboBox_place = new System.Windows.Forms.ComboBox();
            this._tableLayoutPanel0.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer0)).BeginInit();
            this._splitContainer0.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tableLayoutPanel0
            // 
            this._tableLayoutPanel0.ColumnCount = 5;
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this._tableLayoutPanel0.Controls.Add(this.button_r_all, 4, 2);
            this._tableLayoutPanel0.Controls.Add(this.button_r_next, 3, 2);
            this._tableLayoutPanel0.Controls.Add(this.button_r_first, 2, 2);
            this._tableLayoutPanel0.Controls.Add(this.button_cancel, 0, 2);
            this._tableLayoutPanel0.Controls.Add(this.button_s_next, 3, 1);
            this._tableLayoutPanel0.Controls.Add(this._splitContainer0, 0, 0);
            this._tableLayoutPanel0.Controls.Add(this.button_s_first, 2, 1);
            this._tableLayoutPanel0.Controls.Add(this.comboBox_place, 4, 1);
            this._tableLayoutPanel0.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanel0.Location = new System.Drawing.Point(0, 0);
            this._tableLayoutPanel0.Name = "_tableLayoutPanel0";
            this._tableLayoutPanel0.RowCount = 3;
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel0.Size = new System.Drawing.Size(600, 300);
            this._tableLayoutPanel0.TabIndex = 0;
            // 
            // button_r_all
            // 
            this.button_r_all.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_r_all.Location = new System.Drawing.Point(480, 270);
            this.button_r_all.Margin = new System.Windows.Forms.Padding(0);
            this.button_r_all.Name = "button_r_all";
            this.button_r_all.Size = new System.Drawing.Size(120, 30);
            this.button_r_all.TabIndex = 6;
            this.button_r_all.Text = "ReplaceAll";
            this.button_r_all.UseVisualStyleBackColor = true;
            // 
            // button_r_next
            // 
            this.button_r_next.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_r_next.Location = new System.Drawing.Point(380, 270);
            this.button_r_next.Margin = new System.Windows.Forms.Padding(0);
            this.button_r_next.Name = "button_r_next";
            this.button_r_next.Size = new System.Drawing.Size(100, 30);
            this.button_r_next.TabIndex = 5;
            this.button_r_next.Text = "ReplaceNext";
            this.button_r_next.UseVisualStyleBackColor = true;
            // 
            // button_r_first
            // 
            this.button_r_first.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_r_first.Location = new System.Drawing.Point(280, 270);
            this.button_r_first.Margin = new System.Windows.Forms.Padding(0);
            this.button_r_first.Name = "button_r_first";
            this.button_r_first.Size = new System.Drawing.Size(100, 30);
            this.button_r_first.TabIndex = 4;
            this.button_r_first.Text = "ReplaceFirst";
            this.button_r_first.UseVisualStyleBackColor = true;
            // 
            // button_cancel
            // 
            this.button_cancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_cancel.Location = new System.Drawing.Point(0, 270);
            this.button_cancel.Margin = new System.Windows.Forms.Padding(0);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(70, 30);
            this.button_cancel.TabIndex = 10;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // button_s_next
            // 
            this.button_s_next.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_s_next.Location = new System.Drawing.Point(380, 240);
            this.button_s_next.Margin = new System.Windows.Forms.Padding(0);
            this.button_s_next.Name = "button_s_next";
            this.button_s_next.Size = new System.Drawing.Size(100, 30);
            this.button_s_next.TabIndex = 2;
            this.button_s_next.Text = "SearchNext";
            this.button_s_next.UseVisualStyleBackColor = true;
            // 
            // _splitContainer0
            // 
            this._tableLayoutPanel0.SetColumnSpan(this._splitContainer0, 5);
            this._splitContainer0.Dock = System.Windows.Forms.DockStyle.Fill;
            this._splitContainer0.Location = new System.Drawing.Point(0, 0);
            this._splitContainer0.Margin = new System.Windows.Forms.Padding(0);
            this._splitContainer0.Name = "_splitContainer0";
            this._splitContainer0.Size = new System.Drawing.Size(600, 240);
            this._splitContainer0.SplitterDistance = 300;
            this._splitContainer0.TabIndex = 0;
            // 
            // button_s_first
            // 
            this.button_s_first.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_s_first.Location = new System.Drawing.Point(280, 240);
            this.button_s_first.Margin = new System.Windows.Forms.Padding(0);
            this.button_s_first.Name = "button_s_first";
            this.button_s_first.Size = new System.Drawing.Size(100, 30);
            this.button_s_first.TabIndex = 1;
            this.button_s_first.Text = "SearchFirst";
            this.button_s_first.UseVisualStyleBackColor = true;
            // 
            // comboBox_place
            // 
            this.comboBox_place.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBox_place.FormattingEnabled = true;
            this.comboBox_place.Location = new System.Drawing.Point(483, 243);
            this.comboBox_place.Name = "comboBox_place";
            this.comboBox_place.Size = new System.Drawing.Size(114, 20);
            this.comboBox_place.TabIndex = 3;
            // 
            // StringReplaceBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._tableLayoutPanel0);
            this.Name = "StringReplaceBox";
            this.Size = new System.Drawing.Size(600, 300);
            this._tableLayoutPanel0.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer0)).EndInit();
            this._splitContainer0.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private TableLayoutPanel _tableLayoutPanel0;
        private SplitContainer _splitContainer0;
        private Button button_r_all;
        private Button button_r_next;
        private Button button_r_first;
        private Button button_cancel;
        private Button button_s_next;
        private Button button_s_first;
        private ComboBox comboBox_place;
    }
}
