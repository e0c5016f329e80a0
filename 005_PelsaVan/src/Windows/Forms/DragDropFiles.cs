/*
 * Lets a control and the controls returned for it by GuiMaker.Controls accept files dragged onto
 * them, and hands the dropped files to the DragDroped callback as FileInfo objects. SetDragDrop
 * wires the same handlers to each of those controls. DragEnter stores the file-drop payload in
 * _data and picks an effect, and DragLeave clears it. DragDrop turns the stored paths into files,
 * so DragEnter must run before a drop yields anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
    public class DragDropFiles : ComponentModel.PelsaVanCore.NonElement
    {
        /// <summary>
        /// Receives the dropped files; while it is null, drops are ignored.
        /// </summary>
        public Action<FileInfo[]> DragDroped;
        /// <summary>
        /// Payload read from the file-drop format at DragEnter; DragDrop reads this instead of its
        /// own event data.
        /// </summary>
        private object _data;

        private void OnDragDroped(FileInfo[] files)
        {
            if (DragDroped != null) { DragDroped(files); }
        }

        public void SetDragDrop(Control control)
        {
            Checker.ArgumentNotNull(control, 1);
            foreach (var c in GuiMaker.Controls(control, true))
            {
                c.AllowDrop = true;
                c.DragDrop += DragDrop;
                c.DragEnter += DragEnter;
                c.DragOver += DragOver;
                c.DragLeave += DragLeave;
            }
        }

        public void UnsetDragDrop(Control control)
        {
            Checker.ArgumentNotNull(control, 1);
            foreach (var c in GuiMaker.Controls(control, true))
            {
                c.AllowDrop = false;
                c.DragDrop -= DragDrop;
                c.DragEnter -= DragEnter;
            }
        }

        private void DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                var paths = _data as IEnumerable<string>;
                if (paths != null)
                {
                    // Each path becomes a FileInfo via ToFile, and the whole array goes to the
                    // callback in one call.
                    var files = paths.Where().Select(path => path.ToFile()).ToArray();
                    OnDragDroped(files);
                }
            }
            catch (Exception)
            {

            }
        }

        private void DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                var formats = e.Data.GetFormats();
                if (formats.Contains(DataFormats.FileDrop))
                {
                    _data = e.Data.GetData(DataFormats.FileDrop);
                    // Later checks overwrite earlier ones, so Move wins over Copy and Copy wins
                    // over Link; with AllowedEffect Copy|Link the effect is Copy. If none of the
                    // three is allowed, the allowed value itself is kept.
                    DragDropEffects work = e.AllowedEffect;
                    if ((e.AllowedEffect & DragDropEffects.Link) != 0) { work = DragDropEffects.Link; }
                    if ((e.AllowedEffect & DragDropEffects.Copy) != 0) { work = DragDropEffects.Copy; }
                    if ((e.AllowedEffect & DragDropEffects.Move) != 0) { work = DragDropEffects.Move; }
                    e.Effect = work;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            catch (Exception)
            {

            }
        }

        private void DragOver(object sender, DragEventArgs e)
        {

        }

        private void DragLeave(object sender, EventArgs e)
        {
            _data = null;
        }

        public override string ToString()
        {
            return ToTypeString();
        }
    }
}
