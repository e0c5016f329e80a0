/*
 * Puts a page in a TabControl, filled by a TabPageMenu that a factory builds for it, and serves it
 * through IPanel. The tab text is the PageInfo title with a trailing "*" while CheckClose.Value is
 * true, and it is updated whenever that value changes. The owning TabForm and TabControl come from
 * the constructor or, if null there, from the parent chain.
 */
namespace PelsaVan.Windows.Forms
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	
	internal class TabPanel : TabPage, IPanel
	{
		#region fields
		
		readonly TabPageMenu _menu;
		System.Windows.Forms.TabControl _control;
		TabForm _form;
		public TabForm TabForm { get { return this._form; } }
		public TabPageMenu TabPageMenu { get{ return _menu; } }
		
		#endregion fields
		
		#region constructor

		internal TabPanel(TabForm form, System.Windows.Forms.TabControl tabControl, Func<TabPanel, TabPageMenu> menuFact)
		{
			this._form = form;
			this._control = tabControl;
			// The factory gets this panel while _menu is still null, which is why TitleUpDate
			// checks for null.
			this._menu = menuFact(this);
			this.Name = "_";
			this.AddControlCore(_menu);
			this._menu.PageInfo.CheckClose.ValueChanged += TitleUpDate;
		}
		
		void IWindow.Close()
		{
			this._menu.PageInfo.ClosePage();
		}
		
		void IPanel.AddControl(Control control)
		{
			AddControlCore(control);
		}
		
		void AddControlCore(Control control)
		{
			control.Dock = DockStyle.Fill;
			this.Controls.Add(control);
		}
		#endregion constructor
		
		#region protected methods

		protected override void Select(bool directed, bool forward)
		{
			base.Select(directed, forward);
			// Besides focusing the page, makes it the selected tab of its TabControl.
			if(this._control != null)
				this._control.SelectedIndex = this._control.TabPages.IndexOf(this);
		}
		protected override void OnParentChanged(EventArgs e)
		{
			// The ?? keeps the first value found, so the constructor's arguments are never
			// replaced when the page moves to another parent.
			_form = _form ?? GuiSynchronizer.ParentControl<TabForm>(this);
			_control = _control ?? GuiSynchronizer.ParentControl<System.Windows.Forms.TabControl>(this);
			base.OnParentChanged(e);
		}

		#endregion protected methods
		
		#region public methods
		
		/// <summary>
		/// Always reports false and ignores assignment.
		/// </summary>
		public bool IsMaximized { get { return false; } set { } }

		#endregion public methods
		
		#region internal methods
		
		internal void TitleUpDate()
		{
			if(this._menu == null) return;
			this.Text = this._menu.PageInfo.Title + (this._menu.PageInfo.CheckClose.Value ? "*" : "");
		}
		
		#endregion internal methods

		#region interface
		
		public string Title
		{
			get { return _menu.PageInfo.Title; }
			set { _menu.PageInfo.Title = value; }
		}
		
		public Point OnScreenPoint
		{
			get { return ScreenLocater.OnScreenPoint(this); }
			set
			{
				var form = this._form;
				// With no owning form, setting a position has no effect; the size setter below
				// does the same.
				if(form != null)
					ScreenLocater.OnScreenPoint(this, form.PanelForm, value);
			}
		}
		
		public System.Drawing.Size OnScreenSize
		{
			get { return this.Size; }
			set
			{
				var form = this._form;
				if(form != null)
					this.OnScreenSizeFilled(form.PanelForm, value);
			}
		}
		
		#endregion interface
	
		#region object methods
		
		public override string ToString()
		{
			// [page title/form title]
			string catch_section = PelsaVan.Text.NumberFormatOptions.ToCatched(this.Title + "/" + this._form.Text, "[]");
			return catch_section;
		}
		
		/// <summary>
		/// base.Select() still reaches the Select(bool, bool) override above, so the page also
		/// becomes the selected tab.
		/// </summary>
		void IWindow.Select() { base.Select(); }

		#endregion object methods
	}
}
