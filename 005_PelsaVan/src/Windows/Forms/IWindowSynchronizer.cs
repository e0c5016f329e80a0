namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// 閉じるまで待つことのできるウィンドウを示します。
    /// </summary>
    public interface IWindowSynchronizer : IWindow, IDialogSynchronizer
    {
    }
}
