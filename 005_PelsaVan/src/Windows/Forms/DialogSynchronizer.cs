/*
 * Shows a dialog on a delegate started with BeginInvoke, so the constructor returns without
 * waiting, and lets the caller collect the result later with CloseWeit. When a callback is given,
 * it runs after the dialog closes and receives the IAsyncResult and the dialog's result. If the
 * call can't be started, no call is pending and CloseWeit reports None.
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

        internal class DialogSynchronizer : NonElement, IDialogSynchronizer
        {
            /// <summary>
            /// _func stays non-null only while a started call has not been collected; CloseWeit
            /// uses that to tell whether EndInvoke is still due.
            /// </summary>
            IAsyncResult _result;
            DialogResult _answer;
            Func<DialogResult> _func;

            internal DialogSynchronizer(CommonDialog dialog, IWin32Window owner, ADialogSyncCallback callBack)
                : this(dialog, () => dialog.ShowDialog(owner), callBack) { }
            protected DialogSynchronizer(object form,Func<DialogResult> func, ADialogSyncCallback callBack)
            {
                Checker.ArgumentNotNull(form,1);
                _result = null;
                _answer = DialogResult.None;
                // The delegate keeps its own result in _answer, so the callback, which runs once
                // it has completed, passes the dialog's result.
                _func = () => _answer = func();

                AsyncCallback asyncCallback = null;
                if (callBack == null)
                {
                    asyncCallback = a => { };
                }
                else
                {
                    asyncCallback = a => { callBack(a, _answer); };
                }

                try
                {
                    // The form object goes in as the AsyncState of the IAsyncResult handed to the
                    // callback.
                    _result = _func.BeginInvoke(asyncCallback,form);
                }
                catch (Exception)
                {
                    _func = null;
                    _result = null;
                }
            }

            public DialogResult CloseWeit()
            {
                // Later calls, or a call after a failed start, return the stored answer without
                // waiting.
                if (_func == null) return _answer;
                try
                {
                    // Blocks until the dialog closes. An exception thrown while showing it
                    // surfaces here, is reported, and turns the answer into None.
                    _answer = _func.EndInvoke(_result);
                }
                catch (Exception e)
                {
                    Checker.Inform(e, Consoles.ErrorInternal);
                    _answer = DialogResult.None;
                }
                finally
                {
                    // Cleared in every case, so EndInvoke is called at most once.
                    _func = null;
                    _result = null;
                }
                return _answer;
            }
            public override string ToString() { return ToTypeString(); }
        }
}
