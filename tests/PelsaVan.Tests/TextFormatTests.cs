/*
 * Covers the number formats and text helpers in PelsaVan.Text. Preset and custom formats have to
 * print set patterns and parse their own output back exactly. An editable copy must leave its
 * preset unchanged. The tests also cover text alignment, spreadsheet column labels, natural string
 * comparison and pooled string builders. Every test builds its own formats, apart from the shared
 * pool of builders.
 */
using System;
using PelsaVan.Text;
using Xunit;

namespace PelsaVan.Tests
{
    public class TextFormatTests
    {
        [Fact]
        public void PresetsFormatAndParseBack()
        {
            Assert.Equal("1.5", NumberFormats.DefaultFloat.ToString(1.5));
            // DefaultFloat keeps six decimals for 1/3 and prints NaN as the text "NaN".
            Assert.Equal("0.333333", NumberFormats.DefaultFloat.ToString(1.0 / 3));
            Assert.Equal("3.14159", NumberFormats.Real(5).ToString(Math.PI));
            // The exponent is written with three digits, as in E-004.
            Assert.Equal("1.23E-004", NumberFormats.Exponent(2).ToString(0.000123));
            // DefaultLong prints in hexadecimal: 255 gives FF.
            Assert.Equal("FF", NumberFormats.DefaultLong.ToString(255));
            Assert.Equal("NaN", NumberFormats.DefaultFloat.ToString(double.NaN));

            foreach (var format in new[] { NumberFormats.DefaultFloat, NumberFormats.DefaultDouble, NumberFormats.Real(5) })
            {
                // -12.75 is exact in binary, so each format has to return it unchanged.
                Assert.True(format.TryParse(format.ToString(-12.75), out double value));
                Assert.Equal(-12.75, value);
            }
            Assert.True(NumberFormats.Hex(8).TryParse(NumberFormats.Hex(8).ToString(0xABCL), out long hex));
            Assert.Equal(0xABCL, hex);
            Assert.False(NumberFormats.DefaultInt.TryParse("x1", out long _));
        }

        [Fact]
        public void SpatialRealCropsZerosAndKeepsItsSign()
        {
            var format = NumberFormats.Real(DecimalPoint.PRE8, DecimalPoint.CROP, TextAlignment.LEFT, "-");
            Assert.Equal("-0.125", format.ToString(-0.125));
            Assert.Equal("2", format.ToString(2.0));
            // Trailing zeros are cropped, so 2.0 prints as "2", while 1/3 keeps all eight
            // decimals.
            Assert.Equal("0.33333333", format.ToString(1.0 / 3));
        }

        [Fact]
        public void EditableCopyLeavesThePresetAlone()
        {
            // TextWriters のように幅、桁、省略を指定した指数表記
            var format = NumberFormats.DefaultDouble.ToEditableCopy();
            format.SetLength(12);
            format.SetStyle(format.Style | ExtendedNumberStyles.NearZeroEsuObmit | ExtendedNumberStyles.RadixFormatEmpty);
            format.EditableFormat.SetDigits(4);
            format.EditableFormat.NaNSymbol = "-";

            // Four digits in exponent form padded to 12 characters give " 1.2345E+003". The value
            // 1.0 is printed as "1", and NaN as the chosen "-".
            Assert.Equal(" 1.2345E+003", format.ToString(1234.5));
            Assert.Equal("           1", format.ToString(1.0));
            Assert.Equal("           -", format.ToString(double.NaN));
            // The preset still prints 16 decimals, so the changes above touched only the copy.
            Assert.Equal("1.0000000000000000E+000", NumberFormats.DefaultDouble.ToString(1.0));
            Assert.True(NumberFormats.DefaultDouble.TryParse(NumberFormats.DefaultDouble.ToString(0.1 + 0.2), out double sum));
            Assert.Equal(0.1 + 0.2, sum);
        }

        [Theory]
        [InlineData(TextAlignment.Right, "  1.5")]
        [InlineData(TextAlignment.Left, "1.5  ")]
        [InlineData(TextAlignment.CenterMiddle, " 1.5 ")]
        public void AlignmentPadsToTheLength(TextAlignment alignment, string expected)
        {
            var format = NumberFormats.Real(1, 5, alignment);
            Assert.Equal(expected, format.ToString(1.5));
            // A number longer than the width of 5 is printed in full, not cut. AlignText, by
            // contrast, cuts "abcdef" to 2 characters plus the "*" mark.
            Assert.Equal("12345.0", format.ToString(12345.0));
            Assert.Equal("ab*", alignment.AlignText("abcdef", 3, "*"));
        }

        [Fact]
        public void AlignmentSplitsIntoHorizontalAndVertical()
        {
            Assert.Equal(TextAlignment.Far, TextAlignment.BottomRight.Horizontal());
            Assert.Equal(TextAlignment.Bottom, TextAlignment.BottomRight.Vertical());
            Assert.Equal(TextAlignment.Middle, TextAlignment.CenterMiddle.Vertical());
            // The vertical part is replaced by BaseLine, while Right stays as the horizontal part.
            Assert.Equal(TextAlignment.Right | TextAlignment.BaseLine, TextAlignment.RightTop.Vertical(TextAlignment.BaseLine));
        }

        [Theory]
        [InlineData(0, "A")]
        [InlineData(25, "Z")]
        [InlineData(26, "AA")]
        [InlineData(51, "AZ")]
        [InlineData(702, "AAA")]
        public void ExcelColumnLabels(int index, string label)
        {
            // The labels count in base 26 with no zero digit. 0 to 25 take one letter and the next
            // 676 take two, so 702 = 26 + 676 is the first three-letter label, AAA.
            Assert.Equal(label, index.ToExcelColumnLabel());
        }

        [Fact]
        public void CatchedAndValidTexts()
        {
            // The two characters of "[]" wrap the text.
            Assert.Equal("[title]", NumberFormatOptions.ToCatched("title", "[]"));
            Assert.Equal("a b", NumberFormatOptions.ToStringValid(true, new[] { "a", "b" }));
            Assert.Equal("(invalid)", NumberFormatOptions.ToStringValid(false, null));
        }

        [Fact]
        public void PhraseComparerOrdersNumbersByValue()
        {
            var comparer = ValueComparers.DefaultStringComparer;
            Assert.True(comparer.Compare("item2", "item10") < 0);
            // Runs of digits are compared by value, yet "a02" and "a2" stay unequal. Letters
            // decide before numbers, so "b" sorts after "a10".
            Assert.True(comparer.Compare("b", "a10") > 0);
            Assert.False(comparer.Equals("a02", "a2"));

            var names = new StringPhraseComparer(StringCompareOptions.DefaultAlgolism);
            // Full-width letters and spaces, half-width katakana and the circled digit must all
            // equal their plain forms.
            Assert.True(names.Equals("Ａｂｃ　ﾃﾞｰﾀ①", "abcでーた1"));
            // Equal strings have to share a hash code, so the hash ignores case just as Equals
            // does.
            Assert.Equal(names.GetHashCode("ABC"), names.GetHashCode("abc"));
            // The parenthesized "(kg)" and all white space are removed.
            Assert.Equal("Namex", new StringPhraseComparer(StringCompareOptions.SkipParenthesized | StringCompareOptions.SkipWhiteSpaceCodePoints).Normalize("Name (kg) x"));
        }

        [Fact]
        public void PooledBuildersNestAndComeBackEmpty()
        {
            var outer = StaticStringBuilder.Take().Append("a");
            var inner = StaticStringBuilder.Take().Append("b");
            // A second builder taken while the first is still open is separate, so their texts do
            // not mix.
            Assert.Equal("b", inner.ReturnString());
            Assert.Equal("ab", outer.Append("b").ReturnString());
            // ReturnString gives back the builder, and the next Take starts empty.
            Assert.Equal(0, StaticStringBuilder.Take().Length);
            Assert.Equal("xy", "x".ToBuilder().Append("y").ReturnString());
        }
    }
}
