using System;
using System.Drawing;
using System.Linq;
namespace PelsaVan.Drawing
{
    /// <summary>
    /// アンセーフ
    /// 色情報から色情報へのキャストを便利にしてくれる関数です。
    /// </summary>
    public static class Colors
	{
        #region 線形色空間

        #region HSV/RGB

        /// <summary> ハードコードするのは恥ずかしい </summary>
        private const int __hue_size = 43;
        /// <summary> ハードコードするのは恥ずかしい </summary>
        private const int __hue_0 = 0;
        /// <summary> ハードコードするのは恥ずかしい </summary>
        private const int __hue_1 = 42;
        /// <summary> ハードコードするのは恥ずかしい </summary>
        private const int __hue_2 = 85;
        /// <summary> ハードコードするのは恥ずかしい </summary>
        private const int __hue_3 = 128;
        /// <summary> ハードコードするのは恥ずかしい </summary>
        private const int __hue_4 = 170;
        /// <summary> ハードコードするのは恥ずかしい </summary>
        private const int __hue_5 = 213;

        /// <summary>
        /// 判別できません
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        /// <summary>
        /// 判別できません
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// HSV数値を使って色を変えてくれます
        /// </summary>
        /// <param name="color"></param>
        public static Color AddHsv(this Color color, int hueDif, int saturationDif = 0, int valueDif = 0)
        {
            // Hue is a ref parameter. It is read as the value to return for greys, where r=g=b, so
            // starting at 0 makes the hue of a grey 0.
            int hue = 0, sat, val;
            color.ToHsv(ref hue, out sat, out val);
            // The hue is not clamped, because HsvtoRgb masks it with & 0xff so that it wraps
            // around the circle. For example, 250 + 10 becomes 4. Saturation and value are clamped
            // to 0 to 255.
            var newcolor = FromHsv(hue + hueDif,
                (sat + saturationDif).Limit(0, 255),
                (val + valueDif).Limit(0, 255));
            return newcolor;
        }

        /// <summary> 指定分の色を追加します </summary>
        public static Color AddRgbA(this Color color, int rDif, int gDif, int bDif, int aDif = 0)
        {
            var newColor = Color.FromArgb(
                (color.A + aDif).Limit(0, 255),
                (color.R + rDif).Limit(0, 255),
                (color.G + gDif).Limit(0, 255),
                (color.B + bDif).Limit(0, 255));
            return newColor;
        }

        /// <summary>
        /// RGB(推奨0〜255)からHSV(推奨0〜255)への色変換
        /// </summary>
        /// <param name="r">赤や</param>
        /// <param name="g">緑や</param>
        /// <param name="b">青や</param>
        /// <param name="h">色相（デフォルトは赤や）</param>
        /// <param name="s">彩度 [渡す前に半分する] </param>
        /// <param name="v">明度 [渡す前に半分する] </param>
        public static void RgbtoHsv(int r, int g, int b, ref byte h, out byte s, out byte v)
        {
            int hue = h, sat, val;
            RgbtoHsv(r, g, b, ref hue, out sat, out val);
            h = (byte)hue;
            s = (byte)sat;
            v = (byte)val;
        }
        /// <summary>
        /// RGB(推奨0〜255)からHSV(推奨0〜255)への色変換
        /// </summary>
        /// <param name="r">赤や</param>
        /// <param name="g">緑や</param>
        /// <param name="b">青や</param>
        /// <param name="h">色相（推奨0〜255）</param>
        /// <param name="s">彩度（推奨0〜255）</param>
        /// <param name="v">明度（推奨0〜255）</param>
        public static void RgbtoHsv(int r, int g, int b, ref int h, out int s, out int v)
        {
            // 例外対応
            r = r & 0xff;
            g = g & 0xff;
            b = b & 0xff;
            // Masking with & 0xff wraps out-of-range inputs instead of throwing. For example, 256
            // becomes 0 and -1 becomes 255.
            h = h & 0xff;
            if (r >= g)
            {
                if (g >= b)
                {
                    // A grey has no hue, so h is left as the masked input and saturation is 0.
                    // Returning here also keeps the helper from dividing by s = 0.
                    if (r == g && g == b) { s = 0; v = r; return; }
                    // The hue circle of 0 to 255 is split into six sectors about 42 or 43 wide,
                    // starting at the __hue_N constants. Each branch orders the channels as max,
                    // mid and min and offsets from the nearest sector boundary.
                    h = (__hue_1 - RgbtoHsv(r, g, b, out s, out v, false));
                }
                else
                {
                    if (r >= b) h = (__hue_5 + RgbtoHsv(r, b, g, out s, out v, true));
                    else h = (__hue_5 - RgbtoHsv(b, r, g, out s, out v, true));
                }
            }
            else
            {
                if (b > g) h = (__hue_3 + RgbtoHsv(b, g, r, out s, out v, false));
                else
                {
                    if (b > r) h = (__hue_3 - RgbtoHsv(g, b, r, out s, out v, true));
                    else h = (__hue_1 + RgbtoHsv(g, r, b, out s, out v, true));
                }
            }
        }
        /// <summary> Soprter_RGBtoHSV </summary>
        private static int RgbtoHsv(int max, int mid, int min, out int s, out int v, bool plus = true)
        {
            var hsize = plus ? __hue_size : __hue_1;
            // Here v is the midpoint (max+min)/2 and s is max−min. For example, r=200, g=100, b=0
            // gives v=100, s=200, and a hue offset of (200−100)×42/200 = 21.
            v = (max + min) >> 1;
            s = max - min;
            // The result is only in 0 to hsize while the mid argument lies between max and min.
            var h = ((max - mid) * hsize) / s;
            return h;
        }
        /// <summary>
        /// HSV(推奨0〜255)からRGB(推奨0〜255)への色変換
        /// </summary>
        /// <param name="h">色相</param>
        /// <param name="s">彩度 [渡す前に半分する] </param>
        /// <param name="v">明度 [渡す前に半分する] </param>
        /// <param name="r">赤や</param>
        /// <param name="g">緑や</param>
        /// <param name="b">青や</param>
        public static void HsvtoRgb(int h, int s, int v, out byte r, out byte g, out byte b)
        {
            int rr, gg, bb;
            HsvtoRgb(h, s, v, out rr, out gg, out bb);
            r = (byte)rr;
            g = (byte)gg;
            b = (byte)bb;
        }
        /// <summary>
        /// HSV(推奨0〜255)からRGB(0〜255)への色変換
        /// </summary>
        /// <param name="h">色相（推奨0〜255）</param>
        /// <param name="s">彩度（推奨0〜255）</param>
        /// <param name="v">明度（推奨0〜255）</param>
        /// <param name="r">赤や</param>
        /// <param name="g">緑や</param>
        /// <param name="b">青や</param>
        public static void HsvtoRgb(int h, int s, int v, out int r, out int g, out int b)
        {
            // The inputs are masked, so a hue of 256 or more wraps back around the circle. For
            // example, 300 is treated as 44.
            h = h & 0xff;
            s = s & 0xff;
            v = v & 0xff;
            if (h < __hue_3)
            {
                if (h < __hue_1)
                {
					// The out arguments are passed in a different order in each sector, so the
					// same helper can fill whichever channel is max, mid or min for that sector.
					HsvtoRgb(__hue_1 - h, s, v, out r, out g, out b , false );
                }
                else
                {
                    if (h < __hue_2)
                    {
						HsvtoRgb(h - __hue_1, s, v, out g, out r, out b, true );
                    }
                    else
					{
						HsvtoRgb(__hue_3 - h, s, v, out g, out b, out r, true);
                    }
                }
            }
            else
            {
                if (h < __hue_4)
                {
					HsvtoRgb(h - __hue_3, s, v, out b, out g, out r, false);
                }
                else
                {
                    if (h < __hue_5)
                    {
						HsvtoRgb(__hue_5 - h, s, v, out b, out r, out g, true);
                    }
                    else
                    {
						HsvtoRgb(h - __hue_5, s, v, out r, out b, out g, true);
                    }
                }
            }
        }
        /// <summary> Soprter_HSVtoRGB </summary>
        private static void HsvtoRgb(int hSized, int s, int v, out int max, out int mid, out int min, bool plus)
        {
            var hsize = plus ? __hue_size : __hue_1;
            // This undoes the mid offset from RgbtoHsv by scaling the sector offset by the spread
            // s.
            mid = (hSized * s) / hsize;
			// The spread is split evenly around v, so that max = v + s/2 and min = v − s/2,
			// clamped to 0 to 255.
			s >>= 1;
            max = (v + s).LimitMax ( 255 );
            min = (v - s).LimitMin ( 0 ); 
            mid = (max - mid).LimitMin( 0 );
        }
        #endregion

        #region from XXX
        /// <summary> CMY </summary>
        public static Color FromCmy(int c, int m, int y)
        {
            // Each channel is inverted with XOR 255. This only equals 255 − c while c is in 0 to
            // 255.
            var col = Color.FromArgb(c ^ 255, m ^ 255, y ^ 255);
            return col;
        }

        /// <summary>
        /// 彩度、色相、明度を使って色を作ります
        /// <para>めんどうなので、0から255で色を取得する仕組みを採用したので</para>
        /// </summary>
        public static Color FromHsv(int h, int s, int v)
        {
            int r, g, b;
            HsvtoRgb(h, s, v, out r, out g, out b);
            var col = Color.FromArgb(r, g, b);
            return col;
        }
        #endregion
        #region ToXXX
        /// <summary>
        /// 彩度、色相、明度を使って色を作ります
        /// <para>めんどうなので、0から255で色を取得する仕組みを採用したので</para>
        /// </summary>
        /// <param name="color"> ベースになる色 </param>
        /// <param name="h"> 色相 反時計回り </param>
        /// <param name="s"> 彩度 </param>
        /// <param name="v"> 明度 </param>
        public static void ToHsv(this Color color, ref int h, out int s, out int v)
        {
            RgbtoHsv(color.R, color.G, color.B, ref h, out s, out v);
        }

        /// <summary>
        /// 彩度、色相、明度を使って色を作ります
        /// <para>めんどうなので、0から255で色を取得する仕組みを採用したので</para>
        /// </summary>
        public static void ToHsv(this Color color, ref byte h, out byte s, out byte v)
        {
            RgbtoHsv(color.R, color.G, color.B, ref h, out s, out v);
        }
        #endregion
        #endregion

        #region 色合成

        /// <summary>
        /// 背景に指定した色を重ねます
        /// </summary>
        /// <param name="color">元になる色</param>
        /// <param name="background">重ねる色</param>
        public static Color OverWrap(this Color color, Color background)
        {
            // A fully transparent colour just shows the background.
            if (color.A == 0) { return background; }
            // The background weight is limited to what the foreground leaves uncovered, 255 − A.
            // For example, A=200 over an opaque background gives weights of 200 and 55, so the
            // result has alpha 255.
            int maxalpha = Math.Min(0xff ^ color.A, background.A);
            if (maxalpha == 0) { return color; }
            var nc = color.Blend(background, color.A, maxalpha);
            return nc;
        }

        /// <summary>
        /// 透明度で重み付けして色を混ぜる
        /// </summary>
        public static Color Blend(this Color color, Color other)
        {
            // If the two alphas add up to more than 255, the weights are rescaled so they sum to
            // 255 and the result's alpha stays in range. For example, alphas of 200 and 100 give
            // other a weight of 85 and color a weight of 170.
            if (color.A + other.A > 255)
            {
                var alpha = other.A * (255) / (color.A + other.A);
                if (alpha == 255) { return other; }
                if (alpha == 0) { return color; }
                // Here 255 ^ alpha equals 255 − alpha, because alpha is in 0 to 255 at this point.
                var nc = Blend(color, other, 255 ^ alpha, alpha);
                return nc;
            }
            if (color.A == 0) { return other; }
            // Returning early when either alpha is 0 stops the weighted blend from dividing by
            // zero when both alphas are zero.
            if (other.A == 0) { return color; }
            var nc1 = Blend(color, other, color.A, other.A);
            return nc1;
        }
        /// <summary>
        /// 重み付けして色を混ぜる
        /// </summary>
        /// <param name="color"></param>
        /// <param name="other"></param>
        /// <param name="wc"></param>
        /// <param name="wo"></param>
        /// <returns></returns>
        private static Color Blend(this Color color, Color other, int wc, int wo)
        {
            // The result's alpha is the sum of the weights, so callers must keep that sum in 1 to
            // 255.
            int a = wc + wo;
            var col = Color.FromArgb(a,
                (wc * color.R + wo * other.R) / a,
                (wc * color.G + wo * other.G) / a,
                (wc * color.B + wo * other.B) / a);
            return col;
        }

        /// <summary>
        /// 等分で色を混ぜる
        /// </summary>
        /// <param name="color"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static Color BlendMid(this Color color, Color other)
        {
            // Each channel uses integer halving, which rounds down. For example, R values of 255
            // and 0 give 127.
            return Color.FromArgb((color.A + other.A) >> 1,
                (color.R + other.R) >> 1,
                (color.G + other.G) >> 1,
                (color.B + other.B) >> 1);
        }

        /// <summary>
        /// 等分で色を混ぜる
        /// </summary>
        /// <param name="colors">色</param>
        /// <exception cref="NullReferenceException"><paramref name="colors"/>が null でした</exception>
        /// <exception cref="ArgumentException"><paramref name="colors"/> の長さが0です</exception>
        public static Color Blend(this Color[] colors)
        {
            Checker.NotNull(colors);
            // An empty array is rejected, because the recursive split has no single colour to
            // return.
            Checker.ArgumentTrue(colors.Length > 0);
            var cc = Blend(colors, 0, colors.Length);
            return cc;
        }

        /// <summary> 複数の色を結合する </summary>
        /// <param name="colors"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        private static Color Blend(this Color[] colors, int startIndex, int endIndex)
        {
            // The array is split in half recursively over the half-open range from start to end,
            // and the halves are combined weighted by the sum of the alphas each holds, so a half
            // of two colours weighs twice one of one. When only one element remains, mid equals
            // start and that colour is returned as it is.
            var mid = (startIndex + endIndex) >> 1;
            if (mid == startIndex)
            {
                var cc = colors[startIndex];
                return cc;
            }
            var all = colors.Skip(startIndex).Take(endIndex - startIndex).Sum(c => c.A);
            var w = all == 0 ? 0 : colors.Skip(mid).Take(endIndex - mid).Sum(c => c.A) * 0xff / all;
            var ccm = Color.FromArgb(Math.Min(0xff, all), Blend(Blend(colors, startIndex, mid), Blend(colors, mid, endIndex), 0xff - w, w));
            return ccm;
        }

        /// <summary>
        /// 背景色の取得を行います
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns>推定される背景色</returns>
        /// <exception cref="NullReferenceException"><paramref name="bitmap"/>が null でした</exception>
        public static Color BackColor(this Bitmap bitmap, Color background = default(Color))
        {
            Checker.NotNull(bitmap);
            // The sampling is inset by 1/16 of each dimension. It reads pixels 1 to 15 along four
            // lines near the edges, 60 samples in all, so the bitmap must be at least 16 pixels in
            // each direction.
            var x_offset = (bitmap.Width >> 4);
            var offset_y = (bitmap.Height >> 4);
            var xx = Enumerable.Range(1, 15);
            var color = Blend(xx.Select(y => bitmap.GetPixel(x_offset, y))
                .Concat(xx.Select(x => bitmap.GetPixel(x, offset_y)))
                .Concat(xx.Select(y => bitmap.GetPixel((-x_offset) + bitmap.Width - 1, y)))
                .Concat(xx.Select(x => bitmap.GetPixel(x, bitmap.Height - 1 - offset_y)))
                .Select(c=>c.OverWrap(background))
                .ToArray());
            return color;
        }
        #endregion

        #region 色であるけど色相コントロール
        /// <summary>
        /// 互いの値が近づかないようにします。近づいている場合距離以上に離します
        /// </summary>
        /// <param name="a">始点になる色</param>
        /// <param name="b">逃げる色</param>
        /// <param name="value">距離</param>
        /// <param name="satur">彩度</param>
        /// <param name="hue">色相</param>
        public static void MakeContrastDivide(ref Color a, ref Color b, int value, int satur = 0, int hue = 0)
        {
            int ah = 0, ss;
            int av; a.ToHsv(ref ah, out ss, out av);
            int bh = 0, bs;
            int bv; b.ToHsv(ref bh, out bs, out bv);
            MakeContrastDivide(ref ah, ref bh, hue);
            MakeContrastDivide(ref ss, ref bs, satur);
            MakeContrastDivide(ref av, ref bv, value);
            a = FromHsv(ah, ss, av);
            b = FromHsv(bh, bs, bv);
        }

        /// <summary>
        /// 互いの値が近づかないようにします。近づいている場合距離以上に離します
        /// </summary>
        /// <param name="value"></param>
        /// <param name="a"></param>
        /// <param name="b">逃げる色</param>
        private static void MakeContrastDivide(ref int a, ref int b, int value)
        {
            // The value is split into halves that add up to exactly the value. For example, 5
            // gives 2 and 3.
            var pv = value >> 1;
            var nv = value - pv;
            // The halves carry the sign of the value, so a positive value pushes the two channels
            // apart, and a negative value moves them toward each other.
            if (a > b)
            {
                a = a + pv;
                b = b - nv;
            }
            else
            {
                a = a - pv;
                b = b + nv;
            }
            // The results are clamped to 0 to 255 afterwards, so near the ends the separation can
            // come out smaller than the value.
            a = Math.Min(0xff, Math.Max(0, a));
            b = Math.Min(0xff, Math.Max(0, b));
        }
        /// <summary>
        /// 自分自身が始点になるように離します
        /// </summary>
        /// <param name="a">始点になる色</param>
        /// <param name="b">逃げる色</param>
        /// <param name="value">離す量</param>
        /// <param name="satur"></param>
        /// <param name="hue"></param>
        public static Color MakeContrast(this Color a, Color b, int value, int satur = 0, int hue = 0)
        {
            int ah = 0, ss;
            int av; a.ToHsv(ref ah, out ss, out av);
            int bh = 0, bs;
            int bv; b.ToHsv(ref bh, out bs, out bv);
            MakeContrast(ah, ref bh, hue);
            MakeContrast(ss, ref bs, satur);
            MakeContrast(av, ref bv, value);
            var col = FromHsv(bh, bs, bv);
            return col;
        }

        /// <summary>
        /// 自分自身が始点になるように離します
        /// </summary>
        /// <param name="a">始点になる色</param>
        /// <param name="b">逃げる色</param>
        /// <param name="value">離す量</param>
        private static void MakeContrast(int a, ref int b, int value)
        {
            // The code tries moving b up and down by the value and keeps the direction that ends
            // farther from a. If both directions give the same distance, b does not move. For
            // example, a=100, b=120, value=30 moves b to 150.
            var c = (Math.Abs(a - (b + value).Limit(0, 255)) - Math.Abs(a - (b - value).Limit(0, 255)));
            if (c > 0) b += value;
            else if (c < 0) b -= value;
            b = b.Limit(0, 255);
        }
        #endregion
    }
}
