/*
 * Checks the text search-and-replace library. The Search and Edit helpers build search and edit
 * arguments from a pattern and option flags. These are applied either through the string Replace
 * extensions or through StringSource.ReplaceOrigin and ChangeOrigin. The change records are then
 * checked for their positions in both the origin and the result. Further tests cover where a
 * search lands relative to a selection, tag expansion in replacements, line-count keeping, merging
 * of successive edits with Combine, rewriting ranges with Correct, and the IndexRange helpers.
 */
using System.Linq;
using PelsaVan.Text;
using Xunit;

namespace PelsaVan.Tests
{
    public class TextSearchTests
    {
        /// <summary>
        /// Minimal holder for an int value, passed to NumberTagSeries so the test can read
        /// afterwards how far the number series advanced.
        /// </summary>
        private sealed class Counter : IIOValue<int>
        {
            public int Value { get; set; }
        }

        /// <summary>
        /// Builds search arguments with no options unless told otherwise, so each test names only
        /// the flags it exercises.
        /// </summary>
        private static StringSearchArgs Search(string pattern, StringSearchOptions option = StringSearchOptions.None) =>
            StringSearchArgs.FromPattern(pattern, option);

        private static StringEditArgs Edit(string pattern, StringEditOptions option = StringEditOptions.None) =>
            StringEditArgs.FromPattern(pattern, option);

        [Fact]
        public void ReplaceAllReportsEachChangedRange()
        {
            // Without UseRegex the dot is literal, so "axb" at index 4 does not match, while the
            // copies at 0 and 8 do, each 3 long. In the result each "XY" is one character shorter,
            // so the second range moves from 8 to 7.
            var changed = StringSource.FromOrigin("a.b axb a.b").ReplaceOrigin(Search("a.b"), Edit("XY"), default(IndexRange));
            Assert.Equal("XY axb XY", changed.Text);
            Assert.Equal("a.b axb a.b", changed.Origin);
            Assert.Equal(new[] { new IndexRange(0, 3), new IndexRange(8, 3) }, changed.Ranges.Select(r => r.InOrigin));
            Assert.Equal(new[] { new IndexRange(0, 2), new IndexRange(7, 2) }, changed.Ranges.Select(r => r.InResult));
            Assert.Equal("XY", changed.Ranges[1].TextInResult);

            // With UseRegex the dot matches any character, so the middle "axb" is replaced as
            // well.
            Assert.Equal("X X X", "a.b axb a.b".Replace(Search("a.b", StringSearchOptions.UseRegex), Edit("X")));
            // A search with no match gives an empty Ranges list and leaves the text unchanged.
            Assert.Empty(StringSource.FromOrigin("abc").ReplaceOrigin(Search("z"), Edit("y"), default(IndexRange)).Ranges);
        }

        [Fact]
        public void CaseWordAndWhitespaceOptions()
        {
            // By default the search is case sensitive and also matches inside words, so "catalog"
            // becomes "xalog" and "Cat" is left alone.
            Assert.Equal("x Cat xalog", "cat Cat catalog".Replace(Search("cat"), Edit("x")));
            Assert.Equal("x x xalog", "cat Cat catalog".Replace(Search("cat", StringSearchOptions.IgnoreCase), Edit("x")));
            // AsWord restricts matches to whole words and stays case sensitive, so only the first
            // "cat" is replaced.
            Assert.Equal("x Cat catalog", "cat Cat catalog".Replace(Search("cat", StringSearchOptions.AsWord), Edit("x")));
            // IgnorePatternWhitespace drops the space in "a b", both with and without UseRegex, so
            // "ab" is found.
            Assert.Equal("x", "ab".Replace(Search("a b", StringSearchOptions.UseRegex | StringSearchOptions.IgnorePatternWhitespace), Edit("x")));
            Assert.Equal("x", "ab".Replace(Search("a b", StringSearchOptions.IgnorePatternWhitespace), Edit("x")));

            // Without UseRegex "a(b" is plain text and valid. As a regex the unclosed group makes
            // it invalid, and an empty pattern is invalid either way.
            Assert.True(Search("a(b", StringSearchOptions.None).IsValid);
            Assert.False(Search("a(b", StringSearchOptions.UseRegex).IsValid);
            Assert.False(Search("", StringSearchOptions.None).IsValid);
            // BackwardSearch is read as right-to-left and therefore as not forward.
            Assert.True((StringSearchOptions.BackwardSearch).RightToLeft());
            Assert.False((StringSearchOptions.BackwardSearch).Forward());
        }

        [Fact]
        public void SearchInSelectionAndInLines()
        {
            // The range is the whole input: ^ and $ meet its edges.
            Assert.Equal("ab Xd ef", "ab cd ef".Replace(Search("^c", StringSearchOptions.UseRegex), Edit("X"), new IndexRange(3, 2)));
            // With EachLine, ^ matches at the start of every line, after "\n" as well as after
            // "\r\n". Without it (next line) only the start of the input matches.
            Assert.Equal("-a\n-b\r\n-c", "a\nb\r\nc".Replace(Search("^", StringSearchOptions.UseRegex | StringSearchOptions.EachLine), Edit("-")));
            Assert.Equal("-a\nb\r\nc", "a\nb\r\nc".Replace(Search("^", StringSearchOptions.UseRegex), Edit("-")));

            // Cut the head of each selected line, as the line macros do.
            var lines = Search(@"^((.)(.+?)|(.)|)$", StringSearchOptions.DotMatchNewLine | StringSearchOptions.FromLineToLine);
            // Offsets: "abc" 0-2, "de" 4-5, the empty line at 7, "f" at 8, "zz" 10-11, total
            // length 12.
            var text = "abc\nde\n\nf\nzz";
            // CoreString ignores the selection and resolves to the whole text, 0 to 12.
            var range = StringSearchPlaces.CoreString.ResolveRange(text, new IndexRange(1, 3), null);
            Assert.Equal(IndexRange.FromLength(text.Length), range);
            // With Limited, the selection 1..8 is widened to whole lines. It starts at line start
            // 0 and ends after "f" at 8, giving (0, 9), so "zz" stays outside.
            range = (StringSearchPlaces.CoreString | StringSearchPlaces.Limited).ResolveRange(text, new IndexRange(1, 8), null);
            Assert.Equal(new IndexRange(0, 9), range);
            // \3 keeps all but the first character: "abc" becomes "bc", "de" becomes "e", "f"
            // becomes empty (group 3 is unmatched), and "zz" outside the range is untouched.
            Assert.Equal("bc\ne\n\n\nzz", text.Replace(lines, Edit(@"\3", StringEditOptions.ReplaceOnce), range));
            // \2\4 keeps just the first character, or the single character of a one-character
            // line, giving "a", "d", "", "f".
            Assert.Equal("a\nd\n\nf\nzz", text.Replace(lines, Edit(@"\2\4", StringEditOptions.ReplaceOnce), range));
        }

        [Fact]
        public void PlacesFindTheMatchAroundTheSelection()
        {
            // "ab" occurs at 0, 3 and 6.
            var text = "ab ab ab";
            var search = Search("ab");
            // A selection that already covers a match is kept by CurrentOrAfter, while
            // CurrentOrAfterSkip moves on to the next match at 6. From the last match there is no
            // next one, so the result is Invalid.
            Assert.Equal(new IndexRange(3, 2), StringSearchPlaces.CurrentOrAfter.ResolveRange(text, new IndexRange(3, 2), search));
            Assert.Equal(new IndexRange(6, 2), StringSearchPlaces.CurrentOrAfterSkip.ResolveRange(text, new IndexRange(3, 2), search));
            Assert.Equal(IndexRange.Invalid, StringSearchPlaces.CurrentOrAfterSkip.ResolveRange(text, new IndexRange(6, 2), search));
            // An empty caret at 2 resolves to the next match, at 3.
            Assert.Equal(new IndexRange(3, 2), StringSearchPlaces.CurrentOrAfter.ResolveRange(text, IndexRange.FromStartEmpty(2), search));
            var back = Search("ab", StringSearchOptions.BackwardSearch);
            // With BackwardSearch, skipping from (3,2) goes back to the previous match at 0, while
            // the non-skipping place keeps the current one.
            Assert.Equal(new IndexRange(0, 2), StringSearchPlaces.CurrentOrAfterSkip.ResolveRange(text, new IndexRange(3, 2), back));
            Assert.Equal(new IndexRange(3, 2), StringSearchPlaces.CurrentOrAfter.ResolveRange(text, new IndexRange(3, 2), back));

            Assert.Equal(new IndexRange(1, 2), StringSearchPlaces.Current.ResolveRange(text, new IndexRange(1, 2), null));
            // Current returns the selection as given, but an Invalid selection resolves to the
            // whole text of 8 characters.
            Assert.Equal(IndexRange.FromLength(8), StringSearchPlaces.Current.ResolveRange(text, IndexRange.Invalid, null));
            // In "ab\ncdef" the line "cdef" spans 3..6, and a selection at 5 inside it resolves to
            // that whole line, (3, 4).
            Assert.Equal(new IndexRange(3, 4), StringSearchPlaces.BeginCurretLineEmptyChar.ResolveRange("ab\ncdef", new IndexRange(5, 1), null));
        }

        [Fact]
        public void ReplacementTagsExpand()
        {
            var words = Search(@"(\w)(\w+)", StringSearchOptions.UseRegex);
            // Without UseMatchTag the edit text is inserted literally, backslashes included.
            Assert.Equal(@"\2-\1 \2-\1", "ab cd".Replace(words, Edit(@"\2-\1")));
            // With UseMatchTag, \2 and \1 take the groups: "ab" gives "b-a".
            Assert.Equal("b-a d-c", "ab cd".Replace(words, Edit(@"\2-\1", StringEditOptions.UseMatchTag)));
            // With UseCaseTag, a U or L right after a tag upper- or lower-cases that group. For
            // "Ab": \2U gives "B", then ":", then \1L gives "a".
            Assert.Equal("B:a D:c", "Ab Cd".Replace(words, Edit(@"\2U:\1L", StringEditOptions.UseMatchTag | StringEditOptions.UseCaseTag)));
            // Without UseCaseTag the U stays as plain text after the group.
            Assert.Equal("bU", "ab".Replace(words, Edit(@"\2U", StringEditOptions.UseMatchTag)));
            // UseRegexTag expands \t, \n and \\ into tab, newline and a single backslash.
            Assert.Equal("a\tb\nc\\", "x".Replace(Search("x"), Edit(@"a\tb\nc\\", StringEditOptions.UseRegexTag)));

            // Numbers: the default counts the replacements from the tag's number.
            var each = Search(@"^(.*)$", StringSearchOptions.FromLineToLine);
            // "\@@" numbers the replacements from 1, and "\@5" (next line) numbers them from 5.
            Assert.Equal("1 a\n2 b", "a\nb".Replace(each, Edit(@"\@@ \1", StringEditOptions.UseNumberTag | StringEditOptions.UseMatchTag)));
            Assert.Equal("5 a\n6 b", "a\nb".Replace(each, Edit(@"\@5 \1", StringEditOptions.UseNumberTag | StringEditOptions.UseMatchTag)));
            var counter = new Counter { Value = 10 };
            var edit = Edit(@"\@@@\1", StringEditOptions.UseNumberTag | StringEditOptions.ReplaceOnce);
            edit.NumberTagFunction = StringEditArgs.NumberTagSeries(counter, (i, line, num) => i * 100 + line, 2);
            Assert.Equal("1000a\n1201b", "a\nb".Replace(each, edit));
            // After two replacements the counter holds 10 + 2*2 = 14.
            Assert.Equal(14, counter.Value);

            // Text tags get the tag number and the line; the source tells the line inside the range.
            var tagged = StringEditArgs.FromPattern(@"\#1\1", StringEditOptions.UseTextTag | StringEditOptions.UseMatchTag,
                StringEditArgs.TextTag((index, line) => index + ":" + line + ">"));
            // The range (2,3) covers "b\nc". The tag gets index 1 from "\#1", and the lines are
            // counted 1 and 2 inside the range, while "x" outside it is left alone.
            Assert.Equal("x\n1:1>b\n1:2>c", "x\nb\nc".Replace(each, tagged, new IndexRange(2, 3)));
            var paste = Edit(@"\#0\1", StringEditOptions.ReplaceOnce | StringEditOptions.FromLineToLine);
            var clip = new[] { "P", "Q" };
            // The function picks a clip entry by the line of the match inside the limited range,
            // modulo the number of entries.
            paste.TextTagFunction = (source, g, i) => clip[source.LineInLimitedRange(source.InnerRangeInLimited.Start) % clip.Length];
            Assert.Equal("x\nPb\nQc\nPd", "x\nb\nc\nd".Replace(Search(@"^((.+?)|)$", StringSearchOptions.FromLineToLine), paste, new IndexRange(2, 5)));
        }

        [Fact]
        public void KeepSameNumberOfLinesPadsOrJoins()
        {
            var keep = StringEditOptions.KeepSameNumberOfLines | StringEditOptions.UseRegexTag;
            // Deleting "y\r\n" would drop a line, so KeepSameNumberOfLines pads it with an empty
            // line and the text keeps three lines.
            Assert.Equal("x\r\n\r\nz", "x\r\ny\r\nz".Replace(Search("y\r\n", StringSearchOptions.None), Edit("", keep)));
            // Three lines replacing two: the surplus line break is dropped, joining "2" and "3".
            Assert.Equal("1\n23", "a\nb".Replace(Search("a\nb"), Edit(@"1\n2\n3", keep)));
        }

        [Fact]
        public void ChangeRangesFollowEdits()
        {
            // The diff puts an ambiguous insertion at the caret.
            var typed = StringSource.FromOrigin("aa").ChangeOrigin("aaa", 1);
            // With the caret at 1 the inserted "a" is taken as the text before the caret, so it
            // sits at 0. With the caret at 3 (next line) it sits at 2.
            Assert.Equal(new IndexRange(0, 0), typed.Ranges.Single().InOrigin);
            Assert.Equal(new IndexRange(0, 1), typed.Ranges.Single().InResult);
            Assert.Equal(new IndexRange(2, 1), StringSource.FromOrigin("aa").ChangeOrigin("aaa", 3).Ranges.Single().InResult);
            // The common head "ab" and tail "de" are left out, so only "c" at (2,1) changed, into
            // "XY".
            var edited = StringSource.FromOrigin("abcde").ChangeOrigin("abXYde", 0).Ranges.Single();
            Assert.Equal(new IndexRange(2, 1), edited.InOrigin);
            Assert.Equal("XY", edited.TextInResult);
            // Identical texts give no change ranges.
            Assert.Empty(StringSource.FromOrigin("same").ChangeOrigin("same", 2).Ranges);

            // Typing "a" then "b" merges into one insertion; two backspaces into one deletion.
            var first = StringSource.FromOrigin("12345").ChangeOrigin("12a345", 3);
            // The second change is made on the first change's result. Combine maps it back onto
            // the first change's origin, so the two insertions at 2 and 3 become one insertion of
            // "ab" at origin index 2.
            var both = first.Combine(StringSource.FromOrigin(first.Text).ChangeOrigin("12ab345", 4));
            Assert.Equal("12345", both.Origin);
            Assert.Equal(new IndexRange(2, 0), both.Ranges.Single().InOrigin);
            Assert.Equal("ab", both.Ranges.Single().TextInResult);
            // Deleting "4" at index 3 and then "3" at index 2 merges into one deletion of "34",
            // (2,2) in the origin and empty at 2 in the result.
            var del = StringSource.FromOrigin("12345").ReplaceOrigin(new IndexRange(3, 1), "");
            var del2 = del.Combine(StringSource.FromOrigin(del.Text).ReplaceOrigin(new IndexRange(2, 1), ""));
            Assert.Equal("125", del2.Text);
            Assert.Equal(new IndexRange(2, 2), del2.Ranges.Single().InOrigin);
            Assert.Equal(new IndexRange(2, 0), del2.Ranges.Single().InResult);
            // Apart edits stay apart.
            var apart = StringSource.FromOrigin("abcdef").ReplaceOrigin(new IndexRange(0, 1), "XX");
            // In "XXbcdef" the "d" is at 4, which is 3 in the origin. It does not touch the first
            // change, so two ranges remain.
            apart = apart.Combine(StringSource.FromOrigin(apart.Text).ReplaceOrigin(new IndexRange(4, 1), ""));
            Assert.Equal("XXbcef", apart.Text);
            Assert.Equal(new[] { new IndexRange(0, 1), new IndexRange(3, 1) }, apart.Ranges.Select(r => r.InOrigin));
            Assert.Equal(new[] { new IndexRange(0, 2), new IndexRange(4, 0) }, apart.Ranges.Select(r => r.InResult));
        }

        [Fact]
        public void CorrectRewritesRangesAndCountsLines()
        {
            // Each one-line match becomes a two-line "x\r\ny", which is what the line counts
            // report.
            var changed = StringSource.FromOrigin("a\nb\nc").ReplaceOrigin(Search("b|c", StringSearchOptions.UseRegex), Edit("x\r\ny"), default(IndexRange));
            Assert.Equal(1, changed.Ranges[0].LinesInOrigin);
            Assert.Equal(2, changed.Ranges[0].LinesInResult);
            // Correct returns the same instance when the function yields null for every range.
            Assert.Same(changed, changed.Correct(r => null));
            // Correct swaps each result text for "x\ny", 3 long, and shifts the later range. The
            // result ranges become 2..4 and 6..8, while the origin and its ranges stay put.
            var lf = changed.Correct(r => r.TextInResult.Replace("\r", ""));
            Assert.Equal("a\nx\ny\nx\ny", lf.Text);
            Assert.Equal("a\nb\nc", lf.Origin);
            Assert.Equal(new[] { new IndexRange(2, 3), new IndexRange(6, 3) }, lf.Ranges.Select(r => r.InResult));
            Assert.Equal(new IndexRange(4, 1), lf.Ranges[1].InOrigin);

            // In "a\nbcd\ne" the offset 3 lies in "bcd" at 2..4, so the range widens to that line
            // without its line break.
            Assert.Equal(new IndexRange(2, 3), new IndexRange(3, 1).ExpandToLines("a\nbcd\ne"));
            // A range that ends right after a line break is not carried into the next line.
            Assert.Equal(new IndexRange(0, 1), new IndexRange(0, 2).ExpandToLines("a\nbcd"));
            // With clamping, (4,9) is cut to the one character left in a length of 5. Without
            // clamping the result is Invalid.
            Assert.Equal(new IndexRange(4, 1), new IndexRange(4, 9).In(IndexRange.FromLength(5), true));
            Assert.Equal(IndexRange.Invalid, new IndexRange(4, 9).In(IndexRange.FromLength(5), false));
            Assert.NotEqual(default(IndexRange), IndexRange.Invalid);
            Assert.Equal("aXc", "abc".Replace(new IndexRange(1, 1), "X"));
        }
    }
}
