/*
 * Wraps a form shown as a dialog in the background. The base class runs ShowDialogLocated, while
 * title, position, size, Close and Select are sent to the form's thread through Form.Invoke with
 * retries. Getters read the form directly.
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

    using global::PelsaVan.ComponentModel.PelsaVanCore;

        internal class FormSynchronizer : DialogSynchronizer, IWindowSynchronizer
        {
            readonly Form _form;

            internal FormSynchronizer(Form form, ADialogSyncCallback callBack = null, IWin32Window owner = null, bool random = false, Rectangle? bounds = null)
                : base(form, () => form.ShowDialogLocated(owner, random, bounds), callBack)
            {
                _form = form;
            }

            public void Invoke(Action invokeMethod)
            {
                // Does nothing while the form is hidden, so calls made before it appears or after
                // it closes are dropped.
                if (!_form.Visible) return;
                // Tries up to 16 times with a 100 ms pause after each failure, about 1.6 seconds
                // in all, then gives up without reporting. Failures inside invokeMethod are
                // retried the same way.
                for (int i = 0; i < 16; i++)
                {
                    try
                    {
                        _form.Invoke(invokeMethod);
                    }
                    catch (Exception)
                    {                        
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    break;
                }
            }
            public void Close() { Invoke(_form.Close); }
            public void Select() { Invoke(_form.Select); }
            public IntPtr Handle => _form.Handle;
            /// <summary>
            /// Always false here, and setting it has no effect.
            /// </summary>
            public virtual bool IsMaximized { get { return false; } set { } }

            public string Title { get { return _form.Text; } set { Invoke(()=>_form.Text=value); } }
            public System.Drawing.Point OnScreenPoint { get { return _form.Location; } set { Invoke(() => _form.Location = value); } }
            /// <summary>
            /// The size maps to ClientSize, not the outer form size.
            /// </summary>
            public System.Drawing.Size OnScreenSize { get { return _form.ClientSize; } set { Invoke(() => _form.ClientSize = value); } }
            public override string ToString() { return Title; }
        }
}
