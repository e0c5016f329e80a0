namespace PelsaVan.Windows.Forms
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 確認ウィンドウ
    /// </summary>
    internal class CheckForm : SelectForm, ISelectionWindow<bool>
    {
        private bool _initial_value;
        private readonly Label _label0;

        /// <summary>
        /// アイテム
        /// </summary>
        public bool Item
        {
            get
            {
                // OK answers true; any other result gives back the value that was set.
                return DialogResult == DialogResult.OK || _initial_value;
            }
            set
            {
                _initial_value = value;
            }
        }

        /// <summary>
        /// 構築処理
        /// </summary>
        /// <param name="checkString">確認する文字列</param>
        public CheckForm(string checkString)
        {
            _label0 = new Label()
            {
                Name = "_label0",
                Text = checkString ?? "OK?",
                TextAlign = ContentAlignment.MiddleCenter,
            };
            AddFillControl(_label0);
            ClientSize = new Size(300, 120);
            MinimumSize = new Size(250, 125);
            UseStrictSelection = true;
        }
    }
}
