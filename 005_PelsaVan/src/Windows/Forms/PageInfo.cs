namespace PelsaVan.Windows.Forms
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;

	/// <summary>
	/// Page side of a TabForm tab: title, close check, settings events and the window settings of
	/// one page, and the builder that turns the strip attributes of its menu sets into the page's
	/// menu, tool, status and context strips.
	/// </summary>
	public sealed class PageInfo : IPanel
	{
		#region fields

		readonly TabPageMenu _menu;
		readonly List<MenuSetCore> _menus = new List<MenuSetCore>();
		readonly Dictionary<int, ContextMenuStrip> _contexts = new Dictionary<int, ContextMenuStrip>();
		readonly ValueWatcher<bool> _check_close = new ValueWatcher<bool>();
		string _title;
		string _visualizer_base;
		string _visualizer_text;

		/// <summary>
		/// Items placed so far, by their collection and index; the strips are filled from these
		/// in index order once every attribute is read.
		/// </summary>
		Dictionary<ToolStripItemCollection, SortedDictionary<int, ToolStripItem>> _places;
		/// <summary>
		/// The lists of the menu, status and tool strips themselves, which get no separators.
		/// </summary>
		HashSet<ToolStripItemCollection> _flat;

		#endregion fields

		#region constructors

		internal PageInfo(TabPageMenu menu)
		{
			this._menu = menu;
		}

		#endregion constructors

		#region events

		public event Action<Control> SettingImporting;
		public event Action<Control> SettingImported;
		public event Action<Control> SettingExporting;
		public event Action<Control> SettingExported;
		/// <summary>
		/// Raised once the strips are built and the page sits in its window.
		/// </summary>
		public event Action Loaded;
		public event Action Closed;

		#endregion events

		#region properties

		/// <summary>
		/// Number given by the window when the page was made; unique within the process.
		/// </summary>
		public int Index
		{
			get { return this._menu.TabIndex; }
		}

		public string Title
		{
			get { return this._title ?? "Page" + this.Index; }
			set
			{
				this._title = value;
				this._menu.TitleUpDate();
			}
		}

		/// <summary>
		/// While true the tab shows "*" and closing the page asks first.
		/// </summary>
		public ValueWatcher<bool> CheckClose
		{
			get { return this._check_close; }
		}

		/// <summary>
		/// The window the page is in now; pages move between windows when divided or combined.
		/// </summary>
		public Form Window
		{
			get { return GuiSynchronizer.ParentControl<TabForm>(this._menu) ?? this._menu.TabPanel.TabForm; }
		}

		public ValueWatcher<decimal> WindowTransparency
		{
			get { return this._menu.TabPanel.TabForm._common_settings.Transparency; }
		}
		public ValueWatcher<bool> WindowBlackTransparent
		{
			get { return this._menu.TabPanel.TabForm._common_settings.BlackTransparent; }
		}
		public ValueWatcher<bool> WindowWhiteTransparent
		{
			get { return this._menu.TabPanel.TabForm._common_settings.WhiteTransparent; }
		}
		public ValueWatcher<bool> WindowTopMost
		{
			get { return this._menu.TabPanel.TabForm._common_settings.TopMost; }
		}

		#endregion properties

		#region menus

		public Control GetMenuControl(StripPlace place)
		{
			return this._menu.GetMenuControl(place);
		}

		/// <summary>
		/// Names the menu and its sub-menu that list the page's tool strips with a check item each.
		/// </summary>
		public void SetToolStripVisualizersLabels(string baseText, string text)
		{
			this._visualizer_base = baseText;
			this._visualizer_text = text;
		}

		/// <summary>
		/// The menu set's strip attributes are read by MakeMenu, after its constructor has run.
		/// </summary>
		public void AddMenu(MenuSetCore menu)
		{
			Checker.ArgumentNotNull(menu);
			this._menus.Add(menu);
		}

		/// <summary>
		/// Made on first request, so a content can take its context menu before the items exist.
		/// </summary>
		public ContextMenuStrip GetContextMenu(int contextIndex)
		{
			ContextMenuStrip strip;
			if (!this._contexts.TryGetValue(contextIndex, out strip))
			{
				strip = new ContextMenuStrip() { Name = "_" };
				this._contexts.Add(contextIndex, strip);
			}
			return strip;
		}

		/// <summary>
		/// Builds every strip from the attributes of the added menu sets, reads the saved settings,
		/// then calls onMenuMade, which puts the page into its window, and raises Loaded.
		/// </summary>
		public void MakeMenu(Action onMenuMade)
		{
			this._places = new Dictionary<ToolStripItemCollection, SortedDictionary<int, ToolStripItem>>();
			var tools = new SortedDictionary<int, ToolStrip>[4];
			var menu_items = ((ToolStrip)this.GetMenuControl(StripPlace.Menu)).Items;
			var status_items = ((ToolStrip)this.GetMenuControl(StripPlace.Status)).Items;
			this._flat = new HashSet<ToolStripItemCollection>() { menu_items, status_items };

			foreach (var set in this._menus)
			{
				foreach (var member in set.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
				{
					if (!(member is MethodInfo || member is PropertyInfo))
						continue;
					foreach (StripItemAttribute attr in Attribute.GetCustomAttributes(member, typeof(StripItemAttribute), true))
					{
						var path = attr.PlaceItems;
						var level = 1;
						ToolStripItemCollection items;
						switch (attr.BaseStrip)
						{
							case StripPlace.Menu:
								items = menu_items;
								level = 0;
								break;
							case StripPlace.Status:
								items = status_items;
								level = 0;
								break;
							case StripPlace.Context:
								items = this.GetContextMenu(path[0].Index).Items;
								break;
							default:
								items = this.ToolStripOf(tools, attr.BaseStrip, path[0]).Items;
								break;
						}
						// Every level but the last is a drop-down item holding the next level.
						for (; level < path.Count - 1; ++level)
							items = this.Branch(items, path[level], attr.BaseStrip).DropDownItems;

						var index = path[path.Count - 1].Index;
						var exist = this.PlaceOf(items, index);
						var item = attr.MakeItem(set, member, exist);
						if (item != null)
							this.PlaceOf(items)[index] = item;
					}
				}
			}

			this.MakeVisualizers(menu_items, tools);

			foreach (var pair in this._places)
			{
				// Drop-down lists get a separator where the high byte of the index changes, so
				// 0x0201..0x0204 and 0x0401..0x0405 form two groups.
				var drop_down = !this._flat.Contains(pair.Key);
				var group = (int?)null;
				foreach (var item in pair.Value)
				{
					if (drop_down && group != null && group != item.Key >> 8)
						pair.Key.Add(new ToolStripSeparator());
					group = item.Key >> 8;
					pair.Key.Add(item.Value);
				}
			}
			this._places = null;
			this._flat = null;

			for (int i = 0; i < tools.Length; ++i)
			{
				if (tools[i] == null)
					continue;
				var panel = (ToolStripPanel)this.GetMenuControl(StripPlace.ToolTop + i);
				foreach (var strip in tools[i].Values)
					panel.Join(strip);
			}

			this._menu.TitleUpDate();
			this.ImportSetting();
			onMenuMade();
			var loaded = this.Loaded;
			if (loaded != null)
				loaded();
		}

		/// <summary>
		/// Adds the check items that show or hide each tool strip under the visualizer menu.
		/// </summary>
		void MakeVisualizers(ToolStripItemCollection menuItems, SortedDictionary<int, ToolStrip>[] tools)
		{
			var strips = tools.Where(t => t != null).SelectMany(t => t.Values).ToArray();
			if (this._visualizer_base == null || strips.Length == 0)
				return;

			var top = this.PlaceOf(menuItems).Values.OfType<ToolStripDropDownItem>().FirstOrDefault(item => item.Name == this._visualizer_base) ??
				this.Branch(menuItems, new StripIndex(int.MaxValue, this._visualizer_base), StripPlace.Menu);
			var sub = this.Branch(top.DropDownItems, new StripIndex(int.MaxValue, this._visualizer_text), StripPlace.Menu);
			var index = 0;
			foreach (var strip in strips)
			{
				// Only the check drives the strip: a strip also reads as hidden while its page is
				// not the selected tab.
				var check = new ToolStripMenuItem(strip.Text) { Name = strip.Name, CheckOnClick = true, Checked = true };
				var target = strip;
				check.CheckedChanged += (_, __) => target.Visible = check.Checked;
				this.PlaceOf(sub.DropDownItems)[index++] = check;
			}
		}

		/// <summary>
		/// The drop-down item at the index, made if missing; a later level that names it gives it
		/// its text.
		/// </summary>
		ToolStripDropDownItem Branch(ToolStripItemCollection items, StripIndex place, StripPlace baseStrip)
		{
			var branch = (ToolStripDropDownItem)this.PlaceOf(items, place.Index);
			if (branch == null)
			{
				branch = baseStrip == StripPlace.Menu || baseStrip == StripPlace.Context ?
					(ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
				branch.Name = place.Index.ToString();
				branch.Text = place.Index.ToString();
				this.PlaceOf(items)[place.Index] = branch;
			}
			if (place.Name != null && branch.Name == place.Index.ToString())
			{
				branch.Name = place.Name;
				branch.Text = "&" + place.Name;
			}
			return branch;
		}

		ToolStrip ToolStripOf(SortedDictionary<int, ToolStrip>[] tools, StripPlace place, StripIndex index)
		{
			var i = place - StripPlace.ToolTop;
			var strips = tools[i] ?? (tools[i] = new SortedDictionary<int, ToolStrip>());
			ToolStrip strip;
			if (!strips.TryGetValue(index.Index, out strip))
			{
				strip = new ToolStrip() { Name = index.Index.ToString(), Text = index.Index.ToString() };
				strips.Add(index.Index, strip);
				this._flat.Add(strip.Items);
			}
			if (index.Name != null && strip.Name == index.Index.ToString())
			{
				strip.Name = index.Name;
				strip.Text = index.Name;
			}
			return strip;
		}

		SortedDictionary<int, ToolStripItem> PlaceOf(ToolStripItemCollection items)
		{
			SortedDictionary<int, ToolStripItem> place;
			if (!this._places.TryGetValue(items, out place))
			{
				place = new SortedDictionary<int, ToolStripItem>();
				this._places.Add(items, place);
			}
			return place;
		}

		ToolStripItem PlaceOf(ToolStripItemCollection items, int index)
		{
			ToolStripItem item;
			this.PlaceOf(items).TryGetValue(index, out item);
			return item;
		}

		#endregion menus

		#region page

		/// <summary>
		/// Adds a page of the factory to the page's window and returns the core it made, the
		/// MenuSetCore for a menu set factory.
		/// </summary>
		public object AddPage(TabForm.IContentsFactory factory)
		{
			Checker.ArgumentNotNull(factory);
			((TabForm)this.Window).AddPage(factory);
			return factory.LastCore;
		}

		public void ImportSetting()
		{
			this.RaiseSetting(this.SettingImporting);
			this.RaiseSetting(this.SettingImported);
		}

		public void ExportSetting()
		{
			this.RaiseSetting(this.SettingExporting);
			this.RaiseSetting(this.SettingExported);
		}

		void RaiseSetting(Action<Control> handler)
		{
			if (handler != null)
				handler(this._menu);
		}

		/// <summary>
		/// Asks first while CheckClose is set; false when the user keeps the page. Otherwise the
		/// tab leaves its window, Closed is raised and an emptied window closes.
		/// </summary>
		public bool ClosePage()
		{
			var form = this.Window as TabForm;
			if (this._check_close.Value &&
				MessageBox.Show(form, this.Title + " is changed. Close it?", "Close Page", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return false;

			var panel = this._menu.TabPanel;
			if (panel.Parent != null)
				panel.Parent.Controls.Remove(panel);
			var closed = this.Closed;
			if (closed != null)
				closed();
			if (form != null)
				form.CloseCheckTabCount();
			return true;
		}

		#endregion page

		#region interface

		public IntPtr Handle
		{
			get { return this._menu.Handle; }
		}

		public bool IsMaximized
		{
			get { return this._menu.TabPanel.IsMaximized; }
			set { this._menu.TabPanel.IsMaximized = value; }
		}

		public void Select()
		{
			this._menu.TabPanel.Select();
		}

		public void Close()
		{
			this.ClosePage();
		}

		public Point OnScreenPoint
		{
			get { return this._menu.TabPanel.OnScreenPoint; }
			set { this._menu.TabPanel.OnScreenPoint = value; }
		}

		public Size OnScreenSize
		{
			get { return this._menu.TabPanel.OnScreenSize; }
			set { this._menu.TabPanel.OnScreenSize = value; }
		}

		public void AddControl(Control control)
		{
			((IPanel)this._menu.TabPanel).AddControl(control);
		}

		#endregion interface

		public override string ToString()
		{
			return this.Title;
		}
	}
}
