/*
 * Shows a modal progress dialog for a ProgressControlTopLevel, with one label and bar pair for
 * each progress level and a Cancel button. Start and Stop marshal onto the UI thread, where
 * StartCore hooks the cancel paths and starts a timer, and each tick UpdateProgressCore reads the
 * UpdateList and refreshes the texts and bars. Both Cancel and a close attempt stop the updates
 * and forward the cancellation instead of closing. Stop must run before TimerClose, because while
 * the FormClosing handler is attached every Close is cancelled.
 */
namespace PelsaVan.Windows.Forms
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using PelsaVan.ComponentModel;
	using PelsaVan.Text;
	
	internal class ProgressForm : DialogFormCore
	{
		#region fields
		
		readonly OnScreenMove _move;
		readonly ProgressControlTopLevel _prog;

		readonly IDictionary<int, Label> _labels = new Dictionary<int, Label>();
		readonly IDictionary<int, ProgressBar> _bars = new Dictionary<int, ProgressBar>();
		
		#endregion fields

		#region initialize

		private ProgressForm()
		{
			InitializeComponent();
		}

		public ProgressForm(ProgressControlTopLevel prog)
			: this()
		{
			// Level 0 uses the designer-made controls; AddLevel creates the rest.
			this._labels[0] = this.label0;
			this._bars[0] = this.progressBar0;
			
			this._move = new OnScreenMove(this);
			this._move.SetEvent(tableLayoutPanel0);
			
			this._prog = prog;
			this.timer0.Interval = prog.DisplayInterval;
		}
		
		#endregion initialize
		
		#region public methods
		
		/// <summary>
		/// A non-zero wait uses a one-shot System.Timers.Timer whose Elapsed runs off the UI
		/// thread, so Close goes through Invoke; the timer disposes itself in that handler.
		/// </summary>
		public void TimerClose(int waitTime)
		{
			if (waitTime == 0)
			{
				Invoke((Action)Close);
				return;
			}
			System.Timers.Timer timer = new System.Timers.Timer();
			timer.Interval = waitTime;
			timer.AutoReset = false;
			timer.Elapsed += (_, __) => { timer.Dispose(); Invoke((Action)Close); };
			timer.Enabled = true;
		}

		/// <summary>
		/// Does nothing on a hidden form; otherwise runs StartCore on the UI thread.
		/// </summary>
		public void Start()
		{
			if(!Visible) return;
			Invoke((Action)StartCore);
		}

		public void Stop()
		{
			if(!Visible) return;
			Invoke((Action)StopCore);
		}
		
		#endregion public methods
		
		#region nprivate methods

		private void StartCore()
		{
			this.button_cancel.Enabled = true;
			// Removing each handler before adding it keeps one subscription even when StartCore
			// runs again, from Load and then Start.
			this.button_cancel.Click -= this.button_cancel_Click;
			this.button_cancel.Click += this.button_cancel_Click;
			this.FormClosing -= this.ProgressForm_FormClosing;
			this.FormClosing += this.ProgressForm_FormClosing;
			UpdateProgressCore();
			this.timer0.Enabled = true;
		}

		private void StopCore()
		{
			// The timer is stopped first so no tick follows the final update, and unhooking
			// FormClosing lets a later Close actually close the form.
			this.timer0.Enabled = false;
			UpdateProgressCore();
			this.button_cancel.Enabled = false;
			this.button_cancel.Click -= this.button_cancel_Click;
			this.FormClosing -= this.ProgressForm_FormClosing;
		}
		
		private void UpdateProgressCore()
		{
			foreach (var prog in _prog.UpdateList)
			{
				// AddLevel creates the next free index, not prog.Index, so levels must first
				// appear in order 0, 1, 2 and so on for the lookups below to find them.
				if (!_labels.ContainsKey(prog.Index))
				{
					AddLevel();
				}
				
				string main = prog.DescriptionMain;
				string sub  = prog.DescriptionSub;
				int step    = prog.PhaseStep;
				int length  = prog.StepLength;
				int progress = prog.TotalStep;
				int tlength = prog.TotalStepLength;
				var time    = (DateTime.Now - prog.StartTime).TotalMilliseconds;
				
				var texts = Enumerable.Empty<string>();
				if(prog.Name.Length > 0) texts = texts.ConcatItem(prog.Name);
				if(main.Length > 0) texts = texts.ConcatItem(main);
				if(sub .Length > 0) texts = texts.ConcatItem(sub );
				texts = texts.ConcatItem(step + " / " + length);
				// With zero steps done, no estimate is made, which also avoids dividing by zero.
				if(progress > 0)
				{
					// Average time per finished step times the steps left; for example 4000 ms for
					// 20 of 100 steps gives 200 ms times 80, or 16 seconds.
					var lastSpan = TimeSpan.FromMilliseconds(time / progress * (tlength - progress));
					texts = texts.ConcatItem(OperationInfoTimeSpan.ToString(lastSpan) + " left");
				}
				
				this._labels[prog.Index].Text = texts.ToSingleStringLines();
				// Maximum is set before Value so a larger total doesn't leave the new Value above
				// the old maximum.
				this._bars[prog.Index].Maximum = tlength;
				this._bars[prog.Index].Value = progress;
			}
		}
		
		private void AddLevel()
		{
			// Rows hold all labels, then all bars, then the button, so the count is 2 times the
			// levels plus 1. From 3 rows, index is 1: a percent row inserted at 1 and a 30-pixel
			// row at 2 give 5 rows, with labels in rows 0 and 1, bars in 2 and 3, and the button
			// in 4.
			int index = (tableLayoutPanel0.RowStyles.Count - 1)/2;
			var rowStyleInfo = new RowStyle(SizeType.Percent, 100);
			var rowStyleBar = new RowStyle(SizeType.Absolute , 30);
			this._labels[index] = new Label();
			this._bars[index] = new ProgressBar();
			this._labels[index].Dock = DockStyle.Fill;
			this._labels[index].TextAlign = ContentAlignment.MiddleCenter;
			this._bars[index].Dock = DockStyle.Fill;
			this._bars[index].Minimum = 0;
			
			this.tableLayoutPanel0.RowStyles.Insert(index, rowStyleInfo);
			this.tableLayoutPanel0.RowStyles.Insert(index*2, rowStyleBar);
			// Every control is removed and placed again because inserting rows shifts all bar and
			// button positions.
			this.tableLayoutPanel0.Controls.Clear();
			for (int i = 0; i <= index; i++)
			{
				this.tableLayoutPanel0.Controls.Add(this._labels[i], 0, i);
				this.tableLayoutPanel0.Controls.Add(this._bars[i], 0, index + 1 + i);
			}
			this.tableLayoutPanel0.Controls.Add(this.button_cancel, 0, this.tableLayoutPanel0.RowStyles.Count - 1);

			this.Height += 70;
		}
		
		#endregion nprivate methods
		
		#region event handlers
		
		private void button_cancel_Click(object sender, EventArgs e)
		{
			StopCore();
			this._prog.Cancel();
		}
		
		/// <summary>
		/// Closing is refused; the user's close attempt becomes a cancel request, and the form
		/// stays open until Stop and TimerClose.
		/// </summary>
		private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			StopCore();
			this._prog.Cancel();
			e.Cancel = true;
		}
		
		private void timer0_Tick(object sender, EventArgs e)
		{
			UpdateProgressCore();
		}
		
		private void ProgressForm_Load(object sender, EventArgs e)
		{
			StartCore();
		}
		
		#endregion event handlers

		#region designer

		private IContainer components;
		private TableLayoutPanel tableLayoutPanel0;
		private Label label0;
		private ProgressBar progressBar0;
		private System.Windows.Forms.Timer timer0;
		private Button button_cancel;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.tableLayoutPanel0 = new TableLayoutPanel();
			this.label0 = new Label();
			this.progressBar0 = new ProgressBar();
			this.button_cancel = new Button();
			this.timer0 = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel0.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel0
			// 
			this.tableLayoutPanel0.ColumnCount = 1;
			this.tableLayoutPanel0.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel0.Controls.Add(this.label0, 0, 0);
			this.tableLayoutPanel0.Controls.Add(this.progressBar0, 0, 1);
			this.tableLayoutPanel0.Controls.Add(this.button_cancel, 0, 2);
			this.tableLayoutPanel0.Dock = DockStyle.Fill;
			this.tableLayoutPanel0.Location = new Point(0, 0);
			this.tableLayoutPanel0.Name = "tableLayoutPanel0";
			this.tableLayoutPanel0.RowCount = 3;
			this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
			this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
			this.tableLayoutPanel0.Size = new Size(284, 234);
			this.tableLayoutPanel0.TabIndex = 0;
			// 
			// label0
			// 
			this.label0.Dock = DockStyle.Fill;
			this.label0.Location = new Point(3, 0);
			this.label0.Name = "label0";
			this.label0.Size = new Size(278, 174);
			this.label0.TabIndex = 0;
			this.label0.Text = "-";
			this.label0.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// progressBar0
			// 
			this.progressBar0.Dock = DockStyle.Fill;
			this.progressBar0.Location = new Point(3, 177);
			this.progressBar0.Name = "progressBar0";
			this.progressBar0.Size = new Size(278, 24);
			this.progressBar0.TabIndex = 1;
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = DialogResult.Cancel;
			this.button_cancel.Dock = DockStyle.Right;
			this.button_cancel.Location = new Point(206, 207);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new Size(75, 24);
			this.button_cancel.TabIndex = 2;
			this.button_cancel.Text = "Cancel";
			this.button_cancel.UseVisualStyleBackColor = true;
			// 
			// timer0
			// 
			this.timer0.Interval = 500;
			this.timer0.Tick += new EventHandler(this.timer0_Tick);
			// 
			// ProgressForm
			// 
			this.CancelButton = this.button_cancel;
			this.ClientSize = new Size(284, 234);
			this.Controls.Add(this.tableLayoutPanel0);
			this.Name = "ProgressForm";
			this.Load += new EventHandler(this.ProgressForm_Load);
			this.tableLayoutPanel0.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion designer
	}
}
