/*
 * Saves and restores setting values for an object or a WinForms control tree through a serialized
 * XML file chosen from the target's type and text. Export reflects over public read-write
 * properties marked with ApplicationSettingAttribute and sorts their values by type into five
 * dictionaries: text, colour, flag, integer and real. For controls, Export also records each named
 * control's or strip item's Text. Import loads the file and writes back only the keys that match,
 * so properties with no saved entry keep their current values. Keys are built from a dotted chain
 * of names. For a plain object, the chain is an empty prefix plus the property name. For a control
 * tree, it is the path of child names below the owner.
 */
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SXml = System.Xml.Serialization;

namespace PelsaVan.Windows.Forms
{
    /// <summary> パラメーターの値を既定の設定ファイルに出入力するプロパティを装飾するために使用する属性クラスです。 </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ApplicationSettingAttribute : Attribute
    {
        /// <summary> ApplicationSettingAttribute クラスの新しいインスタンスを初期化します。</summary>
        public ApplicationSettingAttribute() { }
    }

    /// <summary> データの ID をデータへ結び付けてまとめるための構造体です。 </summary>
    [Serializable]
    public struct ApplicationSettingValues
    {
        /// <summary>「 _ 」を表す文字列定数です。この文字列を名前に指定すると、SettingValues を介しての値の出入力が行われません。</summary>
        public const string IgnoreKey = "_";

        #region .

        /// <summary>
        /// Each dictionary maps a dotted key to a saved value. For plain objects the key is "."
        /// plus the property name; for controls it is the control key, a dot and the property name,
        /// or just the control key for Text entries.
        /// </summary>
        private readonly Dictionary<string, Color> ColorData;
        private readonly Dictionary<string, bool> CheckData;
        private readonly Dictionary<string, int> NumberData;
        private readonly Dictionary<string, double> RealData;
        private readonly Dictionary<string, string> TextData;

        /// <summary>
        /// A single serializer instance is shared by every Import and Export call.
        /// </summary>
        private static readonly IFileIO<ApplicationSettingValues> __io = Files.SerialXml<ApplicationSettingValues>("Serialized Object Xml File", null, new string[0]);

        /// <summary>2 つのオブジェクト インスタンスが等しいかどうかを確認します。</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        /// <summary> ２つのオブジェクトが同じオブジェクトを参照しているかどうかを確認します。</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        public static FileInfo ToFile(object obj, object sub)
        {
            return ToFile(obj, sub, ".Setting");
        }
        /// <summary>
        /// The base name can get a second segment from sub, and the extension is added last. A
        /// target whose name resolves to "MainForm", with no sub and the default extension, gives
        /// "MainForm.Setting".
        /// </summary>
        internal static FileInfo ToFile(object obj, object sub, string ext)
        {
            Checker.ArgumentNotNull(obj, 2);

            string fileName = ToFileName(obj);
            if (sub != null)
                fileName += "." + ToFileName(sub);
            return Files.InitializerFile(fileName + ext);
        }

        /// <summary>
        /// The ToString text is appended only if it is under 32 characters, is not already part of
        /// the type name, and consists only of letters and digits. Type "MainForm" with text
        /// "Editor" gives "MainForm.Editor". Empty text is never appended, because every string
        /// contains the empty string.
        /// </summary>
        private static string ToFileName(object obj)
        {
            var name = obj.GetType().Name;
            var text = obj.ToString();
            if (text.Length < 32 && !name.Contains(text))
            {
                if (text.All(c => char.IsLetter(c) || char.IsNumber(c)))// 英数字のみ
                    name += '.' + text;
            }
            return name;
        }

        public static void Import(object obj)
        {
            Checker.ArgumentNotNull(obj, 1);
            // Load and SetTo run in sequence, so a loaded value whose dictionaries are null writes
            // nothing back, because SetTo checks IsValid first.
            __io.Load(ToFile(obj, null)).SetTo(obj);
        }
        public static void Import(Control control, FileInfo file = null)
        {
            Checker.ArgumentNotNull(control, 1);
            // An explicit file overrides the name derived from the control, so one control can be
            // saved to or restored from several files.
            __io.Load(file ?? ToFile(control, null)).SetTo(control);
        }
        public static void Export(object obj)
        {
            Checker.ArgumentNotNull(obj, 1);
            __io.Save(ToFile(obj, null), new ApplicationSettingValues(obj), FileOpenOptions.Override);
        }
        public static void Export(Control control, FileInfo file = null)
        {
            Checker.ArgumentNotNull(control, 1);
            __io.Save(file ?? ToFile(control, null), new ApplicationSettingValues(control), FileOpenOptions.Override);
        }
        #endregion

        private ApplicationSettingValues(object obj)
        {
            Checker.ArgumentNotNull(obj, 1);
            // The empty key makes every property key start with ".", for example ".Width".
            // SetTo(object) builds the same prefix, which is why the keys match on import.
            var pair = TypeInference.Cash(obj).WithKey("");
            // In the object path, text values come only from string properties marked with the
            // attribute, not from any Text property.
            TextData = new Dictionary<string, string>(ToAttributedData<string>(pair).ToDictionary());
            ColorData = new Dictionary<string, Color>(ToAttributedData<Color>(pair).ToDictionary());
            CheckData = new Dictionary<string, bool>(ToAttributedData<bool>(pair).ToDictionary());
            NumberData = new Dictionary<string, int>(ToAttributedData<int>(pair).ToDictionary());
            RealData = new Dictionary<string, double>(ToAttributedData<double>(pair).ToDictionary());
        }
        private ApplicationSettingValues(Control control)
        {
            Checker.ArgumentNotNull(control, 1);
            IEnumerable<KeyValuePair<string, object>> components;
            // Passing null as the name map makes ForSubItems collect each control's Text instead
            // of assigning it. Entries are de-duplicated by key before the dictionary is built, so
            // two controls with the same key do not collide.
            TextData = new Dictionary<string, string>(ForSubItems(control, out components, null).Distinct(p => p.Key).ToDictionary());
            ColorData = ToDictionary<Color>(components);
            CheckData = ToDictionary<bool>(components);
            NumberData = ToDictionary<int>(components);
            RealData = ToDictionary<double>(components);
        }

        private static Dictionary<string, T> ToDictionary<T>(IEnumerable<KeyValuePair<string, object>> components)
        {
            // Gathers the marked properties of type T from every component and de-duplicates by
            // key, as the text path does.
            return new Dictionary<string, T>(components.SelectMany(ToAttributedData<T>).Distinct(p => p.Key).ToDictionary());
        }
        private static IEnumerable<PropertyInfo> GetAttributedProperty<T>(object item)
        {
            return item.GetType().GetProperties()
                .Where(prop =>
                {
                    // A property qualifies only if its declared type is exactly T, it has both a
                    // public getter and a public setter, and it carries the attribute. A property
                    // of a derived or nullable type is not picked up by any of the five passes.
                    return prop.PropertyType == typeof(T) &&
                           prop.GetGetMethod() != null && prop.GetSetMethod() != null &&
                           prop.GetCustomAttributes(typeof(ApplicationSettingAttribute), true).Any();
                });
        }
        private static IEnumerable<KeyValuePair<string, T>> ToAttributedData<T>(KeyValuePair<string, object> pair)
        {
            return GetAttributedProperty<T>(pair.Value)
                .Select(prop => TypeInference.Cash(pair.Key + "." + prop.Name).WithValue((T)prop.GetGetMethod().Invoke(pair.Value, null)));
        }
        private static IEnumerable<KeyValuePair<string, string>> ForSubItems(Control control, out IEnumerable<KeyValuePair<string, object>> components, IDictionary<string, string> setNames)
        {
            // Every control and strip item below the owner is paired with its key. Items whose key
            // is null, empty or exactly "_" are dropped, so an unnamed control or one named "_" is
            // never saved or restored.
            var _Controls = GuiMaker.Controls(control, true).ZipKey(x => MakeKey(x, control)).Where(x => x.Key != null && x.Key.Length > 0 && x.Key != IgnoreKey);
            var _StripItems = GuiMaker.StripItems(control, true).ZipKey(x => MakeKey(x, control)).Where(x => x.Key != null && x.Key.Length > 0 && x.Key != IgnoreKey);

            components = _Controls.SelectValues(TypeInference.ReturnAs<object>)
                        .Concat(_StripItems.SelectValues(TypeInference.ReturnAs<object>));

            // With no name map this is the export path, and it returns each kept item's Text. With
            // a map it is the import path, which assigns texts and returns null.
            if (setNames == null)
                return _Controls.SelectValues(value => value.Text)
                    .Concat(_StripItems.SelectValues(value => value.Text));

            string _Name;

            foreach (var item in _Controls)
                if (setNames.TryGetValue(item.Key, out _Name))
                    item.Value.Text = _Name;

            foreach (var item in _StripItems)
                if (setNames.TryGetValue(item.Key, out _Name))
                    item.Value.Text = _Name;

            return null;
        }

        /// <summary>
        /// All five dictionaries must be present. A default-initialized value has none of them, and
        /// SetTo treats it as holding nothing to apply.
        /// </summary>
        private bool IsValid
        {
            get
            {
                return ColorData != null && CheckData != null && NumberData != null && RealData != null && TextData != null;
            }
        }

        private void SetTo(object obj)
        {
            if (!IsValid || obj == null) return;

            var pair = TypeInference.Cash(obj).WithKey("");
            SetAttributedData(pair, TextData);
            SetAttributedData(pair, ColorData);
            SetAttributedData(pair, CheckData);
            SetAttributedData(pair, NumberData);
            SetAttributedData(pair, RealData);
        }
        private void SetTo(Control control)
        {
            if (!IsValid || control == null) return;

            IEnumerable<KeyValuePair<string, object>> components;
            // Texts are restored first, through the saved text map. Then the typed properties are
            // applied one component at a time.
            ForSubItems(control, out components, TextData);

            foreach (var pair in components)
            {
                SetAttributedData<Color>(pair, ColorData);
                SetAttributedData<bool>(pair, CheckData);
                SetAttributedData<int>(pair, NumberData);
                SetAttributedData<double>(pair, RealData);
            }
        }

        private static void SetAttributedData<T>(KeyValuePair<string, object> pair, IDictionary<string, T> dict)
        {
            T Value;
            foreach (var prop in GetAttributedProperty<T>(pair.Value))
            {
                // A key missing from the dictionary leaves that property untouched, so settings
                // saved before a property existed still load.
                if (dict.TryGetValue(pair.Key + "." + prop.Name, out Value))
                {
                    prop.GetSetMethod().Invoke(pair.Value, new object[] { Value });
                }
            }
        }

        private static string MakeKey(Control control, Control owner)
        {
            Checker.ArgumentNotNull(control, 1);
            // An unnamed control gets a null key, which ForSubItems later filters out.
            if (string.IsNullOrEmpty(control.Name)) return null;

            var txt = MakeKey(NameTreeReverse(control, owner));
            return txt;
        }
        private static string MakeKey(ToolStripItem strip, Control owner)
        {
            Checker.ArgumentNotNull(strip, 1);
            if (string.IsNullOrEmpty(strip.Name)) return null;

            var txt = MakeKey(NameTreeReverse(strip, owner));
            return txt;
        }
        private static string MakeKey(IEnumerable<string> nameTree)
        {
            var mmr = StaticStringBuilder.Take();
            // Empty names are skipped. The chain is reversed to run outermost-first, each name
            // gets a capital first letter, and the parts are joined with dots. A button "okButton"
            // inside "panel1" below the owner gives "Panel1.OkButton".
            foreach (var name in nameTree.Where(name => name != null && name.Length > 0).Reverse())
                mmr
                    .Append(name.Substring(0, 1).ToUpper())
                    .Append(name.Substring(1))
                    .Append(".");

            if (mmr.Length > 0)
                mmr.Remove(mmr.Length - 1, 1);

            // Every "_" is removed from the finished key, so "ok_Button" and "okButton" produce
            // the same key.
            mmr.Replace(IgnoreKey, "");

            return StaticStringBuilder.ReturnString(mmr);
        }

        private static IEnumerable<string> NameTreeReverse(ToolStripItem strip, Control owner)
        {
            // The item's name is combined with the name chain of its container. If the container
            // is not a Control, that chain is empty and only the item's own name is used.
            return NameTreeReverse(strip.Container as Control, owner).ConcatInFirst(strip.Name);
        }
        private static IEnumerable<string> NameTreeReverse(Control control, Control owner)
        {
            // When the control is the owner itself, only the owner's name is yielded. Otherwise
            // the walk climbs the parents and stops before reaching the owner, so the owner's name
            // is never part of a child's key.
            if (object.ReferenceEquals(control, owner))
            {
                yield return control.Name;
                yield break;
            }

            while (control != null && !object.ReferenceEquals(control, owner))
            {
                yield return control.Name;
                control = control.Parent;
            }
        }
    }

}
