/*
 * Hosts one page's content control inside a ToolStripContainer under a menu strip, with a status
 * strip at the bottom. The constructor builds the page's PageInfo first and hands it to a factory
 * that makes the content. GetMenuControl gives out the strip areas by StripPlace, so other code
 * can add menus and tools, and each time the control is shown, top-level menus without entries are
 * hidden.
 */
namespace PelsaVan.Windows.Forms
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	
	internal sealed class TabPageMenu : UserControl
	{
		#region fields
		
		readonly PageInfo _page_info = null;
		readonly TabPanel _panel = null;
		readonly Control _control;
		
		#endregion fields
		
		#region properties
		public PageInfo PageInfo
		{
			get {return _page_info;}
		}
		
		public TabPanel TabPanel
		{
			get {return _panel;}
		}
		
		public Control Control
		{
			get {return _control;}
		}
		
		#endregion properties
		
		#region constructors
		
		public TabPageMenu(int index, TabPanel panel, Func<PageInfo, Control> factory)
		{
			InitializeComponent();

			this.TabIndex = index;
			this._panel = panel;
			// PageInfo must exist before the factory runs, since the factory receives it; a null
			// result leaves the content panel empty.
			this._page_info = new PageInfo(this);
			this._control = factory(this._page_info);
			if(this._control != null)
			{
				this._control.Dock = DockStyle.Fill;
				this._control.Name = "_";
				this._toolStripContainer0.ContentPanel.Controls.Add(_control);
			}
			this.Name               = "_";
			this._menuStrip0.Name   = "_";
			this._statusStrip0.Name = "_";
			this._toolStripContainer0.Name = "_";
		}

		#endregion constructors
		
		#region pubilc methods

		internal void TitleUpDate()
		{
			_panel.TitleUpDate();
		}

		public Control GetMenuControl(StripPlace place)
		{
			switch (place)
			{
				case StripPlace.Menu:
					return this._menuStrip0;
				case StripPlace.Status:
					return this._statusStrip0;
				case StripPlace.ToolTop:
					return this._toolStripContainer0.TopToolStripPanel;
				case StripPlace.ToolLeft:
					return this._toolStripContainer0.LeftToolStripPanel;
				case StripPlace.ToolRight:
					return this._toolStripContainer0.RightToolStripPanel;
				case StripPlace.ToolBottom:
					return this._toolStripContainer0.BottomToolStripPanel;
			}
			// Any StripPlace not listed above yields null.
			return null;
		}

		#endregion pubilc methods

		#region protected methods
		
		protected override void OnVisibleChanged(EventArgs e)
		{
			// Only ToolStripMenuItem entries count: a File menu with two entries and an empty Edit
			// menu leave File visible, Edit hidden and the strip shown; if no menu has entries,
			// the whole strip is hidden.
			if(Visible)
			{
				bool result = false;
				foreach(var sub in _menuStrip0.Items)
				{
					var menu_sub = sub as ToolStripMenuItem;
					if(menu_sub != null)
					{
						bool has_items = menu_sub.DropDownItems.Count > 0;
						menu_sub.Visible = has_items;
						result |= has_items;
					}
				}
				this._menuStrip0.Visible = result;
			}
			base.OnVisibleChanged(e);
		}
		
		#endregion protected methods
		
		#region object methods
		
		public override string ToString()
		{
			// Falls back to "null" when the factory returned no control.
			return (_control == null)? "null" : _control.ToString();
		}
		
		#endregion object methods

		#region designer

		private System.ComponentModel.IContainer components;
		private ToolStripContainer _toolStripContainer0;
		private StatusStrip _statusStrip0;
		private MenuStrip _menuStrip0;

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
			this._toolStripContainer0 = new ToolStripContainer();
			this._statusStrip0 = new StatusStrip();
			this._menuStrip0 = new MenuStrip();
			this._toolStripContainer0.BottomToolStripPanel.SuspendLayout();
			this._toolStripContainer0.SuspendLayout();
			this.SuspendLayout();
			// 
			// _toolStripContainer0
			// 
			this._toolStripContainer0.BottomToolStripPanel.Controls.Add(this._statusStrip0);
			this._toolStripContainer0.ContentPanel.Size = new Size(250, 129);
			this._toolStripContainer0.Dock = DockStyle.Fill;
			this._toolStripContainer0.Location = new Point(0, 24);
			this._toolStripContainer0.Name = "_toolStripContainer0";
			this._toolStripContainer0.Size = new Size(250, 176);
			this._toolStripContainer0.TabIndex = 1;
			this._toolStripContainer0.Text = "toolStripContainer0";
			// 
			// _statusStrip0
			// 
			this._statusStrip0.Dock = DockStyle.None;
			this._statusStrip0.Location = new Point(0, 0);
			this._statusStrip0.Name = "_statusStrip0";
			this._statusStrip0.RightToLeft = RightToLeft.Yes;
			this._statusStrip0.Size = new Size(250, 22);
			this._statusStrip0.TabIndex = 0;
			// 
			// _menuStrip0
			// 
			this._menuStrip0.Location = new Point(0, 0);
			this._menuStrip0.Name = "_menuStrip0";
			this._menuStrip0.Size = new Size(250, 24);
			this._menuStrip0.TabIndex = 0;
			this._menuStrip0.Text = "menuStrip1";
			// 
			// TabPageMenu
			// 
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this._toolStripContainer0);
			this.Controls.Add(this._menuStrip0);
			this.Name = "TabPageMenu";
			this.Size = new Size(250, 200);
			this._toolStripContainer0.BottomToolStripPanel.ResumeLayout(false);
			this._toolStripContainer0.BottomToolStripPanel.PerformLayout();
			this._toolStripContainer0.ResumeLayout(false);
			this._toolStripContainer0.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion designer
	}
}
