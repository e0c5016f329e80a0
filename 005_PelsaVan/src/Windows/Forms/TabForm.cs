/*
 * Hosts pages made by content factories as tabs of a form, with a trailing "New" tab of buttons
 * that create pages, and lets pages be split into new forms, merged back, moved between forms or
 * closed. Forms made by dividing form a doubly linked chain through _prev and _next, changed under
 * a lock on the TabForm type. All forms in a chain share one CommonSettings and one factory list,
 * so a top-most or transparency change reaches each of them. AddNewPageCore wraps a factory in a
 * TabPanel and adds it only when the page's menu setup invokes its callback; AddTab keeps the
 * factory tab last. Closing first asks each page on the form to close, and may instead merge the
 * next form into the head of the chain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Windows.Forms
{
    public sealed partial class TabForm
        : FormCore
    {
        #region static

        /// <summary>
        /// Holds a display name, a maker delegate and a file flag; the name becomes the label on
        /// the factory tab's buttons through ToString.
        /// </summary>
        internal sealed class ContentsFactory
            : NonElement, IContentsFactory
        {
            private bool _use_file;
            private string _name;
            /// <summary>
            /// Called with the new page's PageInfo and the caller's argument; it must return the
            /// page's Control.
            /// </summary>
            private Func<PageInfo, object, Control> _contents_maker;

            public ContentsFactory(
                string name,
                Func<PageInfo, object, Control> contentsMaker,
                bool useFile)
            {
                this._use_file = useFile;
                this._name = name;
                this._contents_maker = contentsMaker;
            }

            public bool UseFile
            {
                get {
                    return this._use_file;
                }
            }

            /// <summary>
            /// Slot for the core object made by the latest MakeContents call; AddNewPageCore and
            /// the MenuSetCore overload of PageFactory clear it and fill it.
            /// </summary>
            public object LastCore
            {
                get;
                set;
            }

            public Control MakeContents(PageInfo page, object arg)
            {
                var c = this._contents_maker(page, arg);

                return c;
            }

            public sealed override string ToString()
            {
                return this._name;
            }
        }

        public interface IContentsFactory
        {
            bool UseFile { get; }

            Control MakeContents(
                PageInfo page,
                object arg);

            object LastCore { get; set; }
        }

        /// <summary>
        /// Rejects a null name or maker through Checker.ArgumentNotNull, then stores the maker
        /// unchanged.
        /// </summary>
        public static IContentsFactory PageFactory(
            string name,
            Func<PageInfo, object, Control> contentsMaker,
            bool useFile)
        {
            Checker.ArgumentNotNull(name);
            Checker.ArgumentNotNull(contentsMaker);

            var r = new ContentsFactory(name, contentsMaker, useFile);

            return r;
        }
        /// <summary>
        /// Adapts a maker that returns a MenuSetCore into one that returns its Content control, and
        /// records the MenuSetCore in LastCore.
        /// </summary>
        public static IContentsFactory PageFactory(
            string name,
            Func<PageInfo, object, MenuSetCore> contentsMaker,
            bool useFile)
        {
            Checker.ArgumentNotNull(name);
            Checker.ArgumentNotNull(contentsMaker);

            IContentsFactory r = null;

            // The lambda reads r, which is assigned by the time it can run, because the
            // ContentsFactory constructor only stores the delegate.
            r = new ContentsFactory(
                name,
                (page, arg) => {
                    // LastCore is cleared before the maker runs so that a value set during the
                    // call can be told apart from an older one.
                    r.LastCore = null;

                    var m = contentsMaker(page, arg);

                    // A LastCore set by the maker itself while it ran is kept; only when it stayed
                    // null is the returned MenuSetCore recorded.
                    r.LastCore = r.LastCore ?? m;

                    return m.Content;
                },
                useFile);

            return r;
        }

        /// <summary>
        /// Appearance options shared by every form of a chain; each option is a ValueWatcher that
        /// forms subscribe to.
        /// </summary>
        internal sealed class CommonSettings
            : NonElement
        {
            public ValueWatcher<bool> TopMost
            {
                get {
                    return this._top_most;
                }
            }
            public ValueWatcher<bool> BlackTransparent
            {
                get {
                    return this._trans_black;
                }
            }
            public ValueWatcher<bool> WhiteTransparent
            {
                get {
                    return this._trans_white;
                }
            }
            public ValueWatcher<decimal> Transparency
            {
                get {
                    return this._transparency;
                }
            }

            /// <summary>
            /// Subscribes the owner to all four watchers so any change reapplies the whole
            /// appearance, and unsubscribes when the owner closes so the shared watchers stop
            /// calling into a closed form. The update runs only on a change, not here.
            /// </summary>
            public void Setting(TabForm owner)
            {
                Action update = () => {
                    owner.TopMost = this._top_most.Value;

                    // Black transparency wins over white; either one forces full opacity so that
                    // only the key colour is see-through.
                    if (this._trans_black.Value) {
                        owner.Opacity = 1d;
                        owner.TransparencyKey = Color.Black;
                    }
                    else if (this._trans_white.Value) {
                        owner.Opacity = 1d;
                        owner.TransparencyKey = Color.White;
                    }
                    else {
                        // With neither key colour chosen, the key set before any setting was
                        // applied is restored. Opacity is one minus the transparency, given the
                        // bounds 0 and 1 through TypeInference.Limit; a transparency of 0.25 gives
                        // an opacity of 0.75.
                        owner.TransparencyKey = owner._trans_none;
                        owner.Opacity = TypeInference.Limit(
                            1d - this._transparency.Value.ToDouble(),
                            0d,
                            1d);
                    }
                };
                this._top_most.ValueChanged += update;
                this._trans_black.ValueChanged += update;
                this._trans_white.ValueChanged += update;
                this._transparency.ValueChanged += update;
                owner.FormClosed += (_, __) => {
                    this._top_most.ValueChanged -= update;
                    this._trans_black.ValueChanged -= update;
                    this._trans_white.ValueChanged -= update;
                    this._transparency.ValueChanged -= update;
                };
            }

            public sealed override string ToString()
            {
                var s = this._top_most.Value ? "TopMost" : "None";

                return s;
            }

            private ValueWatcher<decimal> _transparency = new ValueWatcher<decimal>();
            private ValueWatcher<bool> _trans_white = new ValueWatcher<bool>();
            private ValueWatcher<bool> _trans_black = new ValueWatcher<bool>();
            private ValueWatcher<bool> _top_most = new ValueWatcher<bool>();
        }

        #endregion static
        #region private static

        /// <summary>
        /// Numbers pages across all TabForms; it is pre-incremented, so the first page made gets 1.
        /// </summary>
        private static int __tab_make_index = 0;

        #endregion private static

        #region private/internal

        /// <summary>
        /// The form's TransparencyKey as it stood at construction, captured before
        /// CommonSettings.Setting can change it.
        /// </summary>
        private readonly Color _trans_none;
        /// <summary>
        /// The same instance is handed to every form created by dividing.
        /// </summary>
        internal readonly CommonSettings _common_settings;
        private readonly ReadOnlyCollection<IContentsFactory> _contents_factories; // 0 ≦ Count
        /// <summary>
        /// Neighbours in the chain of forms; null at either end.
        /// </summary>
        private TabForm _prev = null;
        private TabForm _next = null;
        private readonly OnScreenAero _aero;

        /// <summary>
        /// A form made here gets a fresh CommonSettings, so it starts a chain of its own.
        /// </summary>
        internal TabForm(IEnumerable<IContentsFactory> contentsFactories)
            : this(new CommonSettings(), contentsFactories.Where().ToArray().ToReadOnlyCollection())
        {
        }
        private TabForm(
            CommonSettings commonSettings,
            ReadOnlyCollection<IContentsFactory> contentsFactories)
            : this()
        {
            // Must run before Setting, which may change TransparencyKey and later restores this
            // captured value.
            this._trans_none = this.TransparencyKey;
            this._common_settings = commonSettings;
            this._common_settings.Setting(this);
            this._contents_factories = contentsFactories;
            // With no factories the "New" tab is removed and the field set to null; the other
            // methods test _factory_tab for null to handle this case.
            if (this._contents_factories.Count == 0) {
                this._tabControl_main.TabPages.Remove(this._factory_tab);
                this._factory_tab = null;
            }
            else {
                for (int i = 0; i < this._contents_factories.Count; ++i) {
                    var fact = this._contents_factories[i];
                    // Each factory gets a 30-pixel row inserted ahead of the designer's filler row
                    // and last row. With two factories the rows are 0 and 1 for buttons, 2 as the
                    // 100 percent filler and 3 for the close button.
                    this._tableLayoutPanel0.RowStyles.Insert(i, new RowStyle(SizeType.Absolute, 30));

                    // NEW
                    var button0 = new Button();
                    button0.Dock = DockStyle.Fill;
                    button0.TabIndex = i * 2 + 1;
                    // The button label comes from the factory's ToString, which returns the name
                    // given to PageFactory.
                    button0.Text = "NEW " + fact.ToString();
                    button0.Click += (_, __) => {
                        this.AddNewPageCore(fact, "#NEW EMPTY PAGE");
                    };
                    this._tableLayoutPanel0.Controls.Add(button0, 0, i);

                    // OPEN
                    if (fact.UseFile) {
                        var button1 = new Button();
                        button1.Dock = DockStyle.Fill;
                        button1.TabIndex = i * 2 + 1;
                        button1.Text = "OPEN " + fact.ToString();
                        button1.Click += (_, __) => {
                            this.AddNewPageCore(fact, "#EXPECTS TO OPEN FILE");
                        };
                        this._tableLayoutPanel0.Controls.Add(button1, 1, i);
                    }
                }

                // CLOSE ALL
                var close_button = new Button();
                close_button.Dock = DockStyle.Fill;
                close_button.TabIndex = 0;
                close_button.Text = "CLOSE ALL";
                close_button.Click += this._closeAllToolStripMenuItem_Click;
                // Count + 1 addresses the last row, after the filler row, in the second column.
                this._tableLayoutPanel0.Controls.Add(close_button, 1, this._contents_factories.Count + 1);
            }
        }
        private TabForm()
        {
            this.InitializeComponent();

            // The designer controls must exist first, because OnScreenAero is given PanelForm.
            this._aero = new OnScreenAero(this.PanelForm);
        }

        #endregion private/internal
        #region public

        // 編集中のPageのControl
        public Control CurrentControl()
        {
            // The factory tab is a plain TabPage, so the cast gives null for it and for no
            // selection, and null is returned.
            var c = this._tabControl_main.SelectedTab as TabPanel;
            var p = c == null ? null : c.TabPageMenu;

            return p;
        }

        // Factoryが1つも指定されていない際、Viewerのように利用可能
        public TabForm AddPage(Func<PageInfo, Control> contentsMaker)
        {
            Checker.ArgumentNotNull(contentsMaker);

            this.AddNewPageCore(
                PageFactory("-", (page, arg) => contentsMaker(page), false),
                "#EXPECTS TO OPEN LAST FILE");

            return this;
        }
        // Factoryが1つも指定されていない際、Viewerのように利用可能
        public TabForm AddPage(Func<PageInfo, MenuSetCore> contentsMaker)
        {
            Checker.ArgumentNotNull(contentsMaker);

            this.AddNewPageCore(
                PageFactory("-", (page, arg) => contentsMaker(page), false),
                "#EXPECTS TO OPEN LAST FILE");

            return this;
        }

        /// <summary>
        /// Passes the marker string to the factory as the argument of MakeContents.
        /// </summary>
        public TabForm AddPage(IContentsFactory factory)
        {
            this.AddNewPageCore(factory, "#EXPECTS TO OPEN LAST FILE");

            return this;
        }

        public TabForm AddNewPage(IContentsFactory factory, object args)
        {
            this.AddNewPageCore(factory, args);

            return this;
        }
        public TabForm AddNewPage(int factoryIndex, object args)
        {
            IContentsFactory factory = null;

            // An index outside the factory list leaves factory null, and AddNewPageCore then adds
            // nothing.
            if (0 <= factoryIndex && factoryIndex < this._contents_factories.Count) {
                factory = this._contents_factories[factoryIndex];
            }

            this.AddNewPageCore(factory, args);

            return this;
        }

        #endregion public
        #region internal

        internal void CloseCheckTabCount()
        {
            // Closes the form when no tab control remains without factories, or when only one
            // control, the factory tab, remains with one factory; with two or more factories it
            // never closes here.
            if (
                (this._contents_factories.Count == 0 && this._tabControl_main.Controls.Count == 0) ||
                (this._contents_factories.Count == 1 && this._tabControl_main.Controls.Count <= 1))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Returns the added panel, or null when the factory is null or when MakeMenu does not
        /// invoke the callback before returning.
        /// </summary>
        private IPanel AddNewPageCore(IContentsFactory factory, object args)
        {
            if (factory == null) {
                return null;
            }

            // Cleared so that a core set by the maker during this page's construction can be told
            // apart from an older one.
            factory.LastCore = null;

            TabPanel new_tab = new TabPanel(
                this,
                this._tabControl_main,
                new_tab_core => new TabPageMenu(
                    ++__tab_make_index,
                    new_tab_core,
                    info => {
                        if (factory == null) {
                            return null;
                        }

                        return factory.MakeContents(info, args);
                    }));

            // Keeps a core the maker recorded; otherwise the page's control becomes the factory's
            // last core.
            factory.LastCore = factory.LastCore ?? new_tab.TabPageMenu.Control;

            IPanel r = null;

            new_tab.TabPageMenu.PageInfo.MakeMenu(
                () => {
                    r = this.AddTab(new_tab);
                    // AddTab has just moved the factory tab last, so the new tab sits just before
                    // it. With tabs A and New, adding X gives A, X, New: TabCount 3, index 3 - 1 -
                    // 1 = 1, which selects X.
                    this._tabControl_main.SelectedIndex = this._tabControl_main.TabCount - 1 - (this._factory_tab == null ? 0 : 1);
                });

            return r;
        }
        private IPanel AddTab(TabPanel newTab)
        {
            Checker.ArgumentNotNull(newTab);

            this._tabControl_main.Controls.Add(newTab);

            // The factory tab is removed and added again so that it stays the last tab after each
            // addition.
            if (this._factory_tab != null) {
                this._tabControl_main.TabPages.Remove(this._factory_tab);
                this._tabControl_main.Controls.Add(this._factory_tab);
            }

            return newTab;
        }
        /// <summary>
        /// Returns null without removing anything when the selection is the factory tab or there is
        /// none.
        /// </summary>
        private TabPanel RemoveTab()
        {
            var c = this.GetSelectedTab();

            if (c == null) {
                return null;
            }

            this._tabControl_main.Controls.Remove(c);

            return c;
        }
        private TabPanel GetSelectedTab()
        {
            var c = this.GetTab(this._tabControl_main.SelectedIndex);

            return c;
        }
        private TabPanel GetTab(int index)
        {
            if (0 <= index && index < this._tabControl_main.TabPages.Count) {
                return this._tabControl_main.TabPages[index] as TabPanel;
            }

            return null;
        }

        #endregion internal
        #region private

        // 当該Form上のTabPanelを列挙
        // ・Tab登録順
        // ・TabIndex順
        private IEnumerable<TabPanel> WindowTabs
        {
            get {
                // The cast turns the factory tab into null.
                var r = this._tabControl_main.TabPages.Cast<TabPage>().Select(page => page as TabPanel).Where();
                return r;
            }
        }

        // 全Form上のTabPanelを列挙
        // ・WindowTabsの列挙をForm群の生成順に行う
        private IEnumerable<TabPanel> AllTabs
        {
            get {
                var r = this.AllWindows.SelectMany(w => w.WindowTabs);
                return r;
            }
        }

        // 全TabForm↓
        private IEnumerable<TabForm> AllWindows
        {
            // Yields this form, then the previous forms walking back from the nearest one, then
            // the next forms walking forward; with chain P2, P1, this, N1 the order is this, P1,
            // P2, N1.
            get {
                // Lazy評価のため「yield return ～;」は、「yield return」直後に処理を入れても実行されない(評価時に実行される)

                yield return this;

                var prev = this._prev;
                while (prev != null) {
                    yield return prev;
                    prev = prev._prev;
                }

                var next = this._next;
                while (next != null) {
                    yield return next;
                    next = next._next;
                }
            }
        }

        #endregion private

        #region UI

        protected override void OnClosing(CancelEventArgs e)
        {
            try {
                // All stops at the first page whose ClosePage returns false; the pages after it
                // are not asked and the close is cancelled.
                if (this.WindowTabs.All(panel => panel.TabPageMenu.PageInfo.ClosePage())) {
                    base.OnClosing(e);

                    // The head of a chain with a follower is not closed: it takes the next form's
                    // position and size, pulls in its pages, closes that form instead and cancels
                    // its own close. An exception is reported and leaves the close going ahead.
                    if (this._prev == null && this._next != null) {
                        this.Location = this._next.Location;
                        this.Size = this._next.Size;
                        this._combineFormToolStripMenuItem_Click(null, null);
                        e.Cancel = true;
                    }
                }
                else {
                    e.Cancel = true;
                }
            }
            catch (Exception ex) {
                Checker.Inform(ex);
            }
        }
        protected override void OnClosed(EventArgs e)
        {
            // Links the two neighbours to each other so the chain skips this form.
            if (this._next != null) {
                this._next._prev = this._prev;
            }
            if (this._prev != null) {
                this._prev._next = this._next;
            }

            base.OnClosed(e);
        }

        private void _tabControl_main_MouseDown(object sender, MouseEventArgs e)
        {
            // Pressing the mouse while the factory tab is selected creates a page from the first
            // factory and selects it.
            if (object.ReferenceEquals(this._tabControl_main.SelectedTab, this._factory_tab)) {
                if (0 < this._contents_factories.Count) {
                    this.AddNewPageCore(this._contents_factories[0], null).Select();
                    return;
                }
            }
        }
        private void _newPageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (0 < this._contents_factories.Count) {
                this.AddNewPageCore(this._contents_factories[0], null).Select();
                return;
            }
        }
        private void _divideFormToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Takes the selected page off this form first; the factory tab or no selection gives
            // null and a message.
            TabPanel tab = this.RemoveTab();

            if (tab == null) {
                MessageBox.Show("No Page Selected.");
                return;
            }

            // Passes the shared settings and factory list, so the new form joins this form's
            // appearance and gets the same buttons.
            var new_form = new TabForm(this._common_settings, this._contents_factories);

            if (this.Owner != null) {
                new_form.StartPosition = FormStartPosition.CenterParent;
                new_form.Show(this.Owner);
            }
            else {
                new_form.StartPosition = FormStartPosition.Manual;
                // Without an owner the new form opens offset 30 pixels right and down from this
                // one with the same size, applied on Load.
                new_form.Load += (lsender, le) => {
                    new_form.Location = this.Location + new Size(30, 30);
                    new_form.Size = this.Size;
                };
                new_form.Show();
            }

            new_form.AddTab(tab);

            // Links the new form right after this one: with A and B linked and A divided into N,
            // the chain becomes A, N, B.
            lock (typeof(TabForm)) {
                new_form._prev = this;
                new_form._next = this._next;
                if (this._next != null) {
                    this._next._prev = new_form;
                }
                this._next = new_form;
            }
        }
        private void _combineFormToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (typeof(TabForm)) {
                if (this._next != null) {
                    // ToArray takes a snapshot, because WindowTabs is evaluated lazily over the
                    // TabPages that the loop removes from.
                    foreach (var tab in this._next.WindowTabs.ToArray()) {
                        this._next._tabControl_main.Controls.Remove(tab);
                        this.AddTab(tab);
                    }
                    // The emptied form has no pages to refuse closing, and its OnClosed unlinks it
                    // from the chain.
                    this._next.Close();
                }
                else if (this._prev != null) {
                    foreach (var tab in this._prev.WindowTabs.ToArray()) {
                        this._prev._tabControl_main.Controls.Remove(tab);
                        this.AddTab(tab);
                    }
                    this._prev.Close();
                }
                else {
                    MessageBox.Show("Can NOT Find Other Window.");
                    return;
                }
            }
        }

        private void _closePageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var page = this.GetSelectedTab();

            if (page == null) {
                return;
            }

            // Only asks the selected page to close.
            page.TabPageMenu.PageInfo.ClosePage();
        }
        private void _closeFormToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void _closeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try {
                // Only this form's pages are asked to close; pages on the other forms are cleared
                // without being asked.
                if (this.WindowTabs.All(panel => panel.TabPageMenu.PageInfo.ClosePage())) {
                    // OrderBy puts forms with a previous form first and the head last, so by the
                    // time the head closes its followers are unlinked and OnClosing closes it
                    // instead of merging. Clearing the controls first leaves each form with no
                    // pages to ask.
                    foreach (var wnd in this.AllWindows.ToArray().OrderBy(w => w._prev == null)) {
                        wnd._tabControl_main.Controls.Clear();
                        wnd.Close();
                    }
                }
            }
            catch (Exception ex) {
                Checker.Inform(ex);
            }
        }

        private void _moveNextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The neighbour is checked before the page is removed, so a page is never taken off
            // without a form to receive it.
            if (this._next == null) {
                MessageBox.Show("Next Is NOT Exist.");
                return;
            }

            TabPanel tab = this.RemoveTab();

            if (tab == null) {
                MessageBox.Show("No Page Selected.");
                return;
            }

            this._next.AddTab(tab);
        }
        private void _movePrevToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._prev == null) {
                MessageBox.Show("Prev Is NOT Exist.");
                return;
            }

            TabPanel tab = this.RemoveTab();

            if (tab == null) {
                MessageBox.Show("No Page Selected.");
                return;
            }

            this._prev.AddTab(tab);
        }

        #endregion UI

        #region OnScreenAero

        public OnScreenAero PanelAero
        {
            get {
                return this._aero;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button starts the drag in OnScreenAero; move and up events are always
            // forwarded.
            if (e.Button == MouseButtons.Left) {
                this._aero.OnMouseDown();
            }

            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            this._aero.OnMouseMove();

            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            this._aero.OnMouseUp();

            base.OnMouseUp(e);
        }

        #endregion OnScreenAero
    }
}
