/*
 * An editor composite that rewrites text changes so each changed range keeps the line count it had
 * before the edit. When KeepLine is on, CheckValuesImpl hands the change to Correct with
 * CorrectText as the per-range callback. CorrectText drops surplus lines or pads missing ones with
 * NewLine, at the end of the range when CorrectAfter is set and at the start otherwise. The
 * selection is then moved onto the last corrected range, and both switches default to true.
 */
namespace PelsaVan.Windows.Forms
{
    // 必要なReference
    // System.Windows.Forms
    using PelsaVan.Text;
    using System;
    using System.Linq;

    /// <summary>
    /// 変更量を調整して行を保持
    /// </summary>
    public class TextLineKeeper : TextEditor.Composite
    {
        /// <summary>
        /// 構築処理
        /// </summary>
        /// <param name="editor">対象テキスト</param>
        public TextLineKeeper(TextEditor editor)
            : base(editor)
        {
            CorrectAfter = true;
            KeepLine = true;
        }
        /// <summary>
        /// 後方補正
        /// </summary>
        public bool CorrectAfter
        {
            get;
            set;
        }
        /// <summary>
        /// 行保持
        /// </summary>
        public bool KeepLine
        {
            get;
            set;
        }

        /// <summary>
        /// 子で個別オーバーライド用
        /// </summary>
        protected override void CheckValuesImpl(ref StringChangedRanges changedText, ref IndexRange selection)
        {
            if (changedText == null)
                return;
            if (!KeepLine)
                return;
            var validater = changedText.Correct(CorrectText);
            // Only when Correct returns a different instance are the selection and the change
            // replaced.
            if (object.ReferenceEquals(validater, changedText))
                return;
            CorrectSelection(validater, ref selection);
            changedText = validater;
        }
        private string CorrectText(StringChangedRanges.ChangedRange changed)
        {
            try
            {
                // dif > 0 means the edit added lines and dif < 0 that it removed them; an equal
                // count falls through to the final null.
                var dif = changed.LinesInResult - changed.LinesInOrigin;
                if (dif > 0)
                {
                    var text = changed.TextInResult;
                    if (CorrectAfter)
                    {
                        // Backward trim example: one original line and result "a\r\nb" give dif 1;
                        // the scan stops on the '\n' at index 2, the step back and the '\r' loop
                        // leave i at 0, and "a" is kept.
                        var i = text.Length;
                        do
                        {
                            i--;
                            if (text[i] == '\n')
                                dif--;
                        } while (dif > 0);
                        i--;
                        for (; 0 <= i && text[i] == '\r'; i--)
                            ;
                        text = text.Substring(0, i + 1);
                    }
                    else
                    {
                        // Forward example: "a\nb" with dif 1 stops with i = 2, just past the '\n',
                        // so "b" is kept.
                        var i = 0;
                        do
                        {
                            if (text[i] == '\n')
                                dif--;
                            i++;
                        } while (dif > 0);
                        // Forward mode drops leading lines instead; if the counted breaks reach
                        // the end, null is returned. i is already past the last dropped '\n'.
                        if (i == text.Length)
                            return null;
                        text = text.Substring(i);
                    }
                    return text;
                }
                else if (dif < 0)
                {
                    // Missing lines are made up with NewLine: three original lines against one
                    // result line give dif -2 and two copies, placed after the result text when
                    // CorrectAfter is set, else before it.
                    var text = StringExtensions.ToSingleString(Enumerable.Repeat(NewLine, -dif));
                    if (CorrectAfter)
                        text = changed.TextInResult + text;
                    else
                        text += changed.TextInResult;
                    return text;
                }
            }
            catch (Exception ex)
            {
                // Running past either end of the text, when it holds fewer breaks than dif, throws
                // and is reported here; the method then returns null.
                Checker.Inform(ex, null);
            }
            return null;
        }
        /// <summary>
        /// 選択範囲を補正
        /// </summary>
        /// <param name="changed">変更</param>
        /// <param name="selection">選択範囲</param>
        protected void CorrectSelection(StringChangedRanges changed, ref IndexRange selection)
        {
            // Only the last changed range sets the selection; with no ranges the selection stays
            // as it was.
            var last = changed.Ranges.LastOrDefault();
            if (last == null)
                return;
            // A single-line original range takes the result range as the selection; otherwise the
            // result range is widened to whole lines of the changed text.
            if (last.LinesInOrigin == 1)
            {
                selection = last.InResult;
                return;
            }
            selection = last.InResult.ExpandToLines(((StringSource)changed).Text);
        }
    }
}
