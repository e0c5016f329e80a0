/*
 * The base forms shared by the application's windows. FormCore exposes its whole window area and
 * an inset client area as IPanel objects, created lazily. It routes IWindow and IOnScreen members
 * to the window-area panel. It imports style options on load and exports them on close.
 * DialogFormCore turns that persistence off and sets fixed dialog chrome.
 */
using System;
using System.Windows.Forms;
using PelsaVan.Drawing;
using PelsaVan.Windows.Forms;
using PelsaVan.Resources;

namespace PelsaVan.Windows.Forms
{
	public class FormCore : Form, IWindow
	{
		System.ComponentModel.IContainer components;
		
		IPanel _panel_form;
		public IPanel PanelForm
		{
			get
			{
				// Created on first access and then reused by the explicit IOnScreen members.
				if(_panel_form == null)
					_panel_form = WindowForms.WindowArea(this);
				return _panel_form;
			}
		}
		IPanel _panel_client;
		public IPanel PanelClient
		{
			get
			{
				if(_panel_client == null)
					_panel_client = new BasePanelClientArea(this);
				return _panel_client;
			}
		}
		
		bool IWindow.IsMaximized { get { return PanelForm.IsMaximized; } set { PanelForm.IsMaximized = value; } }
		string IOnScreen.Title { get { return PanelForm.Title; } set { PanelForm.Title = value; } }
		System.Drawing.Point IOnScreen.OnScreenPoint { get { return PanelForm.OnScreenPoint; } set { PanelForm.OnScreenPoint = value; } }
		System.Drawing.Size IOnScreen.OnScreenSize { get { return PanelForm.OnScreenSize; } set { PanelForm.OnScreenSize = value; } }
		
		class BasePanelClientArea : BasePanelFormArea
		{
			FormCore _owner;
			public BasePanelClientArea(FormCore owner) : base(owner) { this._owner = owner; }
			public override System.Drawing.Point OnScreenPoint {
				// The client panel is shifted by the InValidClient insets. For example, with
				// InValidClientTop 20 the reported point is 20 px lower, and the setter subtracts
				// the same amount.
				get { return ScreenLocater.OnScreenPoint(_owner).Add(_owner.InValidClientLeft, _owner.InValidClientTop); }
				set { ScreenLocater.OnScreenPointClient(_owner, value.Add(-_owner.InValidClientLeft, -_owner.InValidClientTop)); }
			}
			/// <summary>
			/// For example, with a 384×362 ClientSize and top and bottom insets of 20 and 10, this
			/// reports 384×332. The setter adds the insets back.
			/// </summary>
			public override System.Drawing.Size OnScreenSize { get { return _owner.ClientSize.Add(-_owner.InValidClientLeft - _owner.InValidClientRight, -_owner.InValidClientTop - _owner.InValidClientBottom); } set { _owner.ClientSize = value.Add(_owner.InValidClientLeft + _owner.InValidClientRight, _owner.InValidClientTop + _owner.InValidClientBottom); } }
		}
		
		public FormCore()
		{
			InitializeComponent();
			this.Icon = Logo.Icon;
		}
		void IWindow.Select()
		{
			base.Select();
		}
		void IWindow.Close() { Close(); }
		protected virtual bool Initialize { get { return true; } }
		/// <summary>
		/// Style options are exported only when Initialize is true. DialogFormCore returns false,
		/// so dialogs skip it.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if(Initialize)
				ApplicationStyleOptions.Export(this);
		}
		protected override void OnLoad(System.EventArgs e)
		{
			// Any exception from importing style options is swallowed, so the form still loads
			// with its default layout.
			WindowForms.DeleteSplashWindow();
			try {
				if(Initialize)
					ApplicationStyleOptions.Import(this);
			}
			catch(System.Exception) {
			}
			base.OnLoad(e);
		}
		protected virtual int InValidClientTop { get { return 0; } }
		protected virtual int InValidClientBottom { get { return 0; } }
		protected virtual int InValidClientLeft { get { return 0; } }
		protected virtual int InValidClientRight { get { return 0; } }
		
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleMode = AutoScaleMode.None;
			BackgroundImageLayout = ImageLayout.Stretch;
			ClientSize = new System.Drawing.Size(384, 362);
			Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			KeyPreview = true;
			Margin = new Padding(3, 4, 3, 4);
			MinimumSize = new System.Drawing.Size(250, 100);
			Name = "FormCore";
			SizeGripStyle = SizeGripStyle.Show;
			ResumeLayout(false);
		}
	}
	public class DialogFormCore : FormCore
	{
		System.ComponentModel.IContainer components;
		
		public DialogFormCore()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Turns off the style import and export that FormCore performs on load and close.
		/// </summary>
		protected override bool Initialize { get { return false; } }
		
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			ClientSize = new System.Drawing.Size(384, 384);
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DialogFormCore";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Show;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
		}
	}
}
