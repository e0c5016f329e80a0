/*
 * Shows a top-most window whose background colour becomes transparent, so only its edges and a
 * status strip are visible. The strip holds four numeric boxes for the X, Y, width and height of
 * PanelClient on screen, plus a Close label. Values flow both ways. Moving or resizing the form
 * calls StripValidate, which copies the panel's current point and size into the binders.
 * Validating a box writes that binder's value back to the panel through StripValue(index, value).
 * Index 0 is X, 1 is Y, 2 is width and 3 is height in both arrays and in every helper.
 */
using System.Windows.Forms;
using System.Drawing;

using PelsaVan.Drawing;

using System.Collections.Generic;


namespace PelsaVan.Windows.Forms
{
	///<summary> 한개의 사각형은 프레임이 된다 </summary>
	internal class FrameForm : DialogFormCore
	{
		/// <summary>
		/// These name the array slots, but the methods below use the literal numbers 0 to 3.
		/// </summary>
		private const int __x = 0;
		private const int __y = 1;
		private const int __w = 2;
		private const int __h = 3;

		private readonly OnScreenMove _panel_move;

		private readonly ValueTextBinderInt[] _yxhw_value = new ValueTextBinderInt[4];
		private readonly ToolStripValueTextBox<int>[] _yxhw_strip = new ToolStripValueTextBox<int>[4];

		internal FrameForm()
		{
			InitializeComponent();

			_panel_move = new OnScreenMove(this.PanelForm);

			_panel_move.SetEvent(statusStrip_main);

			SettingStrip();
		}

		private void SettingStrip()
		{
			foreach(int yxhw in YXHWIndex)
			{
				_yxhw_value[yxhw] = new ValueTextBinderInt();

				ValueTextBinderInt value_binder = _yxhw_value[yxhw];

				// Width and height may run from 1 to 10000. The two positions may run from -10000
				// to 10000.
				value_binder.MinValue = (yxhw == 2 || yxhw == 3)? 1: -10000;
				value_binder.MaxValue = 10000;

				value_binder.Value = StripValue(yxhw);

				_yxhw_strip[yxhw] = new ToolStripValueTextBox<int>(value_binder);
				var textbox = _yxhw_strip[yxhw];

				textbox.Width = 40;
				textbox.AutoSize = false;
				textbox.RightToLeft = RightToLeft.No;

				// The lambda captures this per-box index and binder, so each box writes back only
				// its own field.
				var index = yxhw;

				textbox.Validated += (_, __) =>
									{
										//패널 위치를 수정
										StripValue(index, value_binder.Value);
									};

				statusStrip_main.Items.Add(textbox);

				// After each box comes a label with its axis letter. The strip is RightToLeft, and
				// items are added in Y, X, H, W order.
				statusStrip_main.Items.Add(":" + StripString(yxhw) + "  ");
			}

			// The minimum size is one pixel wide and one pixel taller than the strip, plus the
			// border and title size (Size minus ClientSize). This keeps the strip fully visible.
			this.MinimumSize = new Size(1, statusStrip_main.Height + 1) + (this.Size - this.ClientSize);
		}

		private void StripValidate()
		{
			// Runs after every Move and Resize, so the boxes track the panel while it is dragged.
			Point point = this.PanelClient.OnScreenPoint;

			_yxhw_value[0].Value = point.X;
			_yxhw_value[1].Value = point.Y;

			Size size = this.PanelClient.OnScreenSize;

			_yxhw_value[2].Value = size.Width;
			_yxhw_value[3].Value = size.Height;
		}

		protected OnScreenMove PanelMove { get { return _panel_move; } }

		/// <summary>
		/// The order in which boxes and labels are added to the strip. It is not numeric order.
		/// </summary>
		private static IEnumerable<int> YXHWIndex
		{
			get
			{
				yield return 1;
				yield return 0;
				yield return 3;
				yield return 2;
			}
		}

		private static string StripString(int index)
		{
			if(1 == index) { return "Y"; }
			if(0 == index) { return "X"; }
			if(3 == index) { return "H"; }
			// Every index other than 1, 0 and 3 falls through to "W", and StripValue does the same
			// with width.
			return "W";
		}

		private int StripValue(int index)
		{
			if(1 == index) { var point = this.PanelClient.OnScreenPoint; return point.Y; }
			if(0 == index) { var point = this.PanelClient.OnScreenPoint; return point.X; }
			if(3 == index) { var size = this.PanelClient.OnScreenSize; return size.Height; }

			return this.PanelClient.OnScreenSize.Width;
		}

		private void StripValue(int index, int value)
		{
			// Only the chosen field is changed. The current point or size is passed through the Y,
			// X, Height or Width helper with the new value and assigned back.
			if(1 == index) { this.PanelClient.OnScreenPoint = this.PanelClient.OnScreenPoint.Y(value); return; }
			if(0 == index) { this.PanelClient.OnScreenPoint = this.PanelClient.OnScreenPoint.X(value); return; }
			if(3 == index) { this.PanelClient.OnScreenSize = this.PanelClient.OnScreenSize.Height(value); return; }

			this.PanelClient.OnScreenSize = this.PanelClient.OnScreenSize.Width(value);
		}

		private void FrameForm_Load(object sender, System.EventArgs e)
		{
			// Every pixel painted in BackColor, set to magenta in InitializeComponent, becomes
			// see-through.
			this.TransparencyKey = this.BackColor;

			// The boxes get OnLoad only here, after the form has loaded and all of them exist.
			foreach(var textbox in _yxhw_strip){
				textbox.OnLoad();
			}
		}

		private void FrameForm_Move(object sender, System.EventArgs e)
		{
			StripValidate();
		}

		private void FrameForm_Resize(object sender, System.EventArgs e)
		{
			StripValidate();
		}

		private void _toolStripStatusLabel_close_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		///<summary> 정보가 나올 창의 높이 </summary>
		protected override int InValidClientBottom { get { return statusStrip_main.Height; } }

		private System.ComponentModel.IContainer components = null;

		private StatusStrip statusStrip_main;
		private ToolStripStatusLabel _toolStripStatusLabel_close;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.statusStrip_main = new System.Windows.Forms.StatusStrip();
			this._toolStripStatusLabel_close = new System.Windows.Forms.ToolStripStatusLabel();
			this.statusStrip_main.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip_main
			// 
			this.statusStrip_main.BackColor = System.Drawing.SystemColors.Control;
			this.statusStrip_main.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this._toolStripStatusLabel_close});
			this.statusStrip_main.Location = new System.Drawing.Point(0, 357);
			this.statusStrip_main.Name = "statusStrip_main";
			this.statusStrip_main.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.statusStrip_main.Size = new System.Drawing.Size(384, 27);
			this.statusStrip_main.TabIndex = 0;
			// 
			// _toolStripStatusLabel_close
			// 
			this._toolStripStatusLabel_close.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this._toolStripStatusLabel_close.BorderStyle = System.Windows.Forms.Border3DStyle.RaisedOuter;
			this._toolStripStatusLabel_close.Name = "_toolStripStatusLabel_close";
			this._toolStripStatusLabel_close.Size = new System.Drawing.Size(43, 22);
			this._toolStripStatusLabel_close.Text = "Close";
			this._toolStripStatusLabel_close.Click += new System.EventHandler(this._toolStripStatusLabel_close_Click);
			// 
			// FrameForm
			// 
			this.BackColor = System.Drawing.Color.FromArgb(192, 0, 192);
			this.ClientSize = new System.Drawing.Size(384, 384);
			this.Controls.Add(this.statusStrip_main);
			this.Name = "FrameForm";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FrameForm_Load);
			this.Move += new System.EventHandler(this.FrameForm_Move);
			this.Resize += new System.EventHandler(this.FrameForm_Resize);
			this.statusStrip_main.ResumeLayout(false);
			this.statusStrip_main.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
