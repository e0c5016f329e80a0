namespace PelsaVan.Windows.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 文字列の受付ウィンドウ
    /// </summary>
    internal class TextInputForm : SelectForm, ISelectionWindow<string>
    {
        private string _initial_value;
        private readonly TextBox _textBox0;

        /// <summary>
        /// アイテム
        /// </summary>
        public string Item
        {
            get
            {
                // Any result but OK gives back the value that was set, not the edited text.
                return DialogResult != DialogResult.OK ? _initial_value : _textBox0.Text;
            }
            set
            {
                _initial_value = value;
                _textBox0.Text = value;
            }
        }
        /// <summary>
        /// 選択項目名
        /// </summary>
        protected override string ItemName
        {
            get
            {
                return "Text";
            }
        }

        /// <summary>
        /// 構築処理
        /// </summary>
        /// <param name="multiLine">複数行か</param>
        public TextInputForm(bool multiLine)
        {
            _textBox0 = new TextBox()
            {
                Name = "_textBox0",
                Multiline = multiLine,
                AcceptsReturn = multiLine,
                ScrollBars = multiLine ? ScrollBars.Both : ScrollBars.None,
            };
            // A single line needs only a small window; Enter then presses OK.
            if (!multiLine)
                ClientSize = new Size(300, 60);
            AddFillControl(_textBox0);
            UseStrictSelection = true;
        }
        /// <summary>
        /// フォームが表示された直後に発生
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            _textBox0.Focus();
            _textBox0.SelectAll();
            base.OnShown(e);
        }
    }
}
