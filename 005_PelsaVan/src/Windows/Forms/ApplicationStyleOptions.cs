/*
 * Saves a control's name, fore and back colours and font to an XML file, together with the same
 * data for each named child down the tree, and applies such a file back to a live control. Forms
 * go through the nested ForForm, which also keeps client size, location, border style, topmost
 * flag, transparency key and opacity around a control snapshot. Export builds the snapshot tree
 * with the private constructor. Import loads it and calls SetTo, which matches saved children to
 * live ones by Name. A default value has a null Name and null children, fails IsValid, and so
 * changes nothing.
 */
namespace PelsaVan.Windows.Forms
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Drawing;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Windows.Forms;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.IO;
    using global::System.Xml;

    using global::PelsaVan.Drawing;
    using global::PelsaVan.ComponentModel;
    using global::PelsaVan.ComponentModel.PelsaVanCore;
        [Serializable]
        public struct ApplicationStyleOptions
        {
            /// <summary>
            /// Controls and forms use separate serializers, so the root type written to a file
            /// depends on which Export overload wrote it.
            /// </summary>
            static readonly PelsaVan.IO.IFileIO<ApplicationStyleOptions> __io = PelsaVan.IO.Files.SerialXml<ApplicationStyleOptions>("Serialized Object Xml File");
            static readonly PelsaVan.IO.IFileIO<ForForm> __io_form = PelsaVan.IO.Files.SerialXml<ForForm>("Serialized Object Xml File");

            [Serializable]
            struct ForForm
            {
                readonly Size ClientSize;
                readonly Point Location;

                readonly FormBorderStyle _FormBorderStyle;
                readonly bool _TopMost;
                readonly Color _TransparencyKey;
                /// <summary>
                /// Stored as 1 - Opacity, so an opacity of 0.8 is saved as a transparency of 0.2.
                /// </summary>
                readonly double _Transparency;

                readonly ApplicationStyleOptions control;

                [EditorBrowsable(EditorBrowsableState.Never)]
                new public static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
                [EditorBrowsable(EditorBrowsableState.Never)]
                new public static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

                /// <summary>
                /// Validity comes from the nested snapshot, so a default ForForm, whose control
                /// field is also default, applies nothing.
                /// </summary>
                bool IsValid => control.IsValid;
                internal void SetTo(Form form)
                {
                    if (!IsValid || form == null) { return; }
                    form.ClientSize = ClientSize;
                    form.Location = Location;
                    form.TransparencyKey = _TransparencyKey;
                    // Turns the saved transparency back into opacity and passes it through Limit
                    // with bounds 0.1 and 1; a saved 0.2 gives 0.8 again.
                    form.Opacity = TypeInference.Limit(1 - _Transparency, 0.1, 1);
                    form.TopMost = _TopMost;
                    form.FormBorderStyle = _FormBorderStyle;

                    // Form-level values go first; the nested snapshot then applies Name, colours,
                    // font and the named children.
                    control.SetTo(form);
                }
                internal ForForm(Form form)
                {
                    Checker.ArgumentNotNull(form);
                    ClientSize = form.ClientSize;
                    Location = form.Location;
                    _TransparencyKey = form.TransparencyKey;
                    _Transparency = 1 - form.Opacity;
                    _TopMost = form.TopMost;
                    _FormBorderStyle = form.FormBorderStyle;
                    control = new ApplicationStyleOptions(form);
                }
            }

            /// <summary>
            /// Key for pairing saved children with live ones in SetTo; it is also written back to
            /// the control.
            /// </summary>
            readonly string Name;
            readonly Color _ForeColor;
            readonly Color _BackColor;
            readonly FontData _font;

            /// <summary>
            /// Snapshots of the eligible children, in the order EditControls yields them; null only
            /// in a default value.
            /// </summary>
            readonly ApplicationStyleOptions[] controls;

            [EditorBrowsable(EditorBrowsableState.Never)]
            new public static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
            [EditorBrowsable(EditorBrowsableState.Never)]
            new public static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

            public static System.IO.FileInfo ToFile(object obj, object sub) { return ApplicationSettingValues.ToFile(obj, sub, ".Style"); }

            /// <summary>
            /// Without a file, the path comes from ToFile for the control. If Load returns the
            /// default given here, SetTo sees an invalid value and leaves the control as it is.
            /// </summary>
            public static void Import(Control control,System.IO.FileInfo file=null)
            {
                Checker.ArgumentNotNull(control);
                var value = __io.Load(file??ApplicationStyleOptions.ToFile(control,null), default(ApplicationStyleOptions));
                value.SetTo(control);
            }
            public static void Export(Control control, System.IO.FileInfo file = null)
            {
                Checker.ArgumentNotNull(control);
                __io.Save(file ?? ApplicationStyleOptions.ToFile(control,null),new ApplicationStyleOptions(control), IO.FileOpenOptions.Override);
            }
            /// <summary>
            /// Unlike the Control overloads, the form pair always uses the path from ToFile.
            /// </summary>
            public static void Import(Form form)
            {
                Checker.ArgumentNotNull(form);
                var value = __io_form.Load(ApplicationStyleOptions.ToFile(form,null),default(ApplicationStyleOptions.ForForm));
                value.SetTo(form);
            }
            public static void Export(Form form)
            {
                Checker.ArgumentNotNull(form);
                __io_form.Save(ApplicationStyleOptions.ToFile(form,null), new ApplicationStyleOptions.ForForm(form), IO.FileOpenOptions.Override);
            }
            bool IsValid => Name != null && controls != null;
            void SetTo(Control control)
            {
                if (!IsValid || control == null) { return; }
                control.Name = Name;
                control.ForeColor = _ForeColor;
                control.BackColor = _BackColor;
                control.Font = _font.ToFont();

                if (controls != null)
                {
                    var controlsOfControl = EditControls(control);
                    // GroupJoin gives each saved child the live children with the same Name. A
                    // saved entry with no match gets an empty group and is skipped. Two live
                    // children sharing a name both receive it. Live children missing from the file
                    // are left alone. Each match recurses through SetTo.
                    foreach (var conSetting in controls.GroupJoin(controlsOfControl, o => o.Name, c => c.Name, (o, cs) => new { Option = o, Controls = cs }))
                    {
                        foreach (var control_elem in conSetting.Controls)
                        {
                            conSetting.Option.SetTo(control_elem);
                        }
                    }
                }
            }
            ApplicationStyleOptions(Control control)
            {
                Checker.ArgumentNotNull(control);
                Name = control.Name;
                _ForeColor = control.ForeColor;
                _BackColor = control.BackColor;
                _font = new FontData(control.Font);

                // Recurses through the private constructor, so every eligible descendant is
                // captured.
                controls = EditControls(control).Select(c => new ApplicationStyleOptions(c)).ToArray();
            }
            /// <summary>
            /// Children with an empty name, or a name starting with an underscore, are left out
            /// both when saving and when applying, so that prefix keeps a control out of the style
            /// file.
            /// </summary>
            private static IEnumerable<Control> EditControls(Control control) { var controlsOfControl = GuiMaker.AsEnumerable(control.Controls).Where(c => c.Name.Length > 0 && !c.Name.StartsWith(@"_")); return controlsOfControl; }
        }
}
