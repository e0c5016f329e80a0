namespace PelsaVan.Win32
{
    /// <summary>
    /// ShowWindow に渡す表示状態 (SW_*) です。
    /// </summary>
    internal enum ShowOption
    {
        Maximize = 3,
        Restore = 9,
    }
}
