/*
 * Checks the drawing helpers by value and by pixel: colour arithmetic (HSV, CMY, blending,
 * contrast), a buffer-backed bitmap builder, font and pen snapshots, a serializable text style,
 * aligned and rotated text and images, star polygons and small rectangle and point helpers. Drawn
 * results are checked through two local helpers. White renders into a fresh white bitmap, and
 * Inked returns the box around every non-white pixel, so layout claims become rectangle
 * comparisons. One test changes the shared DrawingItems.DefaultColor and restores it in a finally
 * block, so other tests keep seeing the old value.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using PelsaVan.Drawing;
using PelsaVan.Text;
using Xunit;

namespace PelsaVan.Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// Compares only R, G and B, so a difference in alpha does not fail the assertion.
        /// </summary>
        static void AssertRgb(int r, int g, int b, Color c) => Assert.Equal((r, g, b), (c.R, c.G, c.B));

        /// <summary>
        /// Scans every pixel with GetPixel and grows a box around each pixel that is not opaque
        /// white. Right and bottom are kept inclusive and widened by one, so a single inked pixel
        /// at (3,4) gives the rectangle (3,4,1,1).
        /// </summary>
        static Rectangle Inked(Bitmap bmp)
        {
            // r at -1 means no ink has been found yet; it stays negative only when every pixel is
            // white.
            int l = int.MaxValue, t = int.MaxValue, r = -1, btm = -1;
            for (var y = 0; y < bmp.Height; y++)
                for (var x = 0; x < bmp.Width; x++)
                    if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                    {
                        l = Math.Min(l, x); t = Math.Min(t, y); r = Math.Max(r, x); btm = Math.Max(btm, y);
                    }
            // A blank bitmap gives Rectangle.Empty rather than a box built from the MaxValue
            // seeds.
            return r < 0 ? Rectangle.Empty : Rectangle.FromLTRB(l, t, r + 1, btm + 1);
        }

        /// <summary>
        /// The caller must dispose the returned bitmap. The Graphics is disposed before returning,
        /// so all drawing is in the bitmap first.
        /// </summary>
        static Bitmap White(int w, int h, Action<Graphics> draw)
        {
            var bmp = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bmp))
            {
                // Clearing first makes white the background that Inked skips.
                g.Clear(Color.White);
                draw(g);
            }
            return bmp;
        }

        [Fact]
        public void HueShiftTurnsRedIntoGreen()
        {
            // Hue spans 0 to 255 here, so adding 85 moves red about a third of the way round, to
            // green. The test expects 254, not 255, in the green channel.
            AssertRgb(0, 254, 0, Color.Red.AddHsv(85));
        }

        [Fact]
        public void HsvRoundTripsAndGreyKeepsTheGivenHue()
        {
            int h = 0, s, v;
            // h is passed by ref because a grey colour has no hue to compute, and ToHsv then keeps
            // the given value, as the second half checks.
            Color.FromArgb(200, 100, 0).ToHsv(ref h, out s, out v);
            Assert.Equal((21, 200, 100), (h, s, v));
            // Feeding the three results back through FromHsv must give the original colour.
            AssertRgb(200, 100, 0, Colors.FromHsv(h, s, v));

            h = 77;
            // Gray has equal channels, so s is 0 and the preset hue 77 comes back unchanged.
            Color.Gray.ToHsv(ref h, out s, out v);
            Assert.Equal((77, 0, 128), (h, s, v));
        }

        [Fact]
        public void HueWrapsAroundAndSaturationIsClamped()
        {
            // Hue wraps modulo 256: 260 - 256 = 4, so both calls give the same colour.
            Assert.Equal(Colors.FromHsv(4, 255, 128), Colors.FromHsv(260, 255, 128));
            // Red already has full saturation, so adding 100 more is clamped and changes nothing.
            Assert.Equal(Color.Red.AddHsv(0, 100), Color.Red.AddHsv(0));
            // Each channel is clamped to 0..255: R 255 + 10 stays 255, G 0 - 5 becomes 0, and B 0
            // + 10 is 10.
            AssertRgb(255, 0, 10, Color.Red.AddRgbA(10, -5, 10));
        }

        [Fact]
        public void CmyInvertsEachChannel()
        {
            // Each output channel is 255 minus its input: 255 - 0, 255 - 255 and 255 - 200.
            AssertRgb(255, 0, 55, Colors.FromCmy(0, 255, 200));
        }

        [Fact]
        public void BlendWeighsByAlpha()
        {
            var a = Color.FromArgb(100, 255, 0, 0);
            var b = Color.FromArgb(50, 0, 0, 255);
            // The alphas are the weights, 100 : 50. Red gives 255 * 2/3 = 170, blue gives 255 *
            // 1/3 = 85, and the alphas add up to 150.
            Assert.Equal(Color.FromArgb(150, 170, 0, 85), a.Blend(b));
            // Alphas that add past 255 are rescaled: 200 and 100 weigh 170 and 85.
            Assert.Equal(Color.FromArgb(255, 170, 0, 85), Color.FromArgb(200, 255, 0, 0).Blend(Color.FromArgb(100, 0, 0, 255)));
            // A fully transparent colour carries no weight, so the result is exactly the other
            // colour.
            Assert.Equal(b, Color.FromArgb(0, 1, 2, 3).Blend(b));
            // BlendMid does not weigh by alpha. It halves the sum of every channel and truncates:
            // (255 + 0) / 2 = 127 in A, R and B.
            Assert.Equal(Color.FromArgb(127, 127, 0, 127), Color.FromArgb(255, 255, 0, 0).BlendMid(Color.FromArgb(0, 0, 0, 255)));
        }

        [Fact]
        public void BlendOfManyAndOverWrap()
        {
            // For two opaque colours in equal parts, the test expects the red half to come out as
            // 128 and the blue half as 127.
            Assert.Equal(Color.FromArgb(255, 128, 0, 127), new[] { Color.Red, Color.Blue }.Blend());
            // An empty array has nothing to mix and is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new Color[0].Blend());
            // The front colour's alpha 200 keeps 200 of its red and leaves 255 - 200 = 55 for the
            // opaque blue behind it. The result is opaque.
            Assert.Equal(Color.FromArgb(255, 200, 0, 55), Color.FromArgb(200, 255, 0, 0).OverWrap(Color.Blue));
            // A transparent front lets the back through unchanged, and an opaque front hides it
            // completely.
            Assert.Equal(Color.Blue, Color.Transparent.OverWrap(Color.Blue));
            Assert.Equal(Color.Red, Color.Red.OverWrap(Color.Blue));
        }

        [Fact]
        public void BackColorIsReadNearTheEdges()
        {
            // A black square in the middle leaves the edges of the 32x32 image white, and that is
            // what BackColor must report.
            using (var bmp = White(32, 32, g => g.FillRectangle(Brushes.Black, 8, 8, 16, 16)))
                AssertRgb(255, 255, 255, bmp.BackColor());
        }

        [Fact]
        public void ContrastPushesValuesApart()
        {
            // a has the value 100 and b has 120. The result is expected at 150, which is b moved
            // 30 further away from a.
            var c = Colors.FromHsv(0, 0, 100).MakeContrast(Colors.FromHsv(0, 0, 120), 30);
            int h = 0, s, v;
            c.ToHsv(ref h, out s, out v);
            Assert.Equal(150, v);
            // Both ways end equally far from a, so b stays.
            c = Colors.FromHsv(0, 0, 100).MakeContrast(Colors.FromHsv(0, 0, 100), 30);
            c.ToHsv(ref h, out s, out v);
            Assert.Equal(100, v);
        }

        [Fact]
        public void BlendOfManyMixesInEqualParts()
        {
            // Three primaries weigh a third each: 255 / 3 = 85, with the blue channel expected one
            // lower, at 84.
            AssertRgb(85, 85, 84, new[] { Color.Red, Color.Lime, Color.Blue }.Blend());
            // A single colour keeps its own alpha.
            Assert.Equal(Color.FromArgb(100, 255, 0, 0), new[] { Color.FromArgb(100, 255, 0, 0) }.Blend());
        }

        [Fact]
        public void ContrastDividePushesBothValuesApart()
        {
            Color a = Colors.FromHsv(0, 0, 200), b = Colors.FromHsv(0, 0, 100);
            // The distance 40 is split in half: a at 200 rises by 20 to 220, and b at 100 falls by
            // 20 to 80.
            Colors.MakeContrastDivide(ref a, ref b, 40);
            AssertRgb(220, 220, 220, a);
            AssertRgb(80, 80, 80, b);
            a = Colors.FromHsv(0, 0, 120);
            b = Colors.FromHsv(0, 0, 130);
            // Direction follows which value is lower: a at 120 is below b at 130, so a drops 20 to
            // 100 and b rises 20 to 150.
            Colors.MakeContrastDivide(ref a, ref b, 40);
            AssertRgb(100, 100, 100, a);
            AssertRgb(150, 150, 150, b);
        }

        [Fact]
        public void PixelsAreEditedInTheBuffer()
        {
            // A new builder starts every pixel as opaque white, which the second assertion reads
            // at (0,0).
            using (var bb = new BitmapBuilder(10, 8))
            {
                bb.SetPixel(3, 4, 255, 10, 20, 30);
                // A write to the buffer is visible through bb.Bitmap straight away.
                Assert.Equal(Color.FromArgb(255, 10, 20, 30), bb.Bitmap.GetPixel(3, 4));
                Assert.Equal(Color.White.ToArgb(), bb.Bitmap.GetPixel(0, 0).ToArgb());
            }
        }

        [Fact]
        public void IndexerPacksArgbAndThreeChannelSetKeepsAlpha()
        {
            using (var bb = new BitmapBuilder(4, 4))
            {
                // The indexer takes and returns the packed ARGB integer, with alpha in the top
                // byte.
                bb[1, 2] = Color.FromArgb(0x40, 1, 2, 3).ToArgb();
                Assert.Equal(0x40010203, bb[1, 2]);
                // The three-channel overload replaces only R, G and B, so the alpha 0x40 from the
                // indexer write survives.
                bb.SetPixel(1, 2, 9, 8, 7);
                byte a, r, g, b;
                bb.GetPixel(1, 2, out a, out r, out g, out b);
                Assert.Equal((0x40, 9, 8, 7), ((int)a, (int)r, (int)g, (int)b));
                // Opaque white packs to 0xFFFFFFFF, which is -1 as a signed int.
                Assert.Equal(-1, bb[0, 0]);
            }
        }

        [Fact]
        public void FilterVisitsEveryPixelWithItsCoordinates()
        {
            using (var bb = new BitmapBuilder(3, 2))
            {
                // The callback gets each pixel's coordinates and its four channels by ref and
                // writes back in place. Here R becomes x, G becomes y, and the pixels in column 2
                // lose their alpha.
                bb.Filter((int x, int y, ref byte a, ref byte r, ref byte g, ref byte b) => { r = (byte)x; g = (byte)y; a = (byte)(x == 2 ? 0 : a); });
                // Pixel (1,1) started white, so B and A stay 255 while R and G take the
                // coordinates 1 and 1.
                Assert.Equal(Color.FromArgb(255, 1, 1, 255), bb.Bitmap.GetPixel(1, 1));
                Assert.Equal(0, bb.Bitmap.GetPixel(2, 0).A);
            }
        }

        [Fact]
        public void GraphicsEditsAreCopiedBack()
        {
            using (var bb = new BitmapBuilder(6, 6))
            {
                bb.SetPixel(0, 0, 255, 1, 2, 3);
                // The Graphics from BeginGraphicsEdit is disposed before EndGraphicsEdit, so its
                // drawing is finished when the builder takes it back into its buffer.
                using (var g = bb.BeginGraphicsEdit())
                    g.FillRectangle(Brushes.Black, 2, 2, 2, 2);
                bb.EndGraphicsEdit();
                byte r, gg, b;
                // (3,3) lies inside the black 2x2 square drawn at (2,2).
                bb.GetPixel(3, 3, out r, out gg, out b);
                Assert.Equal((0, 0, 0), ((int)r, (int)gg, (int)b));
                // The pixel that was set through the buffer before the edit is still there
                // afterwards.
                Assert.Equal(Color.FromArgb(255, 1, 2, 3), bb.Bitmap.GetPixel(0, 0));
            }
        }

        [Fact]
        public void InnerRangeClampsToTheLastPixel()
        {
            using (var bb = new BitmapBuilder(10, 8))
            {
                int x = 10, y = -3;
                // Out-of-range coordinates are clamped to the last valid index: x 10 on a 10-wide
                // image becomes 9, and y -3 becomes 0.
                bb.SetInnerRange(ref x, ref y);
                Assert.Equal((9, 0), (x, y));
                // Writing at the clamped point must not throw.
                bb.SetPixel(x, y, 1, 2, 3);
            }
        }

        [Fact]
        public void FontAndPenSnapshotsRebuildTheirObjects()
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var copy = new FontData(font).ToFont())
            {
                Assert.Equal((font.FontFamily.Name, 14f, FontStyle.Bold, GraphicsUnit.Pixel), (copy.FontFamily.Name, copy.Size, copy.Style, copy.Unit));
            }
            using (var pen = new Pen(Color.Green, 3f) { EndCap = LineCap.Round, DashStyle = DashStyle.Dot })
            using (var copy = new PenData(pen).ToPen())
            {
                Assert.Equal((Color.Green, 3f, LineCap.Round, DashStyle.Dot), (copy.Color, copy.Width, copy.EndCap, copy.DashStyle));
            }
            // An unset snapshot has nothing to build from: FontData yields null, and PenData
            // reports itself invalid and yields null.
            Assert.Null(default(FontData).ToFont());
            Assert.False(default(PenData).IsValid);
            Assert.Null(default(PenData).ToPen());
        }

        [Fact]
        public void TextStyleSurvivesSerialization()
        {
            using (var style = new TextDrawingStyle(GraphicsUnit.Point, 20f, FontStyle.Italic, color: Color.Red, align: TextAlignment.CenterMiddle, rotation: RotateFlipType.Rotate90FlipNone))
            {
                var stream = new MemoryStream();
                // The style, with its font, colour, alignment and rotation, must come back whole
                // through BinaryFormatter.
                new BinaryFormatter().Serialize(stream, style);
                // Rewind before reading, because Serialize leaves the position at the end of the
                // stream.
                stream.Position = 0;
                using (var back = (TextDrawingStyle)new BinaryFormatter().Deserialize(stream))
                {
                    Assert.Equal((20f, FontStyle.Italic, GraphicsUnit.Point, Color.Red.ToArgb()), (back.Size, back.Style, back.Font.Unit, back.Color.ToArgb()));
                    Assert.Equal((TextAlignment.CenterMiddle, RotateFlipType.Rotate90FlipNone), (back.Alignment, back.Rotation));
                }
            }
        }

        [Fact]
        public void TextStyleKeepsTheFontForUnsetOrBadSizes()
        {
            // A negative size leaves the default font's size in place.
            using (var style = new TextDrawingStyle(GraphicsUnit.Pixel, -1f))
            {
                Assert.Equal(DrawingItems.DefaultFont.Size, style.Size);
                // Zero is ignored in the same way as a negative size.
                style.Size = 0;
                Assert.Equal(DrawingItems.DefaultFont.Size, style.Size);
                style.Style = FontStyle.Bold;
                // Setting Style and then Size keeps both, along with the pixel unit given to the
                // constructor.
                style.Size = 30;
                Assert.Equal((30f, FontStyle.Bold, GraphicsUnit.Pixel), (style.Size, style.Style, style.Font.Unit));
                // Alignment is LeftTop when none is passed.
                Assert.Equal(TextAlignment.LeftTop, style.Alignment);
            }
        }

        [Fact]
        public void DefaultColourIsSharedByBrushAndPen()
        {
            var old = DrawingItems.DefaultColor;
            try
            {
                DrawingItems.DefaultColor = Color.Olive;
                // Setting the one colour updates both the default brush and the default pen.
                Assert.Equal((Color.Olive, Color.Olive), (DrawingItems.DefaultBrush.Color, DrawingItems.DefaultPen.Color));
            }
            finally { DrawingItems.DefaultColor = old; }
        }

        [Fact]
        public void TextIsDrawnAtItsAlignment()
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 20f, GraphicsUnit.Pixel))
            using (var bmp = White(200, 100, g => g.DrawString("Wg", 200, 100, TextAlignment.Far | TextAlignment.Bottom, font, Brushes.Black)))
            {
                // With Far | Bottom, the point (200,100) is the text's bottom-right corner, so the
                // ink sits in the lower right of the 200x100 image.
                var ink = Inked(bmp);
                Assert.True(ink.Left > 120 && ink.Top > 50, ink.ToString());
            }
            using (var font = new Font(FontFamily.GenericSansSerif, 20f, GraphicsUnit.Pixel))
            using (var bmp = White(200, 100, g => g.DrawString("Wg", 0, 0, TextAlignment.NearTop, font, Brushes.Black)))
            {
                // With NearTop, the point (0,0) is the top-left corner, so the ink stays in the
                // upper left.
                var ink = Inked(bmp);
                Assert.True(ink.Right < 80 && ink.Bottom < 50, ink.ToString());
            }
        }

        [Fact]
        public void TextHeightScalesTheFont()
        {
            // The float argument is the text height. Drawing the same letter at 20 and at 80
            // should scale its ink about four times, checked loosely as 3 to 5.
            using (var small = White(300, 200, g => g.DrawString("W", 10, 10, 20f, TextAlignment.NearTop)))
            using (var large = White(300, 200, g => g.DrawString("W", 10, 10, 80f, TextAlignment.NearTop)))
            {
                var s = Inked(small);
                var l = Inked(large);
                Assert.InRange(l.Height / (double)s.Height, 3, 5);
            }
        }

        [Fact]
        public void TextHeightKeepsThePixelUnitOfTheFont()
        {
            // Given the height 80, a 20-pixel font and a 15-point font draw the same glyph height
            // within 10 percent, so the font's own unit does not change the result.
            using (var pixel = new Font(FontFamily.GenericSansSerif, 20f, GraphicsUnit.Pixel))
            using (var point = new Font(FontFamily.GenericSansSerif, 15f))
            using (var byPixel = White(300, 200, g => g.DrawString("W", 10, 10, 80f, TextAlignment.NearTop, pixel)))
            using (var byPoint = White(300, 200, g => g.DrawString("W", 10, 10, 80f, TextAlignment.NearTop, point)))
                Assert.InRange(Inked(byPixel).Height / (double)Inked(byPoint).Height, 0.9, 1.1);
        }

        [Fact]
        public void StringRangeFollowsAlignmentAndRotation()
        {
            using (var bmp = new Bitmap(10, 10))
            using (var g = Graphics.FromImage(bmp))
            {
                // DrowStringRange returns the box the text takes. CenterMiddle around (50,50) with
                // height 20 spans y 40 to 60 and is centred on x 50.
                var r = g.DrowStringRange("abc", 50, 50, 20f, TextAlignment.CenterMiddle);
                Assert.Equal(20f, r.Height, 3);
                Assert.Equal(50f, r.X + r.Width / 2, 3);
                Assert.Equal(40f, r.Y, 3);
                // A 90-degree rotation with NearTop swaps width and height and puts the box's
                // corner at the anchor (50,50).
                var turned = g.DrowStringRange("abc", 50, 50, 20f, TextAlignment.NearTop, rotation: RotateFlipType.Rotate90FlipNone);
                Assert.Equal((r.Width, r.Height, 50f, 50f), (turned.Height, turned.Width, turned.X, turned.Y));
            }
        }

        [Fact]
        public void ImagesAreAlignedAndRotated()
        {
            using (var img = new Bitmap(4, 2))
            {
                using (var g = Graphics.FromImage(img)) g.Clear(Color.Black);
                // A 4x2 black image centred on (10,10) covers x 8..11 and y 9..10, which is the
                // rectangle (8,9,4,2).
                using (var bmp = White(20, 20, g => g.DrawImage(img, 10, 10, null, TextAlignment.CenterMiddle)))
                    Assert.Equal(new Rectangle(8, 9, 4, 2), Inked(bmp));
                // Rotated 90 degrees it becomes 2x4, with its top-left corner at the anchor for
                // NearTop.
                using (var bmp = White(20, 20, g => g.DrawImage(img, 10, 10, null, TextAlignment.NearTop, RotateFlipType.Rotate90FlipNone)))
                    Assert.Equal(new Rectangle(10, 10, 2, 4), Inked(bmp));
                // A stretched image blurs by up to a pixel at its edges.
                using (var bmp = White(20, 20, g => g.DrawImage(img, 10, 10, new SizeF(8, 4), TextAlignment.Far | TextAlignment.Bottom)))
                {
                    // Stretched to 8x4 and anchored by its bottom-right corner at (10,10), the
                    // image covers (2,6,8,4). The inflated box allows for edge blur, while (3,7)
                    // lies inside and must be solid black.
                    Assert.True(Rectangle.Inflate(new Rectangle(2, 6, 8, 4), 1, 1).Contains(Inked(bmp)));
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(3, 7).ToArgb());
                }
            }
        }

        // libgdiplus records no EMF content: the stream stays empty and the metafile is 0x0. Drawing a
        // metafile through three points (rotated DrawString) crashes it, so that path is not run here.
        [Fact]
        public void MetafileIsRecordedUntilFinalized()
        {
            using (var meta = new MetaImageBuilder())
            {
                // A new builder accepts drawing until GetBuffer ends the recording, after which
                // IsEditable is false.
                Assert.True(meta.IsEditable);
                meta.Graphics.DrawString("abc", 0, 0, TextAlignment.NearTop);
                meta.Graphics.DrawLine(0, 0, 10, 10);
                var buffer = meta.GetBuffer();
                Assert.False(meta.IsEditable);
                var stream = new MemoryStream();
                meta.WriteTo(stream, ImageFormat.Emf);
                // Writing in EMF format gives the same bytes as the start of the buffer, which may
                // be longer than the written stream.
                Assert.Equal(buffer.Take((int)stream.Length), stream.ToArray());
                Assert.Equal(MetafileType.EmfPlusDual, meta.Finalize().GetMetafileHeader().Type);
                Assert.Matches(@"^\[Meta File : \d+x\d+ : \d+Byte\]$", meta.ToString());
            }
        }

        [Fact]
        public void RotationSignsAndAlignmentShifts()
        {
            var size = new SizeF(4, 2);
            // Rotation keeps the magnitudes but swaps the axes and their signs: 90 degrees turns
            // (4,2) into (-2,4), and 270 degrees turns it into (2,-4).
            Assert.Equal(new SizeF(-2, 4), RotateFlipType.Rotate90FlipNone.Rotate(size));
            Assert.Equal(new SizeF(2, -4), RotateFlipType.Rotate270FlipNone.Rotate(size));
            // RotateXYChanging is true for a 270-degree type, which swaps width and height, and
            // false for 180 degrees.
            Assert.True(RotateFlipType.Rotate270FlipX.RotateXYChanging());
            Assert.False(RotateFlipType.Rotate180FlipNone.RotateXYChanging());
            float x = 10, y = 10;
            // With NearTop, Align moves the point by the negated size: 10 + 4 and 10 + 2 give
            // (14,12).
            TextAlignment.NearTop.Align(new SizeF(-4, -2), ref x, ref y);
            Assert.Equal((14f, 12f), (x, y));
            x = 10; y = 10;
            (TextAlignment.Far | TextAlignment.Bottom).Align(new SizeF(-4, -2), ref x, ref y);
            // With Far | Bottom, the same negative size leaves the point at (10,10).
            Assert.Equal((10f, 10f), (x, y));
        }

        [Fact]
        public void LinesAndStarsAreDrawn()
        {
            using (var pen = new Pen(Color.Black, 1f))
            using (var bmp = White(20, 20, g => g.DrawLine(2, 5, 17, 5, pen)))
                Assert.Equal(new Rectangle(2, 5, 16, 1), Inked(bmp));
            // Centre (20,20) and size 30. With Winding the centre of the star is filled, while in
            // the next case the default fill mode leaves it white.
            using (var bmp = White(40, 40, g => g.FillPolygon(20, 20, 30, 30, brush: Brushes.Black, mode: FillMode.Winding)))
            {
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(2, 2).ToArgb());
            }
            using (var bmp = White(40, 40, g => g.FillPolygon(20, 20, 30, 30, brush: Brushes.Black)))
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
            using (var pen = new Pen(Color.Black, 1f))
            {
                // A negative simplex draws spokes through the centre instead of the outline.
                using (var bmp = White(40, 40, g => g.DrawPolygon(20, 20, 30, 30, -6, 1, pen: pen)))
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
                using (var bmp = White(40, 40, g => g.DrawPolygon(20, 20, 30, 30, 6, 1, pen: pen)))
                {
                    // The outline leaves the centre white. Its top point lies at y = 20 - 30 / 2 =
                    // 5.
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
                    Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(20, 5).ToArgb());
                }
            }
        }

        [Fact]
        public void StarPointsStartAtTheTop()
        {
            // Centre (0,0) and size 2 give radius 1. With 5 and then 2, the first point is
            // straight up at (0,-1), and the next is two vertices on, at angle 4π/5.
            var points = DrawingExtensions.SimplexPoints(0, 0, 2, 2, 5, 2, 0).ToArray();
            Assert.Equal(5, points.Length);
            Assert.Equal(0f, points[0].X, 4);
            Assert.Equal(-1f, points[0].Y, 4);
            Assert.Equal((float)Math.Sin(Math.PI * 4 / 5), points[1].X, 4);
            // Six points give a hexagram whose first point is at the top and whose fourth point is
            // at the bottom.
            var hexagram = DrawingExtensions.SimplexPoints(0, 0, 2, 2, 6, 2, 0).ToArray();
            Assert.Equal(-1f, hexagram[0].Y, 4);
            Assert.Equal(1f, hexagram[3].Y, 4);
            // Two squares: the second loop takes the four corners the first left out.
            var octagram = DrawingExtensions.SimplexPoints(0, 0, 2, 2, 8, 2, 0).ToArray();
            Assert.Equal(8, octagram.Select(p => new PointF((float)Math.Round(p.X, 3), (float)Math.Round(p.Y, 3))).Distinct().Count());
            // Two points cannot form a star. ToArray enumerates inside the lambda, so the
            // ArgumentException is raised within the assertion.
            Assert.Throws<ArgumentException>(() => DrawingExtensions.SimplexPoints(0, 0, 2, 2, 2, 2, 0).ToArray());
        }

        [Fact]
        public void RectanglePointAndSizeHelpers()
        {
            var rect = new Rectangle(10, 20, 100, 50);
            // DivX(3, 1) cuts the width into parts of 100 / 3 = 33 and returns the second part,
            // which starts at 10 + 33 = 43.
            Assert.Equal(new Rectangle(43, 20, 33, 50), rect.DivX(3, 1));
            // IsInner counts the bottom-right corner (110,70) as inside. A margin of 1 shrinks the
            // area, so the same point is then outside.
            Assert.True(rect.IsInner(new Point(110, 70)));
            Assert.False(rect.IsInner(new Point(110, 70), 1));
            Assert.Equal(new Point(110, 70), rect.BottomRight());
            // Y and Width each replace one field and can be chained.
            Assert.Equal(new Rectangle(10, 5, 7, 50), rect.Y(5).Width(7));
            Assert.Equal(new PointF(5, 10), new PointF(0, 0).ToWard(new PointF(10, 20), 0.5f));
            // ToWardLength moves a fixed distance: 5 along the 6-8-10 direction lands at (3,4).
            Assert.Equal(new PointF(3, 4), new PointF(0, 0).ToWardLength(new PointF(6, 8), 5f));
            // Resizing to width 10 keeps the 2:1 ratio.
            Assert.Equal(new SizeF(10, 5), new SizeF(20, 10).ResizeByWidth(10));
            // A NaN coordinate makes the rectangle invalid.
            Assert.False(new RectangleF(0, float.NaN, 1, 1).IsValid());
            using (var font = new Font(FontFamily.GenericSerif, 10f))
            using (var big = font.ChangeStyle(FontStyle.Bold, 20f))
                Assert.Equal((20f, FontStyle.Bold, font.FontFamily.Name), (big.Size, big.Style, big.FontFamily.Name));
        }
    }
}
