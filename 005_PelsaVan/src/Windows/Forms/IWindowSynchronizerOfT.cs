namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// 閉じるまで待つことのできる、項目を選ぶウィンドウを示します。
    /// </summary>
    public interface IWindowSynchronizer<T> : IWindowSynchronizer, ISelectionWindow<T>
    {
    }
}
