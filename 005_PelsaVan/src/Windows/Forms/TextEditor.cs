/*
 * Defines a text editing abstraction whose public members forward to internal CoreImpl methods,
 * which only the nested Core and Composite kinds implement. Core holds the text itself: each edit
 * becomes a StringChangedRanges, is offered to check handlers that may rewrite it by reference, is
 * applied through SetValuesImpl, and is then announced to change handlers. Composite delegates to
 * a base editor and subscribes to that editor's private check and change events. It converts
 * between its own NewLine and the base's in both directions and shifts selections to match. The
 * Sync flag, cleared inside Direct, suppresses all handler calls.
 */
using PelsaVan.Text;
using System;
using System.Linq;
using System.Threading;

namespace PelsaVan.Windows.Forms
{
	///<summary>概要: TextEditorクラスは文字列編集制御機能を定義します。</summary>
	public abstract class TextEditor : ComponentModel.PelsaVanCore.NonElement
	{
		/// <summary>
		/// Because this constructor is private, only the nested Core and Composite types can derive
		/// from TextEditor.
		/// </summary>
		private TextEditor() { }


		///<summary>概要: このインスタンスが同期処理中か否かを取得します。</summary>
		public bool Sync
		{
			get
			{
				return _sync;
			}
		}

		///<summary>概要: この編集者インスタンスの同期処理状況の影響を受けない操作を実行します。</summary>
		public void Direct(Action action)
		{
			Checker.ArgumentNotNull(action);

			// When sync is already off, the action just runs, so a nested Direct call does not
			// turn sync back on before the outer call ends.
			if (!_sync) { action(); return; }
			try
			{
				_sync = false;
				action();
			}
			finally { _sync = true; }
		}


		///<summary>概要: 改行文字列を取得します。</summary>
		public string NewLine { get { return CoreImplNewLine(); } }

		///<summary>概要: この編集者が保持する文字列の内容を取得します。</summary>
		public string Text { get { return CoreImplGetText(); } }

		///<summary>概要: この編集者が保持する文字列の長さを取得します。</summary>
		public int TextLength { get { return CoreImplGetTextLength(); } }


		///<summary>概要: 選択範囲情報。このプロパティでは範囲を例外発生なしで制御します。</summary>
		public IndexRange Selection { get { return CoreImplGetSelection(); } set { CoreImplSetTextAndSelection(null, value.In(IndexRange.FromLength(CoreImplGetTextLength()), true)); } }

		///<summary>概要: この編集者が保持している文字列に変更が加えられたときに発生します。</summary>
		public event Action<StringChangedRanges, IndexRange> TextChanged
		{
			add
			{
				// Lock-free add: reads the current delegate, tries to swap in the combined one,
				// and retries if another thread replaced the field in between; the reference
				// comparison detects that case.
				for (Action<StringChangedRanges, IndexRange> com1, com2 = tg; ;)
				{
					com1 = com2;
					com2 = Interlocked.CompareExchange(ref tg, com1 + value, com1);
					if ((object)com1 == (object)com2) { return; }
				}
			}
			remove
			{
				for (Action<StringChangedRanges, IndexRange> com1, com2 = tg; ;)
				{
					com1 = com2;
					com2 = Interlocked.CompareExchange(ref tg, com1 - value, com1);
					if ((object)com1 == (object)com2) { return; }
				}
			}
		}
		private event TextEditHandler CheckValuesCore
		{
			add
			{
				for (TextEditHandler com1, com2 = te; ;)
				{
					com1 = com2;
					com2 = Interlocked.CompareExchange(ref te, com1 + value, com1);
					if ((object)com1 == (object)com2) { return; }
				}
			}
			remove
			{
				for (TextEditHandler com1, com2 = te; ;)
				{
					com1 = com2;
					com2 = Interlocked.CompareExchange(ref te, com1 - value, com1);
					if ((object)com1 == (object)com2) { return; }
				}
			}
		}
		private event TextEditHandler TextChangedCore
		{
			add
			{
				for (TextEditHandler com1, com2 = tf; ;)
				{
					com1 = com2;
					com2 = Interlocked.CompareExchange(ref tf, com1 + value, com1);
					if ((object)com1 == (object)com2) { return; }
				}
			}
			remove
			{
				for (TextEditHandler com1, com2 = tf; ;)
				{
					com1 = com2;
					com2 = Interlocked.CompareExchange(ref tf, com1 - value, com1);
					if ((object)com1 == (object)com2) { return; }
				}
			}
		}
		/// <summary>
		/// te runs before an edit is applied, while tf and tg run after it; te and tf receive the
		/// change and the selection by reference, so handlers can rewrite them.
		/// </summary>
		private TextEditHandler te;
		private TextEditHandler tf;
		private Action<StringChangedRanges, IndexRange> tg;
		private bool _sync = true;
		private delegate void TextEditHandler(ref StringChangedRanges changedText, ref IndexRange selection);
		///<summary>概要: <see cref="TextChanged"/>イベントの登録をすべて解除します。</summary>
		protected void ResetEvent() { tg = null; }
		internal abstract void CoreImplSetTextAndSelection(string text, IndexRange selection);
		///<summary>概要: この編集者が保持する文字列の内容と選択範囲を設定します。</summary>
		public void SetTextAndSelection(string text, IndexRange selection) { CoreImplSetTextAndSelection(text, selection); }
		internal abstract void CoreImplReplace(StringSearchArgs search, StringEditArgs edit, IndexRange range);
		/// <summary>概要: この編集者が保持する文字列の内容のうち指定された範囲"のみ"対し置換を実施します。</summary>
		public void Replace(StringSearchArgs search, StringEditArgs edit, IndexRange range = new IndexRange()) { CoreImplReplace(search, edit, range); }
		internal abstract void CoreImplReplace(IndexRange range, string replacement);
		///<summary>概要: この編集者が保持する文字列の内容の指定された範囲に文字列を挿入します。</summary>
		public void Replace(IndexRange range, string replacement) { CoreImplReplace(range, replacement); }
		internal abstract string CoreImplNewLine();
		internal abstract string CoreImplGetText();
		internal abstract int CoreImplGetTextLength();
		internal abstract IndexRange CoreImplGetSelection();

		///<summary>概要: <see cref="IndexRange"/>によって指定された部分の取り扱われている文字列を取得します。</summary>
		public string SelectedText
		{
			get { return Text.Substring(Selection); }
		}


		public override string ToString()
		{
			return Text;
		}
		///<summary>概要: TextEditorの派生は基本的にはこのクラスとCompositeのいずれかが対象となります。この場合、実装側はTextEditorクラスを継承し、既存の他のTextEditorクラスの機能拡張等を行う場合はCompositeを、基底として機能提供を行う場合はこのクラスを使用します。
		///注: このクラスは<see cref="TextEditor.NewLine"/>や<see cref="TextEditor.Text"/>などの取り扱う文字を追加や置換などせずに「生」で取り扱えることが制約として保障されます。よって、それらの機能を提供する場合は常に<see cref="Composite"/>を使用する必要があります。</summary>
		public abstract class Core : TextEditor
		{
			/// <summary>
			/// Central apply step for every Core edit. Nothing happens when there is neither a
			/// change nor a valid selection. Check handlers run first and may replace both values.
			/// SetValuesImpl then stores them, _old_text records the new text so ValuesChanged can
			/// diff against it later, and only then are change handlers told. While Sync is false,
			/// the edit is still stored and recorded, but no handler runs.
			/// </summary>
			private void SetValuesCore(StringChangedRanges changedText, IndexRange selection)
			{
				if (changedText == null && (!selection.IsValid)) { return; }
				if (Sync && te != null) { te(ref changedText, ref selection); }
				SetValuesImpl(changedText, selection);
				_old_text = CoreImplGetText();
				if (Sync)
				{
					if (tg != null) { tg(changedText, selection); }
					if (tf != null) { tf(ref changedText, ref selection); }
				}
			}
			/// <summary>
			/// Receives a null change when only the selection is being set.
			/// </summary>
			protected abstract void SetValuesImpl(StringChangedRanges changedText, IndexRange selection);

			protected abstract string GetTextImpl();

			protected abstract IndexRange GetSelectionImpl();
			private string _old_text = "";

			///<summary>概要: 外部起因での<see cref="TextEditor"/>クラスにより変更を加える場合に呼びだす必要があります。</summary>
			public void ValuesChanged()
			{
				// Handles edits made directly to the underlying storage: it diffs the text
				// recorded after the last applied edit against the current text and pushes the
				// difference through the same apply step, so handlers still fire.
				string original = _old_text;
				string text = CoreImplGetText() ?? "";
				IndexRange selection = CoreImplGetSelection();
				ValuesChangedCore(original, text, selection);
			}
			private void ValuesChangedCore(string original, string text, IndexRange selection)
			{
				StringChangedRanges sr = null;
				// A null text, as passed for selection-only updates, leaves the change null so
				// that only the selection is applied.
				if (text != null) { sr = StringSource.FromOrigin(original).ChangeOrigin(text, selection.Start); }
				SetValuesCore(sr, selection);
			}
			internal sealed override void CoreImplSetTextAndSelection(string text, IndexRange selection)
			{
				// A null text keeps the current text and sets only the selection.
				if (text == null) { ValuesChangedCore(null, null, selection); return; }
				string original = CoreImplGetText() ?? "";
				ValuesChangedCore(original, text, selection);
			}
			internal sealed override void CoreImplReplace(StringSearchArgs search, StringEditArgs edit, IndexRange range = new IndexRange())
			{
				Checker.ArgumentNotNull(search);
				Checker.ArgumentNotNull(edit);
				var text = CoreImplGetText() ?? "";
				var sr = StringSource.FromOrigin(text).ReplaceOrigin(search, edit, range);
				// When nothing matches there is no change and no event at all.
				if (sr == null || sr.Ranges.Count == 0) { return; }
				IndexRange selection = IndexRange.Invalid;
				// A selection is produced only for a single replacement, pointing at where that
				// replacement sits in the resulting text; several replacements leave the selection
				// invalid.
				if (sr.Ranges.Count == 1) { selection = sr.Ranges[0].InResult; }
				SetValuesCore(sr, selection);
			}

			internal sealed override void CoreImplReplace(IndexRange range, string replacement)
			{
				Checker.ArgumentTrue(range.IsValid);
				Checker.ArgumentNotNull(replacement);
				string text = CoreImplGetText() ?? "";
				var sr = StringSource.FromOrigin(text).ReplaceOrigin(range, replacement);
				if (sr == null || sr.Ranges.Count == 0) { return; }
				IndexRange selection = IndexRange.Invalid;
				// A pure insertion over a zero-length range keeps the selection invalid, while
				// replacing a span selects that span resized to the replacement's length.
				if (range.Length > 0) { selection = range.ChangeLength(replacement.Length); }
				SetValuesCore(sr, selection);
			}
			protected virtual string NewLineImpl() { return "\r\n"; }

			protected virtual int GetTextLengthImpl()
			{
				return (CoreImplGetText() ?? "").Length;
			}

			internal sealed override string CoreImplNewLine()
			{
				return NewLineImpl();
			}

			internal sealed override string CoreImplGetText()
			{
				return GetTextImpl();
			}

			internal sealed override int CoreImplGetTextLength()
			{
				return GetTextLengthImpl();
			}

			internal sealed override IndexRange CoreImplGetSelection()
			{
				return GetSelectionImpl();
			}
		}

		///<summary>概要: TextEditorの派生は基本的にはこのクラスとCoreのいずれかが対象となります。この場合、実装側はTextEditorクラスを継承し、既存の他のTextEditorクラスの機能拡張等を行う場合はこのクラスを、基底として機能提供を行う場合は<see cref="Core"/>クラスを使用します。</summary>
		public abstract class Composite : TextEditor, ComponentModel.IComposite<TextEditor>
		{
			/// <summary>
			/// The newline this editor presents; null means it adopts the base editor's newline
			/// with no conversion.
			/// </summary>
			private readonly string _new_line;

			private TextEditor _base;
			///<summary>概要: この編集者が委譲を行っている他の編集者。</summary>
			public TextEditor Base { get { return _base; } }
			private readonly System.Collections.ObjectModel.ReadOnlyCollection<TextEditor> _base_list;
			private int _index;
			///<summary>概要: 委譲先の編集者のインデックスを取得または設定します。</summary>
			protected int BaseIndex
			{
				get { return _index; }
				set
				{
					// The index wraps modulo the number of base editors, so 5 with three editors
					// selects index 2. An unchanged index returns early without touching
					// subscriptions.
					var k2 = value % _base_list.Count;
					if (_index == k2) { return; }
					lock (_base_list)
					{
						// Unsubscribing before the switch stops this composite from receiving
						// events of the old base afterwards.
						_base.CheckValuesCore -= CheckValuesMethod;
						_base.TextChangedCore -= TextChangedMethod;
						_index = k2;
						_base = _base_list[k2];
						_base.CheckValuesCore += CheckValuesMethod;
						_base.TextChangedCore += TextChangedMethod;
					}
					SetCorrectIndex();
				}
			}
			private bool _replacing;
			private NewLineCorrectIndex _correct_index_in;
			private NewLineCorrectIndex _correct_index_out;
			private enum NewLineCorrectIndex : int
			{
				None, Undefined, DeleteCR, AddCR, CRLF, LF
			}
			private void CheckValuesMethod(ref StringChangedRanges changedText, ref IndexRange selection)
			{
				// During a search-based Replace, the inserted text arrives in this editor's
				// newline form. This converts the change into the base's form, and because the
				// values are passed by reference, the base applies the converted version.
				if (_replacing) { Correct(false, ref changedText, ref selection); }
				if (Sync)
				{
					if (te != null) { te(ref changedText, ref selection); }
					// CheckValuesImpl runs after this editor's own check handlers and can still
					// rewrite the change.
					CheckValuesImpl(ref changedText, ref selection);
				}
			}
			protected abstract void CheckValuesImpl(ref StringChangedRanges changedText, ref IndexRange selection);

			private void TextChangedMethod(ref StringChangedRanges changedText, ref IndexRange selection)
			{
				if (Sync)
				{
					// Selection-only updates from the base carry a null change and are not
					// forwarded to change handlers, though OnTextChangedInvoked still runs.
					if (tg != null && changedText != null) { tg(changedText, selection); }
					if (tf != null && changedText != null) { tf(ref changedText, ref selection); }
					OnTextChangedInvoked();
				}
			}
			protected virtual void OnTextChangedInvoked() { }
			protected Composite(TextEditor @base)
				: this(null, TypeInference.Cash(@base).Repeat(1))
			{
			}
			private Composite(string newLine, System.Collections.Generic.IEnumerable<TextEditor> baseList)
			{
				Checker.ArgumentNotNull(baseList.First());
				_new_line = newLine;
				_base = baseList.First();
				_base.CheckValuesCore += CheckValuesMethod;
				_base.TextChangedCore += TextChangedMethod;
				_base_list = baseList.Where().ToArray().ToReadOnlyCollection();
				SetCorrectIndex();
			}

			internal sealed override void CoreImplSetTextAndSelection(string text, IndexRange selection)
			{
				// Text and selection arrive in this editor's newline form and are converted to the
				// base's form before being passed on.
				Correct(false, ref text, ref selection);
				Base.SetTextAndSelection(text, selection);
			}
			internal sealed override void CoreImplReplace(StringSearchArgs search, StringEditArgs edit, IndexRange range = new IndexRange())
			{
				try
				{
					// The flag makes CheckValuesMethod convert the change the base builds; finally
					// clears it even if the base throws.
					_replacing = true;
					Base.Replace(search, edit, range);
				}
				finally { _replacing = false; }
			}
			internal sealed override void CoreImplReplace(IndexRange range, string replacement)
			{
				CorrectText(_correct_index_in, ref replacement, false);
				Base.Replace(range, replacement);
			}
			internal sealed override string CoreImplNewLine()
			{
				var ret = _new_line ?? Base.CoreImplNewLine();
				return ret;
			}
			internal sealed override string CoreImplGetText()
			{
				var ret = Base.CoreImplGetText();
				CorrectText(_correct_index_out, ref ret, false);
				return ret;
			}
			internal sealed override int CoreImplGetTextLength()
			{
				var ret = Base.CoreImplGetTextLength();
				CorrectLengthOut(ref ret);
				return ret;
			}
			internal sealed override IndexRange CoreImplGetSelection()
			{
				var ret = Base.CoreImplGetSelection();
				// The base selection is shifted by the newlines converted before and inside it, so
				// that it indexes the converted text.
				CorrectSelection(true, null, ref ret);
				return ret;
			}

			public override string ToString()
			{
				return Base.ToString();
			}
			/// <summary>
			/// Picks the conversion for each direction. Outgoing: an own "\n" strips every '\r', an
			/// own "\r\n" over a "\n" base adds '\r' before each '\n', and anything else leaves the
			/// text as is. Incoming: a "\n" base strips '\r' and a "\r\n" base normalizes to CRLF.
			/// For example, an own "\n" over a "\r\n" base reads "a\r\nb" as "a\nb" and writes
			/// "a\nb" back as "a\r\nb".
			/// </summary>
			public void SetCorrectIndex()
			{
				var nl = Base.CoreImplNewLine();
				if ((_new_line == null) || (_new_line == nl))
				{
					_correct_index_in = NewLineCorrectIndex.None;
					_correct_index_out = NewLineCorrectIndex.None;
					return;
				}
				if (_new_line == "\n") { _correct_index_out = NewLineCorrectIndex.DeleteCR; }
				else if (_new_line == "\r\n" && nl == "\n") { _correct_index_out = NewLineCorrectIndex.AddCR; }
				else { _correct_index_out = NewLineCorrectIndex.Undefined; }
				if (nl == "\n") { _correct_index_in = NewLineCorrectIndex.LF; }
				else if (nl == "\r\n") { _correct_index_in = NewLineCorrectIndex.CRLF; }
				else { _correct_index_in = NewLineCorrectIndex.Undefined; }
			}
			private static string CorrectDeleteCR(StringChangedRanges.ChangedRange range)
			{
				var final = range.TextInResult.Replace("\r", "");
				return final;
			}
			private static string CorrectAddCR(StringChangedRanges.ChangedRange range)
			{
				var final = range.TextInResult.Replace("\n", "\r\n");
				return final;
			}
			/// <summary>
			/// Drops every '\r' first and then expands each '\n', so lone '\r' characters vanish
			/// and existing CRLF pairs are not doubled: "a\rb\nc" becomes "ab\r\nc".
			/// </summary>
			private static string CorrectCRLF(StringChangedRanges.ChangedRange range)
			{
				var final = range.TextInResult.ToBuilder().Replace("\r", "").Replace("\n", "\r\n").ReturnString();
				return final;
			}

			private void Correct(bool forOut, ref StringChangedRanges text, ref IndexRange selection)
			{
				// An invalid selection is treated as covering the whole changed text, and the
				// adjusted value is written back only if the caller's selection was valid.
				var s2 = selection.IsValid ? selection : IndexRange.FromLength(text.Text.Length);
				// The changed text is rewritten only when CorrectSelection reports that newline
				// conversion is needed.
				if (CorrectSelection(forOut, text == null ? null : text.Text, ref s2))
				{
					if (text != null)
					{
						switch (forOut ? _correct_index_out : _correct_index_in)
						{
							case NewLineCorrectIndex.None:
							case NewLineCorrectIndex.Undefined:
							default:
								break;
							case NewLineCorrectIndex.DeleteCR:
							case NewLineCorrectIndex.LF:
								text = text.Correct(CorrectDeleteCR); break;
							case NewLineCorrectIndex.AddCR:
								text = text.Correct(CorrectAddCR); break;
							case NewLineCorrectIndex.CRLF:
								text = text.Correct(CorrectCRLF); break;
						}
					}
				}
				if (selection.IsValid) { selection = s2; }
			}
			private void Correct(bool forOut, ref string text, ref IndexRange selection)
			{
				// A null text keeps the current text, so there is no length to take.
				var s2 = selection.IsValid ? selection : IndexRange.FromLength(text == null ? 0 : text.Length);
				if (CorrectSelection(forOut, text, ref s2))
				{
					if (text != null) { CorrectText(forOut ? _correct_index_out : _correct_index_in, ref text, true); }
				}
				if (selection.IsValid) { selection = s2; }
			}
			/// <summary>
			/// nonCheck forces the CRLF normalization; otherwise that normalization is skipped
			/// unless ContainNCRLF returns true.
			/// </summary>
			private static void CorrectText(NewLineCorrectIndex index, ref string text, bool nonCheck = false)
			{
				switch (index)
				{
					case NewLineCorrectIndex.None:
					case NewLineCorrectIndex.Undefined:
					default:
						break;
					case NewLineCorrectIndex.DeleteCR:
					case NewLineCorrectIndex.LF:
						text = text.Replace("\r", "");
						break;
					case NewLineCorrectIndex.AddCR:
						text = text.Replace("\n", "\r\n");
						break;
					case NewLineCorrectIndex.CRLF:
						if (nonCheck || ContainNCRLF(text))
						{
							text = text.ToBuilder().Replace("\r", "").Replace("\n", "\r\n").ReturnString();
						}
						break;
				}
			}
			/// <summary>
			/// Shifts a selection between the base's indexing and this editor's, and reports
			/// whether conversion is needed. text defaults to the base text for outgoing and to
			/// this editor's text for incoming. When stripping '\r', the start drops by the '\r'
			/// before it and the length by the '\r' inside it: "b" at start 3, length 1 in "a\r\nb"
			/// becomes start 2, length 1.
			/// </summary>
			private bool CorrectSelection(bool forOut, string text, ref IndexRange selection)
			{
				switch (forOut ? _correct_index_out : _correct_index_in)
				{
					case NewLineCorrectIndex.DeleteCR:
					case NewLineCorrectIndex.LF:
						text = text ?? (forOut ? Base.CoreImplGetText() : this.Text);
						var start1 = -Count('\r', text, IndexRange.FromLength(selection.Start));
						var length1 = -Count('\r', text, selection);
						// With no shift the selection stays as it is, but a '\r' counted after it
						// still means the text needs converting.
						if (start1 == 0 && length1 == 0) { return (Count('\r', text, selection.After(IndexRange.FromLength(selection.Next))) != 0); }
						selection = new IndexRange(selection.Start + start1, selection.Length + length1);
						return true;
					case NewLineCorrectIndex.AddCR:
						text = text ?? (forOut ? Base.CoreImplGetText() : this.Text);
						// Adding '\r' moves the start up by each '\n' before it and the length by
						// each '\n' inside: "b" at 2 in "a\nb" moves to 3.
						var start2 = Count('\n', text, IndexRange.FromLength(selection.Start));
						var length2 = Count('\n', text, selection);
						if (start2 == 0 && length2 == 0) { return (Count('\r', text, selection.After(IndexRange.FromLength(selection.Next))) != 0); }
						selection = new IndexRange(selection.Start + start2, selection.Length + length2);
						return true;
					case NewLineCorrectIndex.CRLF:
						text = text ?? (forOut ? Base.CoreImplGetText() : this.Text);
						if (ContainNCRLF(text))
						{
							// A net shift: each stripped '\r' subtracts one and each '\n' that
							// gains a '\r' adds one.
							var start3 = -Count('\r', text, IndexRange.FromLength(selection.Start)) + Count('\n', text, IndexRange.FromLength(selection.Start));
							var length3 = -Count('\r', text, selection) + Count('\n', text, selection);
							selection = new IndexRange(selection.Start + start3, selection.Length + length3);
							return true;
						}
						return false;
					case NewLineCorrectIndex.None:
					default:
						return false;
				}
			}
			/// <summary>
			/// Adjusts the base length by the same counts used for selections, taken over the whole
			/// base text, so TextLength matches Text: "a\r\nb" (length 4) read with '\r' stripped
			/// gives 3.
			/// </summary>
			private void CorrectLengthOut(ref int length)
			{
				switch (_correct_index_out)
				{
					case NewLineCorrectIndex.DeleteCR:
					case NewLineCorrectIndex.LF:
						{
							var text = Base.CoreImplGetText();
							length += -Count('\r', text, IndexRange.FromLength(text.Length));
						}
						return;
					case NewLineCorrectIndex.AddCR:
						{
							var text = Base.CoreImplGetText();
							length += Count('\n', text, IndexRange.FromLength(text.Length));
						}
						return;
					case NewLineCorrectIndex.CRLF:
						{
							var text = Base.CoreImplGetText();
							length += (-Count('\r', text, IndexRange.FromLength(text.Length)) + Count('\n', text, IndexRange.FromLength(text.Length)));
						}
						return;
					case NewLineCorrectIndex.None:
					default:
						return;
				}
			}
			/// <summary>
			/// Counts c in the half-open range from Start to Next; the range must lie within text
			/// or the string indexer throws.
			/// </summary>
			private static int Count(char c, string text, IndexRange range)
			{
				var c2 = 0;
				for (int i = range.Start; i < range.Next; i++)
				{
					if (text[i] == c) { c2++; }
				}
				return c2;
			}
			private static bool ContainNCRLF(string text)
			{
				for (int i = 0; i < text.Length; i++)
				{
					// A '\r' that ends the text or is not followed by '\n' makes the result true.
					if (text[i] == '\r')
					{
						i++;
						if (i >= text.Length) { return true; }
						if (text[i] != '\n') { return true; }
					}
					if (text[i] == '\n') { return true; }
				}
				return false;
			}
		}
	}
}
