/*
 * Collects text by appending the Text of every change that the TextEditor.Core pipeline delivers
 * into a StringBuilder; it reports no selection and takes its newline from the owning TextWriter.
 */
using PelsaVan.Windows.Forms;
using System.IO;
using System.Text;

namespace PelsaVan
{
	///<summary>概要: TextAppendingBuilderクラスは即時用の文字列連結に対応するTextEditorクラスの派生クラスのサンプルです。</summary>
	public class TextAppendingBuilder : TextEditor.Core
	{
		internal TextAppendingBuilder(TextWriter owner)
		{
			_owner = owner;
		}
		private TextWriter _owner;
		private StringBuilder _builder = new StringBuilder();

		///<summary>概要: 編集イベントを解除します</summary>
		public new void ResetEvent() { base.ResetEvent(); }
		///<summary>概要: 保持している文字列を初期化します。</summary>
		public void ResetText()
		{
			// The base call runs first and the builder is cleared afterwards, so any text appended
			// during that call is discarded too.
			SetTextAndSelection("", IndexRange.Invalid);
			_builder.Clear();
		}
		protected sealed override void SetValuesImpl(Text.StringChangedRanges changedText, IndexRange selection)
		{
			if (changedText != null) { _builder.Append(changedText.Text); }
		}

		protected sealed override string GetTextImpl()
		{
			return _builder.ToString();
		}

		protected sealed override IndexRange GetSelectionImpl()
		{
			return IndexRange.Invalid;
		}

		protected override string NewLineImpl()
		{
			return _owner.NewLine;
		}
	}
}
