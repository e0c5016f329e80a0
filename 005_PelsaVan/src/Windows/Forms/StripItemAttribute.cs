/*
 * Turns a property or method of a target object into a ToolStripItem that is wired to that member.
 * MakeItem picks an overload by member kind. A parameterless method becomes a clickable item. A
 * one-parameter method or a non-indexed property goes to MakeItemCore, which picks a control by
 * the member's value type and binds it in both directions. MakeValue gets or creates the member's
 * object and writes it back through the setter. The path, base strip, size, shortcut and
 * ValueExportable flag stored on the attribute set the item's text, layout and kind, and
 * ValueExportable swaps in private subclasses that expose the bound value with ApplicationSetting.
 */
using PelsaVan.Reflection;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// Derived attributes can only use the protected constructors. Place and BaseText are the last
    /// and first entries of one path array, so on a single-entry path they name the same entry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, Inherited = true)]
    public abstract class StripItemAttribute : Attribute
    {
        /// <summary>
        /// Pass-through Checked that carries ApplicationSetting. MakeItemCore(exist, bool) builds
        /// this for menu strips when ValueExportable is set.
        /// </summary>
        private class ToolStripMenuItemCheckOnClick : ToolStripMenuItem
        {
            [ApplicationSetting]
            public new bool Checked
            {
                get { return base.Checked; }
                set { base.Checked = value; }
            }
        }

        /// <summary>
        /// Button counterpart of the menu subclass, built for every non-menu strip when
        /// ValueExportable is set.
        /// </summary>
        private class ToolStripButtonCheckOnClick : ToolStripButton
        {
            [ApplicationSetting]
            public new bool Checked
            {
                get { return base.Checked; }
                set { base.Checked = value; }
            }
        }

        /// <summary>
        /// Exposes SelectedIndex with ApplicationSetting. It is built for enum members and enum
        /// watchers when ValueExportable is set.
        /// </summary>
        private class ToolStripComboBoxExportable : ToolStripComboBox
        {
            [ApplicationSetting]
            public new int SelectedIndex
            {
                get { return base.SelectedIndex; }
                set { base.SelectedIndex = value; }
            }
        }

        /// <summary>
        /// Exposes Text with ApplicationSetting for string members, string watchers and
        /// ToolStripControlHost item types when ValueExportable is set.
        /// </summary>
        private class ToolStripTextBoxExportable : ToolStripTextBox
        {
            [ApplicationSetting]
            public new string Text
            {
                get { return base.Text; }
                set { base.Text = value; }
            }
        }

        /// <summary>
        /// Text reads and writes the hosted control's Text rather than the host's own. It is used
        /// for Control, int and ITextWatcher members when ValueExportable is set.
        /// </summary>
        private class ToolStripControlHostExportable : ToolStripControlHost
        {
            public ToolStripControlHostExportable(Control control)
                : base(control)
            {

            }

            [ApplicationSetting]
            public new string Text
            {
                get { return Control.Text; }
                set { Control.Text = value; }
            }
        }

        Keys _shortcut;
        public Keys Shortcut
        {
            get { return _shortcut; }
            protected set { _shortcut = value; }
        }

        StripPlace _base_strip;
        public StripPlace BaseStrip
        {
            get { return _base_strip; }
            protected set { _base_strip = value; }
        }

        /// <summary>
        /// Built by the path constructor: index-only entries come first, then named places, and
        /// placeIndex is always the last entry.
        /// </summary>
        readonly StripIndex[] _place_items;
        public StripIndex Place
        {
            get { return _place_items[_place_items.Length - 1]; }
            private set { _place_items[_place_items.Length - 1] = value; }
        }

        public string Text
        {
            get { return Place.Name; }
            // The name is written only while it is still null, so a name given at construction
            // wins over later assignments. The index is kept unchanged.
            set { Place = new StripIndex(Place.Index, Place.Name ?? value); }
        }
        public string BaseText
        {
            get { return _place_items[0].Name; }
            // Same write-once rule as Text, applied to the first path entry.
            protected set { _place_items[0] = new StripIndex(_place_items[0].Index, _place_items[0].Name ?? value); }
        }
        public Size Size { protected set { _size = value; } get { return _size; } }

        public bool ValueExportable { set { _exportable = value; } get { return _exportable; } }
        public ReadOnlyCollection<StripIndex> PlaceItems
        {
            // Built on first read and then cached in _place_items_collection.
            get { return _place_items_collection ?? (_place_items_collection = _place_items.ToReadOnlyCollection()); }
        }

        protected StripItemAttribute()
            : this(StripPlace.Menu, null)
        {
            // Construction this way always ends in an exception, so derived attributes must go
            // through the path constructor.
            throw Checker.NotSupported();
        }

        /// <summary>
        /// Example: placeIndexes {2, -1, 5}, places {A, B} and placeIndex 7 give [5, 2, B, A, 7].
        /// Negative indexes are dropped and both sequences are reversed before placeIndex is
        /// appended.
        /// </summary>
        protected StripItemAttribute(int placeIndex, StripPlace baseStrip, IEnumerable<StripIndex> places, IEnumerable<int> placeIndexes)
            : this(baseStrip, Enumerable.Reverse((placeIndexes ?? TypeInference.ToEmpty(placeIndexes)).Where(index => index >= 0).Select(index => new StripIndex(index))).Concat(Enumerable.Reverse(places ?? TypeInference.ToEmpty(places))).ConcatItem(new StripIndex(placeIndex)))
        {
        }
        private StripItemAttribute(StripPlace baseStrip, IEnumerable<StripIndex> placeIndexes)
        {
            _base_strip = baseStrip;
            _place_items = placeIndexes.ToArray();
        }

        /// <summary>
        /// Returns null when the builder hands back exist itself, and the naming, sizing, shortcut
        /// and deferred steps below are then skipped. Unsupported member shapes or value types
        /// throw.
        /// </summary>
        public ToolStripItem MakeItem(object target, MemberInfo member, ToolStripItem exist = null)
        {
            Checker.ArgumentNotNull(target);
            Checker.ArgumentNotNull(member);

            var text = Place.Name ?? member.Name;
            // Inserts a space wherever a lowercase letter or digit is followed by a capital, so
            // "SaveAsFile" becomes "Save As File" while "XMLFile" stays unchanged.
            text = text.ReplaceByRegex("([0-9a-z])([A-Z])", m => m.Groups[1].Value + " " + m.Groups[2].Value, RegexOptions.None);
            ToolStripItem item = null;
            Action after = null;
            var method = member as MethodInfo;
            if (method != null)
                item = MakeItem(target, method, exist, ref after);
            var prop = member as PropertyInfo;
            if (prop != null)
                item = MakeItem(target, prop, exist, ref after);
            // This is also true when the member is neither a method nor a property and exist is
            // null, so the result is null.
            if (ReferenceEquals(item, exist))
                return null;

            // Name always gets the spaced text. Text is filled only if it is still empty, and "&"
            // makes the first remaining character the access key: "_openFile" gives "&open File".
            item.Name = text;
            // Mono leaves the Text of a new item null where .NET gives "".
            if (string.IsNullOrEmpty(item.Text))
                item.Text = "&" + text.TrimStart('_').TrimStart();
            item.TextAlign = ContentAlignment.MiddleLeft;
            item.RightToLeft = RightToLeft.No;
            // Any positive dimension turns off AutoSize, and a zero dimension leaves that axis
            // alone, so the default Size of (0, 0) keeps layout automatic.
            if (Size.Width > 0 || Size.Height > 0)
                item.AutoSize = false;
            if (Size.Width > 0)
                item.Width = Size.Width;
            if (Size.Height > 0)
                item.Height = Size.Height;
            var input = item as ToolStripTextBox;
            if (input != null)
                input.SetupInputBox();
            var check = item as ToolStripMenuItem;
            // Shortcut keys apply only to menu items. Buttons, boxes and hosts never receive them.
            if (check != null && _shortcut != Keys.None)
            {
                check.ShortcutKeys = _shortcut;
                check.ShowShortcutKeys = true;
            }
            // Runs last so the target's setter receives the fully configured item or control.
            if (after != null)
                after();
            return item;
        }

        /// <summary>
        /// A parameterless method becomes a Click action on exist or on a new menu item. A
        /// single-parameter method is treated as a write-only setter of its parameter type. Any
        /// other parameter count throws.
        /// </summary>
        private ToolStripItem MakeItem(object target, MethodInfo method, ToolStripItem exist, ref Action action)
        {
            var parameters = method.GetParameters();

            if (parameters.Length == 0)
            {
                var item = exist ?? new ToolStripMenuItem();
                item.Click += (_, __) => method.Invoke(target, null);
                return item;
            }

            if (parameters.Length == 1)
                return MakeItemCore(target, null, method, exist, ref action);

            throw Checker.NotSupported();
        }

        /// <summary>
        /// Only public accessors are found by GetGetMethod and GetSetMethod without arguments, so a
        /// non-public getter or setter counts as absent. Indexed properties throw.
        /// </summary>
        private ToolStripItem MakeItem(object target, PropertyInfo prop, ToolStripItem exist, ref Action action)
        {
            var index = prop.GetIndexParameters();

            if (index.Length == 0)
                return MakeItemCore(target, prop.GetGetMethod(), prop.GetSetMethod(), exist, ref action);

            throw Checker.NotSupported();
        }

        /// <summary>
        /// Tests the value type in a fixed order and the first match wins. Bool, bool watchers,
        /// forms and some controls become checkable items. ToolStripItem types are created or
        /// reused. String, int and enum members and their watchers get a text box, number box or
        /// combo box. ITextWatcher gets a hosted TextBox. Sets action when the target must receive
        /// the built object after MakeItem finishes.
        /// </summary>
        private ToolStripItem MakeItemCore(object target, MethodInfo getMethod, MethodInfo setMethod, ToolStripItem exist, ref Action action)
        {
            // The getter's return type is used when a getter exists; otherwise the setter's single
            // parameter type is used.
            var type = getMethod != null ? getMethod.ReturnType : setMethod.GetParameters()[0].ParameterType;
            ValueWatcher<bool> checkWatcher = null;
            // A bool needs a setter here. A read-only bool matches no later branch and reaches the
            // final throw.
            if (type == typeof(bool) && setMethod != null)
            {
                checkWatcher = new ValueWatcher<bool>();
                var setter = setMethod.ToDelegate<Action<bool>>(target);
                // Toggling the item changes the watcher, which forwards the value to the target's
                // setter. The getter only seeds the starting check state.
                checkWatcher.ValueChanged += () => setter(checkWatcher.Value);
                if (getMethod != null)
                {
                    var getter = getMethod.ToDelegate<Func<bool>>(target);
                    checkWatcher.Value = getter();
                }
            }
            else if (type.Inherits(typeof(ValueWatcher<bool>)))
            {
                checkWatcher = MakeValue<ValueWatcher<bool>>(type, target, getMethod, setMethod);
            }
            else if (type.Inherits(typeof(Form)))
            {
                checkWatcher = new ValueWatcher<bool>();
                var form = MakeValue<Form>(type, target, getMethod, setMethod);
                // The watcher backs the check state, and SetSyncVisible ties it to this form.
                checkWatcher.SetSyncVisible(form);
            }
            else if (type.Inherits(typeof(Control)))
            {
                // Reuses the control that exist already hosts. The target's setter then receives
                // that control once MakeItem has finished.
                var control = TypeInference.Cash(exist as ToolStripControlHost).IfNotNull(host => host.Control);
                if (control != null && setMethod != null)
                    action = () => setMethod.Invoke(target, new object[] { control });

                // Otherwise MakeValue takes the getter's control, or a new TextBox when there is
                // none, and stores it through the setter.
                control = control ?? MakeValue<Control>(type, target, getMethod, setMethod, maker: () => new TextBox());
                // A parentless control, or the one exist already hosts, goes into a host item. A
                // control already parented elsewhere stays where it is and is represented by a
                // checkable item tied through SetSyncEnabled.
                if (control.Parent == null || ReferenceEquals((exist as ToolStripControlHost)?.Control, control))
                {
                    var item = exist as ToolStripControlHost;
                    if (item == null)
                    {
                        item = ValueExportable ? new ToolStripControlHostExportable(control) : new ToolStripControlHost(control);

                        {
                            var input = control as TextBox;
                            if (input != null)
                                input.SetupInputBox();
                        }
                    }
                    return item;
                }
                checkWatcher = new ValueWatcher<bool>();
                checkWatcher.SetSyncEnabled(control);
            }

            if (checkWatcher != null)
            {
                // Builds a menu item for menu strips and a button for others, checked according to
                // the watcher's current value.
                var strip = MakeItemCore(exist, checkWatcher.Value);
                checkWatcher.SetSyncChecked(strip);
                return strip;
            }

            if (type.Inherits(typeof(ToolStripItem)))
            {
                // exist is passed as the preset value, so it is reused when given. Otherwise the
                // getter's item is used, then a new one from MakeItemCore(Type).
                var strip = MakeValue(type, target, getMethod, setMethod, () => MakeItemCore(type), (ToolStripItem)exist);
                if (setMethod != null)
                    action = () => setMethod.Invoke(target, new object[] { strip });
                return strip;
            }

            // For a read-write string, each edit calls the setter and then re-reads the getter, so
            // the box shows what the property actually stored.
            if (type == typeof(string) && getMethod != null && setMethod != null)
            {
                var getter = getMethod.ToDelegate<Func<string>>(target);
                var setter = setMethod.ToDelegate<Action<string>>(target);
                var strip = exist ?? (ValueExportable ? (ToolStripItem)new ToolStripTextBoxExportable() : new ToolStripTextBox());
                strip.Text = getter();
                strip.TextChanged += (_, __) =>
                {
                    setter(strip.Text);
                    strip.Text = getter();
                };
                return strip;
            }

            if (type.Inherits(typeof(ValueWatcher<string>)))
            {
                // Binds both ways: edits go to the watcher, and watcher changes made elsewhere
                // rewrite the box text.
                var watcher = MakeValue<ValueWatcher<string>>(type, target, getMethod, setMethod);
                var strip = exist ?? (ValueExportable ? (ToolStripItem)new ToolStripTextBoxExportable() : new ToolStripTextBox());
                strip.Text = watcher.Value;
                strip.TextChanged += (_, __) =>
                {
                    watcher.Value = strip.Text;
                    strip.Text = watcher.Value;
                };
                watcher.ValueChanged += () => strip.Text = watcher.Value;
                return strip;
            }

            // Read-write int uses a NumericUpDown. Its decimal Value is converted with ToInt
            // before the setter runs, and the getter's result is shown again afterwards.
            if (type == typeof(int) && getMethod != null && setMethod != null)
            {
                var getter = getMethod.ToDelegate<Func<int>>(target);
                var setter = setMethod.ToDelegate<Action<int>>(target);
                var control = (exist as ToolStripControlHost)?.Control as NumericUpDown ?? new NumericUpDown();
                var strip = exist ?? (ValueExportable ? (ToolStripItem)new ToolStripControlHostExportable(control) : new ToolStripControlHost(control));
                // Widened before Value is assigned; the default 0 to 100 range would reject getter
                // values outside it.
                control.Maximum = int.MaxValue;
                control.Minimum = int.MinValue;
                control.Value = getter();
                control.ValueChanged += (_, __) =>
                {
                    setter(control.Value.ToInt());
                    control.Value = getter();
                };
                return strip;
            }

            if (type.Inherits(typeof(ValueWatcher<int>)))
            {
                // Same widened NumericUpDown as the plain int case, but it also follows changes
                // the watcher reports.
                var watcher = MakeValue<ValueWatcher<int>>(type, target, getMethod, setMethod);
                var control = (exist as ToolStripControlHost)?.Control as NumericUpDown ?? new NumericUpDown();
                var strip = exist ?? (ValueExportable ? (ToolStripItem)new ToolStripControlHostExportable(control) : new ToolStripControlHost(control));
                control.Maximum = int.MaxValue;
                control.Minimum = int.MinValue;
                control.Value = watcher.Value;
                control.ValueChanged += (_, __) =>
                {
                    watcher.Value = control.Value.ToInt();
                    control.Value = watcher.Value;
                };
                watcher.ValueChanged += () => control.Value = watcher.Value;
                return strip;
            }

            if (type.IsEnum && getMethod != null && setMethod != null)
            {
                var getter = getMethod.ToDelegate<Func<object>>(target);
                var setter = setMethod.ToDelegate<Action<object>>(target);
                // Distinct removes repeats from enum names that share a number, so each value is
                // listed once.
                var tags = type.GetEnumValues().Cast<object>().Distinct().ToArray();
                var strip = (exist as ToolStripComboBox) ?? (ValueExportable ? new ToolStripComboBoxExportable() : new ToolStripComboBox());
                strip.Items.AddRange(tags);
                // The combo box starts on the getter's value. After a user change the setter runs
                // and the getter's value is selected again.
                strip.SelectedItem = getter();
                strip.SelectedIndexChanged += (_, __) =>
                {
                    setter(strip.SelectedItem);
                    strip.SelectedItem = getter();
                };
                return strip;
            }

            // Matches only a closed ValueWatcher of an enum, not a subclass of one. Values flow
            // through ValueCore as object.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ValueWatcher<>).GetGenericTypeDefinition() && type.GetGenericArguments()[0].IsEnum)
            {
                var watcher = MakeValue<ValueWatcher>(type, target, getMethod, setMethod);
                var tags = type.GetGenericArguments()[0].GetEnumValues().Cast<object>().Distinct().ToArray();
                var strip = (exist as ToolStripComboBox) ?? (ValueExportable ? new ToolStripComboBoxExportable() : new ToolStripComboBox());
                strip.Items.AddRange(tags.ToArray());
                strip.SelectedItem = watcher.ValueCore;
                strip.SelectedIndexChanged += (_, __) =>
                {
                    watcher.ValueCore = strip.SelectedItem;
                    strip.SelectedItem = watcher.ValueCore;
                };
                watcher.ValueChanged += () => strip.SelectedItem = watcher.ValueCore;
                return strip;
            }

            if (type.Inherits(typeof(ITextWatcher)))
            {
                // An existing item is bound and returned as it is, so the public MakeItem reports
                // null. A new TextBox gets Size applied to the control itself, because MakeItem
                // only sizes the host.
                var watcher = MakeValue<ITextWatcher>(type, target, getMethod, setMethod);
                if (exist != null)
                {
                    watcher.Bind(exist);
                    return exist;
                }
                var control = new TextBox();
                var strip = ValueExportable ? new ToolStripControlHostExportable(control) : new ToolStripControlHost(control);
                watcher.Bind(control, false);
                if (Size.Width > 0)
                    control.Width = Size.Width;
                if (Size.Height > 0)
                    control.Height = Size.Height;
                control.SetupInputBox(watcher);
                return strip;
            }

            throw Checker.NotSupported("parameter definition contains invalid type");
        }

        /// <summary>
        /// exist is reused only when it already has the needed kind. ValueExportable picks the
        /// subclass that carries ApplicationSetting.
        /// </summary>
        private ToolStripItem MakeItemCore(ToolStripItem exist, bool defaultValue)
        {
            switch (BaseStrip)
            {
                case StripPlace.Menu:
                    {
                        var item = (exist as ToolStripMenuItem) ?? (ValueExportable ? new ToolStripMenuItemCheckOnClick() : new ToolStripMenuItem());
                        item.Checked = defaultValue;
                        return item;
                    }
                default:
                    {
                        var button = (exist as ToolStripButton) ?? (ValueExportable ? new ToolStripButtonCheckOnClick() : new ToolStripButton());
                        button.Checked = defaultValue;
                        return button;
                    }
            }
        }

        /// <summary>
        /// Tries a public parameterless constructor first. Abstract ToolStripItem then becomes a
        /// menu item or button by BaseStrip, ToolStripControlHost (which needs a control) becomes a
        /// text box, and any other type goes to CreateInstance with InheritanceLevel.
        /// </summary>
        private ToolStripItem MakeItemCore(Type stripType)
        {
            var constructor = stripType.GetConstructor(Type.EmptyTypes);
            if (constructor != null)
                return (ToolStripItem)constructor.Invoke(null);
            if (stripType == typeof(ToolStripItem))
            {
                switch (BaseStrip)
                {
                    case StripPlace.Menu:
                        return new ToolStripMenuItem();
                    default:
                        return new ToolStripButton();
                }
            }
            if (stripType == typeof(ToolStripControlHost))
                return ValueExportable ? (ToolStripItem)new ToolStripTextBoxExportable() : new ToolStripTextBox();
            return (ToolStripItem)stripType.CreateInstance(t => t.InheritanceLevel());
        }

        /// <summary>
        /// Rejects a preset value whose runtime type does not inherit T. It then passes the generic
        /// overload below, the concrete member type and the same arguments to
        /// ModuleInfo.InvokeStaticMethod.
        /// </summary>
        private static T MakeValue<T>(Type type, object target, MethodInfo getMethod, MethodInfo setMethod, Func<object> maker = null, T value = null)
            where T : class
        {
            if (value != null && !value.GetType().Inherits(typeof(T)))
                throw Checker.NotSupported("type not match");
            Expression<Func<T>> func = () => MakeValue((object)target, getMethod, setMethod, maker, value);
            return ModuleInfo.InvokeStaticMethod<T>(func, type, new object[] { target, getMethod, setMethod, maker, value });
        }

        /// <summary>
        /// Named static method that is passed to CreateInstance as a method group.
        /// </summary>
        private static double InheritanceLevel(Type t)
        {
            return t.InheritanceLevel();
        }

        /// <summary>
        /// The preset value comes first, then the getter's result, then maker, then a new T from
        /// CreateInstance. If all yield null it throws and names the member. With a setter, the
        /// value is stored and then re-read through any getter, so the returned object is the one
        /// the target keeps, or value if that read yields null or another type.
        /// </summary>
        private static T MakeValue<T>(object target, MethodInfo getMethod, MethodInfo setMethod, Func<object> maker, T value)
            where T : class
        {
            if (getMethod != null)
                value = value ?? getMethod.Invoke(target, null) as T;
            value = value ?? (maker != null ? maker() as T : null) ?? (T)typeof(T).CreateInstance(InheritanceLevel);
            if (value == null)
                throw Checker.NotSupported(3, (getMethod ?? setMethod).Name + " value is null.");
            if (setMethod != null)
            {
                setMethod.Invoke(target, new object[] { value });
                if (getMethod != null)
                    value = getMethod.Invoke(target, null) as T ?? value;
            }
            return value;
        }

        public sealed override string ToString()
        {
            // Example: a Menu attribute whose path starts with "File" and ends with "Open" prints
            // "Menu.File.Open". On a single-entry path both names are the same.
            return BaseStrip + "." + BaseText + "." + Text;
        }

        /// <summary>
        /// Hides object's static Equals from derived code and IntelliSense while behaving the same.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// Sealed so every derived attribute keeps Attribute's own equality and hashing.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Zero on both axes means MakeItem applies no explicit size.
        /// </summary>
        private Size _size = new Size(0, 0);
        /// <summary>
        /// False by default, so the plain WinForms item types are built.
        /// </summary>
        bool _exportable;
        ReadOnlyCollection<StripIndex> _place_items_collection;
    }
}
