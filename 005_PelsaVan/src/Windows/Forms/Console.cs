/*
 * Declares the window contracts and enums for the forms layer. IWindow joins a Win32 handle with
 * an on-screen title, position and size, and the selection windows, panels and the console window
 * build on it. IConsoleWindow also takes on window and dialog synchronizing and console members.
 * ADialogSyncCallback hands back a dialog's outcome together with the IAsyncResult of the
 * asynchronous call. ScreenEdgeKinds packs edge sides and levels into one flags value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public delegate void ADialogSyncCallback(IAsyncResult ar, DialogResult result);
    /// <summary>
    /// The generic form passes a result of any type in place of a DialogResult.
    /// </summary>
    public delegate void ADialogSyncCallback<T>(IAsyncResult ar, T result);

    /// <summary>
    /// バックグラウンドで処理を実行できなくなります。
    /// </summary>
    public interface IDialogSynchronizer
    {
        DialogResult CloseWeit();
    }

    public interface ISelectionWindow : IWindow
    {
        DialogResult DialogResult { get; }
        bool UseStrictSelection { get; set; }
    }
    /// <summary>
    /// Adds a typed, gettable and settable Item to the dialog result and strictness setting
    /// inherited from ISelectionWindow.
    /// </summary>
    public interface ISelectionWindow<T> : ISelectionWindow
    {
        T Item { get; set; }
    }

    public interface IWindow : IWin32Window, IOnScreen
    {
        bool IsMaximized { get; set; }

        void Select();
        void Close();
    }

    [Flags]
    public enum ScreenEdgeKinds
    {
        /// <summary>
        /// NotEdge has no initializer and is the first member, so its value is 0.
        /// </summary>
        NotEdge,
        HorizonalEdge = 0b00_0001,
        HorizonalPlus = 0b00_0010,
        VerticalEdge = 0b00_0100,
        VerticalPlus = 0b00_1000,

        /// <summary>
        /// HorizonalLv covers bits 8 to 15 and VerticalLv covers bits 16 to 23, apart from the side
        /// bits below them; HorizonalLv1 is the lowest bit of HorizonalLv.
        /// </summary>
        HorizonalLv1 = 0b1_0000_0000,

        HorizonalLv = 0b1111_1111_0000_0000,
        VerticalLv = 0b1111_1111_0000_0000_0000_0000,

        Left = HorizonalEdge,
        /// <summary>
        /// Right and Bottom include the Left and Top bits, so (value &amp; Left) != 0 holds for
        /// both the left and right edges, and only HorizonalPlus tells them apart. Right is 0b11,
        /// the same value as CheckHorizonalEdge.
        /// </summary>
        Right = Left | HorizonalPlus,
        Top = VerticalEdge,
        Bottom = Top | VerticalPlus,
        TopLeft = Left | Top,
        TopRight = Right | Top,
        BottomLeft = Left | Bottom,
        BottomRight = Right | Bottom,
        CheckHorizonalEdge = Left | Right,
        CheckVerticalEdge = Top | Bottom,
        /// <summary>
        /// CheckEdge is 0b1111 (15), all four side bits, and leaves out both level ranges.
        /// </summary>
        CheckEdge = CheckHorizonalEdge | CheckVerticalEdge,
    }

    public interface IConsoleWindow : IWindowSynchronizer, IDialogSynchronizer, IWindow, IConsole
    {
        Color ForegroundColor { get; set; }
        Color BackgroundColor { get; set; }
        Font Font { get; set; }
    }

    public interface IPanel : IWindow
    {
        void AddControl(Control control);
    }


    public interface IProgressControl
    {
        string Name { get; }
        string DescriptionMain { get; set; }
        string DescriptionSub { get; set; }

        int Step { get; set; }
        int StepLength { get; set; }

        IProgressControl SubProgress(int subStepLength = 1);

        void Start(string name);
        void Complete(string description = null);
    }

    /// <summary>
    /// テキストが書き換えられ得ることを示します。
    /// </summary>
    public interface ITextWatcher
    {
        string Text { get; set; }
        event Action TextChanged;
    }

    /// <summary>
    /// 画面上の情報を示します。
    /// </summary>
    public interface IOnScreen
    {
        string Title { get; set; }
        Point OnScreenPoint { get; set; }
        Size OnScreenSize { get; set; }
    }

    /// <summary>
    /// ストリップの配置場所を示します。
    /// </summary>
    public enum StripPlace
    {
        Menu,
        Status,
        ToolTop,
        ToolBottom,
        ToolLeft,
        ToolRight,
        Context,
    }
}
