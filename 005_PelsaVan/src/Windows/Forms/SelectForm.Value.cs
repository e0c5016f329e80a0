/*
 * A numeric input dialog that keeps a NumericUpDown and a TrackBar in step through an integer
 * ValueWatcher. The track bar counts in units of the smallest decimal step, from 0 to span ×
 * 10^decimalPlace. Both controls write into the watcher, whose change handler sets both controls
 * and the optional external watcher. A local ignore flag stops the controls' own ValueChanged
 * events from feeding back while that handler runs. Item returns the entered value only after the
 * dialog ends with OK, else the value last written to Item.
 */
namespace PelsaVan.Windows.Forms
{
    // 必要なReference
    // System.Drawing
    // System.Windows.Forms
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 値の受付ウィンドウ
    /// </summary>
    internal class ValueInputForm : SelectForm, ISelectionWindow<decimal>
    {
        /// <summary>
        /// Value last assigned through Item, returned whenever the dialog did not close with OK.
        /// </summary>
        private decimal _initial_value;
        /// <summary>
        /// アイテム
        /// </summary>
        decimal ISelectionWindow<decimal>.Item
        {
            get
            {
                return DialogResult != DialogResult.OK ? _initial_value : _numericUpDown0.Value;
            }
            set
            {
                // Limit receives the control's Minimum and Maximum before the assignment, because
                // NumericUpDown.Value throws when set outside that range.
                _initial_value = TypeInference.Limit(value, _numericUpDown0.Minimum, _numericUpDown0.Maximum);
                _numericUpDown0.Value = _initial_value;
            }
        }
        /// <summary>
        /// 選択項目名
        /// </summary>
        protected override string ItemName
        {
            get
            {
                return "Value";
            }
        }

        /// <summary>
        /// 構築処理
        /// </summary>
        /// <param name="min">下限</param>
        /// <param name="max">上限</param>
        /// <param name="decimalPlace">小数点桁数</param>
        /// <param name="sync">ウォッチャー</param>
        internal ValueInputForm(decimal min, decimal max, int decimalPlace, ValueWatcher<decimal> sync)
        {
            this.InitializeComponent();

            // Reversed bounds are swapped, so (10, 0) behaves as (0, 10).
            if (max < min) TypeInference.Swap(ref min, ref max);

            _numericUpDown0.Minimum = min;
            _numericUpDown0.Maximum = max;
            _numericUpDown0.DecimalPlaces = Math.Abs(decimalPlace);
            _numericUpDown0.Value = min;

            // cb is the largest power of ten not above a quarter of the span: min 0 and max 100
            // give span 100, log10(25) ≈ 1.40, floor 1, cb = 10, used for both the increment and
            // the tick spacing.
            var span = max - min;
            var pw = Math.Log10((double)span / 4.0);
            var cb = (decimal)Math.Pow(10, Math.Floor(pw));

            _trackBar0.Minimum = 0;
            // With decimalPlace 1 and span 100 the track runs 0..1000, one position per 0.1.
            _trackBar0.Maximum = (int)Math.Floor((double)span * Math.Pow(10, decimalPlace));
            _trackBar0.Value = 0;
            _trackBar0.TickFrequency = (int)Math.Floor((double)cb* Math.Pow(10, decimalPlace));
            _numericUpDown0.Increment = cb;

            var ignore = false;

            _watcher.ValueChanged += () =>
            {
                try
                {
                    // Set before touching the controls so their ValueChanged handlers below return
                    // at once instead of writing back into the watcher; the finally clears it even
                    // if a setter throws.
                    ignore = true;
                    _trackBar0.Value = TypeInference.Limit(_watcher.Value, 0, _trackBar0.Maximum);
                    // Maps a track position back to a value as min + span / Maximum × position,
                    // e.g. 0 + 100 / 1000 × 425 = 42.5.
                    var dec = TypeInference.Limit(_numericUpDown0.Minimum + span / _trackBar0.Maximum * _trackBar0.Value, _numericUpDown0.Minimum, _numericUpDown0.Maximum);
                    _numericUpDown0.Value = dec;
                    if (sync != null)
                        sync.Value = dec;
                }
                finally
                {
                    ignore = false;
                }
            };
            _trackBar0.ValueChanged += (_, __) =>
            {
                if (ignore)
                    return;
                // Hands the position to the watcher, whose handler above then updates the numeric
                // box.
                _watcher.Value = _trackBar0.Value;
            };
            _numericUpDown0.ValueChanged += (_, __) =>
            {
                if (ignore)
                    return;
                // Inverse of the mapping above, e.g. (42.5 − 0) × 1000 / 100 = 425; the handler
                // then rewrites the box from that position, so the box ends on the track's
                // resolution of span / Maximum.
                _watcher.Value = OperationInfoConverter.ToInt((_numericUpDown0.Value - _numericUpDown0.Minimum) * _trackBar0.Maximum / span);
            };
        }
        /// <summary>
        /// フォームが表示された直後に発生
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            _numericUpDown0.Focus();
            // Selects the first 100 characters of the box text, so typing replaces the shown
            // number.
            _numericUpDown0.Select(0, 100);
            base.OnShown(e);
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
            this._tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._numericUpDown0 = new System.Windows.Forms.NumericUpDown();
            this._trackBar0 = new System.Windows.Forms.TrackBar();
            this._tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar0)).BeginInit();
            this.SuspendLayout();
            // 
            // _tableLayoutPanel1
            // 
            this._tableLayoutPanel1.ColumnCount = 1;
            this._tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel1.Controls.Add(this._numericUpDown0, 0, 2);
            this._tableLayoutPanel1.Controls.Add(this._trackBar0, 0, 1);
            this._tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this._tableLayoutPanel1.Name = "_tableLayoutPanel1";
            this._tableLayoutPanel1.RowCount = 4;
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this._tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel1.Size = new System.Drawing.Size(234, 79);
            this._tableLayoutPanel1.TabIndex = 1;
            // 
            // _numericUpDown0
            // 
            this._numericUpDown0.Dock = System.Windows.Forms.DockStyle.Top;
            this._numericUpDown0.Location = new System.Drawing.Point(3, 53);
            this._numericUpDown0.Name = "_numericUpDown0";
            this._numericUpDown0.Size = new System.Drawing.Size(228, 22);
            this._numericUpDown0.TabIndex = 0;
            this._numericUpDown0.ThousandsSeparator = true;
            // 
            // _trackBar0
            // 
            this._trackBar0.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._trackBar0.Location = new System.Drawing.Point(3, 2);
            this._trackBar0.Name = "_trackBar0";
            this._trackBar0.Size = new System.Drawing.Size(228, 45);
            this._trackBar0.TabIndex = 1;
            // 
            // ValueInputForm
            // 
            this.ClientSize = new System.Drawing.Size(234, 109);
            this.Controls.Add(this._tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(250, 125);
            this.Name = "ValueInputForm";
            this.UseStrictSelection = true;
            this.Controls.SetChildIndex(this._tableLayoutPanel1, 0);
            this._tableLayoutPanel1.ResumeLayout(false);
            this._tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar0)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Shared integer track position that both controls write to; its ValueChanged handler
        /// updates the two controls together.
        /// </summary>
        private ValueWatcher<int> _watcher = new ValueWatcher<int>();
        private IContainer components;
        private TableLayoutPanel _tableLayoutPanel1;
        private NumericUpDown _numericUpDown0;
        private TrackBar _trackBar0;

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
