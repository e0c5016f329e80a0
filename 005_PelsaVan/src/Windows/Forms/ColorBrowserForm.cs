/*
 * Implements a dialog for picking one colour as RGB, HSV or CMY, keeping six numeric boxes, a hex
 * box, four sliders and four 256-pixel colour planes in step. Each edit handler feeds the six-int
 * RefreshColor, which validates the inputs, derives the other colour model through Colors, stores
 * both sets in _r.._v and passes change flags to the bool RefreshColor, which rewrites only the
 * affected controls and planes. Plane clicks and sliders go through the three-int RefreshColor,
 * which first undoes the axis rotation and the CMY inversion. ModeChange builds the per-plane
 * filter delegates and must run before any plane is drawn. _value_changing stops the form's own
 * control writes from re-entering an update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Drawing;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// 色1つを選択するウィンドウクラスです。
    /// </summary>
    internal class ColorBrowserForm : SelectForm, ISelectionWindow<Color>
    {
        // 色変更中のフラグ
        bool _value_changing = false;

        // CMY表示のときに値を反転させるための値
        int _color_mode_cmy;

        // 色の表示モード
        ColorMode _color_mode = ColorMode.Rgb;
        /// <summary>
        /// Rotation of the three components onto the display axes. Swap maps component order to x,
        /// y, z, and SwapReverse maps it back.
        /// </summary>
        XyzSwapMode _xyz_right_swap = XyzSwapMode.Xyz;

        // 現在選択している色
        Color _color = Color.FromArgb(0);

        // 編集中のRGB値とHSV値（表示の反転なし）
        int _r = 0, _g = 0, _b = 0;
        /// <summary>
        /// Kept together with _r, _g, _b. Each six-int RefreshColor call that gets past the guard
        /// writes all six, so the RGB and HSV sets describe the same colour after every update.
        /// </summary>
        int _h = 0, _s = 0, _v = 0;

        // 表示用のビットマップ
        BitmapBuilder _bmp_xy = new BitmapBuilder(256, 256);
        /// <summary>
        /// Each plane is 256 pixels square, so a pixel coordinate covers the same 0–255 range as a
        /// component. _bmp_xy holds z fixed, _bmp_yz holds x fixed and _bmp_zx holds y fixed.
        /// </summary>
        BitmapBuilder _bmp_yz = new BitmapBuilder(256, 256);
        /// <summary>
        /// The radial plane: the pixel's distance from the top-left corner sets z, while x and y
        /// keep their current values.
        /// </summary>
        BitmapBuilder _bmp_z = new BitmapBuilder(256, 256);
        BitmapBuilder _bmp_zx = new BitmapBuilder(256, 256);

        // 色表現を切り替えるためのメソッド
        FilterMethod _filter_xy;
        /// <summary>
        /// Per-pixel colour delegates built by ModeChange. They stay null until it runs, which the
        /// constructor triggers through the combo box.
        /// </summary>
        FilterMethod _filter_yz;
        FilterMethod _filter_z;
        FilterMethod _filter_zx;

        // 排他制御用のオブジェクト
        object _lock_key = new object();

        // ObjectRemoteControllerで使用されている名前
        protected override string ItemName { get { return "Color"; } }

        /// <summary>
        /// Line colour for the crosshairs and the Z-plane arc. RefreshColor copies
        /// _label_name.BackColor into it, so the lines are black when _v exceeds 128 and white
        /// otherwise.
        /// </summary>
        readonly Pen _pen = new Pen(Color.Black, 1);

        /// <summary>
        /// 値の最大値
        /// </summary>
        const int __value_max = 255;

        /// <summary>
        /// モード
        /// </summary>
        enum ColorMode
        {
            /// <summary>
            /// These values follow the combo box index divided by 3: items 0–2 are RGB, 3–5 are HSV
            /// and 6–8 are CMY.
            /// </summary>
            Rgb = 0,
            Hsv = 1,
            Cmy = 2,
        }

        /// <summary>
        /// XYZの入れ替え方法
        /// </summary>
        enum XyzSwapMode
        {
            /// <summary>
            /// Chosen by the combo index within its group of three. Yzx puts the second component
            /// on x, so "RGB (GBR)" shows G, B and R on x, y and z.
            /// </summary>
            Xyz = 0,
            Yzx = 1,
            Zxy = 2,
        }

        /// <summary>
        /// 色差し込みのメソッドで使用する番号
        /// </summary>
        enum ColorFactorIndex
        {
            /// <summary>
            /// X and Y read the pixel coordinate, and Z reads its distance from the origin. XRev
            /// and YRev read the coordinate mirrored. R through V ignore the pixel and read the
            /// stored component.
            /// </summary>
            X, Y, Z, XRev, YRev, R, G, B, H, S, V,
        }

        /// <summary>
        /// 選択している色の取得と設定
        /// </summary>
        public Color Item
        {
            // Built from _r, _g and _b by the last RGB change, so alpha is always opaque.
            get { return _color; }
            // Passes only RGB, so HSV is derived and the whole form is refreshed. The alpha of the
            // given colour is dropped.
            set { RefreshColor(value.R, value.G, value.B, -1, -1, -1); }
        }

        /// <summary>
        /// ダイアログの結果
        /// </summary>
        DialogResult ISelectionWindow.DialogResult
        {
            // Forwards the form's own DialogResult to the non-generic interface.
            get { return DialogResult; }
        }

        /// <summary>
        /// 固定で使われる色選択ウィンドウを初期化します。
        /// </summary>
        internal ColorBrowserForm()
        {
            InitializeComponent();
            // Setting the index away from the designer's default of -1 raises
            // SelectedIndexChanged. That handler runs ModeChange, which builds the four filters
            // and fills every control before the form is shown.
            _comboBox_mode.SelectedIndex = 0;
        }

        ///==============================
        /// 画面表示用メソッド
        ///==============================

        /// <summary>
        /// 値が範囲内かどうかを確認し、範囲外なら既定値に置き換えます。
        /// </summary>
        /// <param name="value">確認する値</param>
        /// <param name="defaultValue">範囲外のときに使う値</param>
        /// <returns>値が範囲内ならtrue</returns>
        private static bool RefreshColor(ref int value, int defaultValue)
        {
            // The -1 default of the overloads below fails this test, so it is replaced by the
            // stored value and reported as unchanged. A value equal to the current one still
            // returns true and counts as a change.
            if (value < 0 || __value_max < value)
            {
                value = defaultValue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 色の情報を操作したときに再描画を行います。
        /// </summary>
        /// <param name="r">変更があったかどうかを示す値</param>
        /// <param name="g">変更があったかどうかを示す値</param>
        /// <param name="b">変更があったかどうかを示す値</param>
        /// <param name="h">変更があったかどうかを示す値</param>
        /// <param name="s">変更があったかどうかを示す値</param>
        /// <param name="v">変更があったかどうかを示す値</param>
        private void RefreshColor(bool r, bool g, bool b, bool h, bool s, bool v)
        {
            // This is called by the six-int overload after it stores _r.._v, and by ModeChange
            // with all flags true. The label contrast below reads the already updated _v.
            if (r || g || b)
            {
                _color = Color.FromArgb(_r, _g, _b);
                _label_name.ForeColor = _color;
                // Background contrast follows brightness: V=200 shows the colour on black, and
                // V=100 shows it on white.
                _label_name.BackColor = _v > 128 ? Color.Black : Color.White;
                _label_name.Text = "Color = " + _color.Name;
                // Masking off the alpha byte leaves 0xRRGGBB, printed as six upper-case hex
                // digits. For example, 255, 128, 0 gives FF8000.
                _textBox_hex.Text = (_color.ToArgb() & 0xFFFFFF).ToString("X6");
                _label_color.BackColor = _color;
            }

            if (r)
            {
                // Setting Value raises ValueChanged, but the handler's RefreshColor call returns
                // at once because _value_changing is set. XOR with 255 in CMY mode shows 255 minus
                // the value, so R=200 shows C=55.
                _numericUpDown_r.Value = _r ^ _color_mode_cmy;
            }

            if (g)
            {
                _numericUpDown_g.Value = _g ^ _color_mode_cmy;
            }

            if (b)
            {
                _numericUpDown_b.Value = _b ^ _color_mode_cmy;
            }

            if (h)
            {
                _numericUpDown_h.Value = _h;
            }

            if (s)
            {
                _numericUpDown_s.Value = _s;
            }

            if (v)
            {
                _numericUpDown_v.Value = _v;
            }

            int x, y, z;
            bool xx, yy, zz;
            // Picks the triple shown on the planes: the stored HSV values, or else RGB in display
            // form (inverted for CMY). The flags follow the same components so they can be rotated
            // alongside.
            if (_color_mode == ColorMode.Hsv)
            {
                x = _h;
                y = _s;
                z = _v;
                xx = h;
                yy = s;
                zz = v;
            }
            else
            {
                x = _r ^ _color_mode_cmy;
                y = _g ^ _color_mode_cmy;
                z = _b ^ _color_mode_cmy;
                xx = r;
                yy = g;
                zz = b;
            }

            // Values and flags are rotated with the same mode, so each flag stays attached to its
            // value on the display axes.
            Swap(ref x, ref y, ref z, _xyz_right_swap);
            Swap(ref xx, ref yy, ref zz, _xyz_right_swap);

            // A changed x redraws the plane that holds x fixed. In the same way, y redraws the zx
            // plane and z redraws the xy plane.
            if (xx)
            {
                // The x slider is reversed, so x=0 puts it at 255. This matches the mirrored XRev
                // columns of the xy plane.
                _trackBar_x.Value = x ^ __value_max;
                _bmp_yz.Filter(_filter_yz);
                _pictureBox_yz.Image = _bmp_yz.Bitmap;
            }

            if (yy)
            {
                _trackBar_y.Value = y;
                _bmp_zx.Filter(_filter_zx);
                _pictureBox_zx.Image = _bmp_zx.Bitmap;
            }

            if (zz)
            {
                // Both Z sliders carry z. The vertical one holds it inverted, so z=0 sits at 255.
                _trackBar_zh.Value = z;
                _trackBar_zv.Value = z ^ __value_max;
                _bmp_xy.Filter(_filter_xy);
                _pictureBox_xy.Image = _bmp_xy.Bitmap;
            }

            // The radial plane takes x and y from the current colour, so a change in either one
            // redraws it.
            if (xx || yy)
            {
                _bmp_z.Filter(_filter_z);
                _pictureBox_z.Image = _bmp_z.Bitmap;
            }

            // 描画画面の色を決める
            _pen.Color = _label_name.BackColor;

            // All four boxes are repainted even when no bitmap changed, so the Paint handlers move
            // the crosshairs to the slider positions just set.
            _pictureBox_xy.Refresh();
            _pictureBox_yz.Refresh();
            _pictureBox_z.Refresh();
            _pictureBox_zx.Refresh();
        }

        /// <summary>
        /// 色を更新します。
        /// </summary>
        /// <param name="r">R</param>
        /// <param name="g">G</param>
        /// <param name="b">B</param>
        /// <param name="h">H</param>
        /// <param name="s">S</param>
        /// <param name="v">V</param>
        private void RefreshColor(int r = -1, int g = -1, int b = -1, int h = -1, int s = -1, int v = -1)
        {
            // The flag is read and set under one lock, so only the outermost of any nested calls
            // proceeds. Calls raised by the form's own control writes return without effect.
            lock (_lock_key)
            {
                // 変更中なので、割り込み不可
                if (_value_changing) return;

                _value_changing = true;
            }

            // rc through vc record which inputs were in range; rejected inputs, including -1, take
            // the stored value. For example, r:300 leaves every flag false, so nothing is
            // converted and only the planes are repainted.
            try
            {
                // RGBの値チェック
                bool rc = RefreshColor(ref r, _r),
                    gc = RefreshColor(ref g, _g),
                    bc = RefreshColor(ref b, _b),
                    hc = RefreshColor(ref h, _h),
                    sc = RefreshColor(ref s, _s),
                    vc = RefreshColor(ref v, _v);

                // RGB takes priority: if any RGB input was valid, HSV is recomputed from RGB even
                // when HSV inputs were also passed. h goes by reference, handing the converter the
                // supplied or current hue.
                if (rc || gc || bc)
                {
                    Colors.RgbtoHsv(r, g, b, ref h, out s, out v);
                    hc = sc = vc = true;
                }
                else if (hc || sc || vc)
                {
                    // Reached only when every RGB input was rejected. All three RGB flags are set
                    // because any RGB component may move.
                    Colors.HsvtoRgb(h, s, v, out r, out g, out b);
                    rc = gc = bc = true;
                }

                // Both sets are stored before the refresh, because it reads the fields: _v for the
                // label contrast, and the filters through ColorFactor.
                _r = r;
                _g = g;
                _b = b;
                _h = h;
                _s = s;
                _v = v;

                RefreshColor(rc, gc, bc, hc, sc, vc);
            }
            finally
            {
                // 変更終了
                lock (_lock_key)
                    _value_changing = false;
            }
        }

        /// <summary>
        /// 色を更新します。
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        private void RefreshColor(int x = -1, int y = -1, int z = -1)
        {
            // XYZ入れ替え
            SwapReverse(ref x, ref y, ref z, _xyz_right_swap);

            // Component order has been restored above. In HSV mode the values go straight to h, s
            // and v; otherwise XOR undoes the CMY inversion. A -1 becomes -256 under XOR 255,
            // which still fails the range check and is ignored.
            if (_color_mode == ColorMode.Hsv)
                RefreshColor(-1, -1, -1, x, y, z);
            else
                RefreshColor(x ^ _color_mode_cmy, y ^ _color_mode_cmy, z ^ _color_mode_cmy, -1, -1, -1);
        }

        /// <summary>
        /// 色差し込みメソッドを作ります。
        /// </summary>
        /// <param name="index">作るインデックス</param>
        /// <returns>指定に会う結果を返すメソッド</returns>
        private Func<int, int, int> ColorFactor(ColorFactorIndex index)
        {
            // Each delegate reads the fields when invoked, not when built. A filter made once in
            // ModeChange therefore paints with the colour and CMY state current at each redraw.
            switch (index)
            {
                case ColorFactorIndex.X:
                    return (xx, yy) => xx ^ _color_mode_cmy;
                case ColorFactorIndex.Y:
                    return (xx, yy) => yy ^ _color_mode_cmy;
                case ColorFactorIndex.Z:
                    // BitLogic.Sqrt of the squared distance from the top-left pixel, capped at 255
                    // so far corners stay in range.
                    return (xx, yy) => Math.Min(__value_max, BitLogic.Sqrt(xx * xx + yy * yy)) ^ _color_mode_cmy;
                case ColorFactorIndex.XRev:
                    // Mirrored coordinate: pixel column 0 gives 255. This is why the xy click and
                    // the x slider are reversed too.
                    return (xx, yy) => (xx ^ __value_max) ^ _color_mode_cmy;
                case ColorFactorIndex.YRev:
                    return (xx, yy) => (yy ^ __value_max) ^ _color_mode_cmy;
                case ColorFactorIndex.R:
                    // The stored component, whatever the pixel. This is how a plane holds its
                    // fixed axis at the current value.
                    return (xx, yy) => _r;
                case ColorFactorIndex.G:
                    return (xx, yy) => _g;
                case ColorFactorIndex.B:
                    return (xx, yy) => _b;
                case ColorFactorIndex.H:
                    return (xx, yy) => _h;
                case ColorFactorIndex.S:
                    return (xx, yy) => _s;
                case ColorFactorIndex.V:
            // Any unlisted index falls through here together with V.
            default:
                    return (xx, yy) => _v;
            }
        }

        /// <summary>
        /// RGBでの色差し込みのメソッドを作ります。
        /// </summary>
        /// <param name="r">抜き出す色番号</param>
        /// <param name="g">抜き出す色番号</param>
        /// <param name="b">抜き出す色番号</param>
        /// <returns>作られた色差し込みのメソッド</returns>
        private FilterMethod FilterRgb(ColorFactorIndex? r, ColorFactorIndex? g, ColorFactorIndex? b)
        {
            // A null slot means the pixel does not drive that component, so it takes the current
            // stored value.
            Func<int, int, int>
                r_getter = ColorFactor(r ?? ColorFactorIndex.R),
                g_getter = ColorFactor(g ?? ColorFactorIndex.G),
                b_getter = ColorFactor(b ?? ColorFactorIndex.B);
            
            // Only the three colour bytes are written, each int cut to its low byte. aa is not
            // touched.
            return (int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb) =>
            {
                rr = (byte)r_getter(xx, yy);
                gg = (byte)g_getter(xx, yy);
                bb = (byte)b_getter(xx, yy);
            };
        }

        /// <summary>
        /// HSVでの色差し込みのメソッドを作ります。
        /// </summary>
        /// <param name="h">抜き出す色番号</param>
        /// <param name="s">抜き出す色番号</param>
        /// <param name="v">抜き出す色番号</param>
        /// <returns>作られた色差し込みのメソッド</returns>
        private FilterMethod FilterHsv(ColorFactorIndex? h, ColorFactorIndex? s, ColorFactorIndex? v)
        {
            // A null slot takes the current H, S or V.
            Func<int, int, int>
                h_getter = ColorFactor(h ?? ColorFactorIndex.H),
                s_getter = ColorFactor(s ?? ColorFactorIndex.S),
                v_getter = ColorFactor(v ?? ColorFactorIndex.V);

            // Each pixel is converted from HSV to RGB, so an HSV plane costs 65,536 conversions
            // per redraw.
            return (int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb) =>
            {
                int r, g, b;
                Colors.HsvtoRgb(h_getter(xx, yy), s_getter(xx, yy), v_getter(xx, yy), out r, out g, out b);
                rr = (byte)r;
                gg = (byte)g;
                bb = (byte)b;
            };
        }

        /// <summary>
        /// X、Y、Z座標の表示情報を交換します。
        /// </summary>
        private static void Swap<T>(ref T x, ref T y, ref T z, XyzSwapMode swapMode)
        {
            // Yzx turns (a,b,c) into (b,c,a), and Zxy turns it into (c,a,b). Xyz and any other
            // value leave the order alone. SwapReverse must stay the exact inverse.
            T temp;
            switch (swapMode)
            {
                default: return;
                case XyzSwapMode.Yzx:
                    temp = x;
                    x = y;
                    y = z;
                    z = temp;
                    return;
                case XyzSwapMode.Zxy:
                    temp = z;
                    z = y;
                    y = x;
                    x = temp;
                    return;
            }
        }

        /// <summary>
        /// X、Y、Z座標の表示情報を交換前の状態に戻します。
        /// </summary>
        private static void SwapReverse<T>(ref T x, ref T y, ref T z, XyzSwapMode swapMode)
        {
            // Undoes Swap: Yzx turns (b,c,a) back into (a,b,c), and Zxy turns (c,a,b) back.
            T temp;
            switch (swapMode)
            {
                default: return;
                case XyzSwapMode.Yzx:
                    temp = z;
                    z = y;
                    y = x;
                    x = temp;
                    return;
                case XyzSwapMode.Zxy:
                    temp = x;
                    x = y;
                    y = z;
                    z = temp;
                    return;
            }
        }

        /// <summary>
        /// 表示モードが変更されたときに処理を行います。
        /// </summary>
        private void ModeChange()
        {
            // 表現変更
            if (_color_mode == ColorMode.Cmy)
            {
                _label_r.Text = "C=";
                _label_g.Text = "M=";
                _label_b.Text = "Y=";
                // 255 makes each XOR with _color_mode_cmy an inversion (v becomes 255 − v for
                // 0–255), and 0 leaves values as they are.
                _color_mode_cmy = __value_max;
            }
            else
            {
                _label_r.Text = "R=";
                _label_g.Text = "G=";
                _label_b.Text = "B=";
                _color_mode_cmy = 0;
            }

            // HSV planes convert each pixel from HSV. RGB and CMY planes both write RGB directly
            // and differ only through the XOR inside ColorFactor.
            var filter = _color_mode == ColorMode.Hsv ? (Func<ColorFactorIndex?, ColorFactorIndex?, ColorFactorIndex?, FilterMethod>)FilterHsv : FilterRgb;

            // Each triple gives, in display order x, y, z, the factor driving each axis; null
            // means the current value. The zx_ triple builds _filter_yz (y mirrored vertically, z
            // horizontal, x fixed). The xy_ triple builds _filter_zx (x mirrored horizontally, z
            // vertical, y fixed). The z plane varies z only.
            ColorFactorIndex?
                xx = ColorFactorIndex.XRev, yy = ColorFactorIndex.YRev, zz = null,
                zx_x = null, zx_y = yy, zx_z = ColorFactorIndex.X,
                xy_x = xx, xy_y = null, xy_z = ColorFactorIndex.Y,
                z_x = null, z_y = null, z_z = ColorFactorIndex.Z;

            // Moving each triple into component order lets FilterRgb and FilterHsv take it as R,
            // G, B or H, S, V.
            SwapReverse(ref xx, ref yy, ref zz, _xyz_right_swap);
            SwapReverse(ref zx_x, ref zx_y, ref zx_z, _xyz_right_swap);
            SwapReverse(ref xy_x, ref xy_y, ref xy_z, _xyz_right_swap);
            SwapReverse(ref z_x, ref z_y, ref z_z, _xyz_right_swap);

            _filter_xy = filter(xx, yy, zz);
            _filter_yz = filter(zx_x, zx_y, zx_z);
            _filter_zx = filter(xy_x, xy_y, xy_z);
            _filter_z = filter(z_x, z_y, z_z);

            // Everything is redrawn, since the labels, the inversion and the filters may all have
            // changed.
            RefreshColor(true, true, true, true, true, true);
        }
        
        /// <summary>
        /// 色表示のモード選択が変更されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _comboBox_mode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 keeps the previous mode and rotation but still rebuilds. Otherwise the
            // model is index/3: for example, index 7, "CMY (MYC)", gives 2, which is Cmy.
            // BitLogic.ModAbs(index, 3) supplies the rotation.
            int index = _comboBox_mode.SelectedIndex;
            if (index >= 0)
            {
                _color_mode = (ColorMode)(index / 3);
                _xyz_right_swap = (XyzSwapMode)BitLogic.ModAbs(index, 3);
            }
            ModeChange();
        }

        /// <summary>
        /// 16進表現の記述を変更したときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _textBox_hex_TextChanged(object sender, EventArgs e)
        {
            // Shorter or non-hex text is ignored. Six digits are at most 0xFFFFFF, so the shifts
            // and masks yield bytes; for example, "FF8000" gives 255, 128 and 0.
            string text = _textBox_hex.Text;
            int length = text.Length;
            int rgb;
            // Six hex digits set the colour; the form's own writes to the box come while
            // RefreshColor runs, which then ignores them.
            if (length == 6 && int.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out rgb))
                RefreshColor(rgb >> 16, (rgb >> 8) & 0xFF, rgb & 0xFF, -1, -1, -1);
        }

        /// <summary>
        /// R数値入力の値が変更されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _numericUpDown_r_ValueChanged(object sender, EventArgs e)
        {
            // Converts a displayed C back to R in CMY mode (C=55 gives R=200). The other inputs
            // keep their -1 default and stay unchanged.
            RefreshColor(r: OperationInfoConverter.ToInt(_numericUpDown_r.Value) ^ _color_mode_cmy);
        }

        /// <summary>
        /// G数値入力の値が変更されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _numericUpDown_g_ValueChanged(object sender, EventArgs e)
        {
            RefreshColor(g: OperationInfoConverter.ToInt(_numericUpDown_g.Value) ^ _color_mode_cmy);
        }

        /// <summary>
        /// B数値入力の値が変更されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _numericUpDown_b_ValueChanged(object sender, EventArgs e)
        {
            RefreshColor(b: OperationInfoConverter.ToInt(_numericUpDown_b.Value) ^ _color_mode_cmy);
        }

        /// <summary>
        /// H数値入力の値が変更されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _numericUpDown_h_ValueChanged(object sender, EventArgs e)
        {
            // HSV inputs have no inversion. Passing only h makes RefreshColor derive RGB from the
            // new hue and the stored S and V.
            RefreshColor(h: OperationInfoConverter.ToInt(_numericUpDown_h.Value));
        }

        /// <summary>
        /// S数値入力の値が変更されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _numericUpDown_s_ValueChanged(object sender, EventArgs e)
        {
            RefreshColor(s: OperationInfoConverter.ToInt(_numericUpDown_s.Value));
        }

        /// <summary>
        /// V数値入力の値が変更されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _numericUpDown_v_ValueChanged(object sender, EventArgs e)
        {
            RefreshColor(v: OperationInfoConverter.ToInt(_numericUpDown_v.Value));
        }

        /// <summary>
        /// 座標からどの辺りの色を選択したのか計算します。
        /// </summary>
        /// <param name="location">表示上のクリック地点</param>
        /// <param name="x">表示上の相対X情報</param>
        /// <param name="y">表示上の相対Y情報</param>
        private void _ReSize(Point location, out int x, out int y)
        {
            // The xy box's size scales clicks on all four planes. A zero-area box yields -1, which
            // the range check later rejects. For example, a click at X=68 in a 137-pixel box gives
            // 255*68/137 = 126.
            if (_pictureBox_xy.Width * _pictureBox_xy.Height == 0)
            {
                x = -1;
                y = -1;
            }
            else
            {
                x = __value_max * location.X / _pictureBox_xy.Width;
                y = __value_max * location.Y / _pictureBox_xy.Height;
            }
        }
        
        /// <summary>
        /// 画面XY座標がクリックされたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_xy_MouseClick(object sender, MouseEventArgs e)
        {
            int x, y;
            _ReSize(e.Location, out x, out y);
            // Both axes are mirrored to match XRev and YRev in the xy filter, so the top-left
            // pixel selects x=255 and y=255.
            RefreshColor(x ^ __value_max, y ^ __value_max, -1);
        }

        /// <summary>
        /// 画面YZ座標がクリックされたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_yz_MouseClick(object sender, MouseEventArgs e)
        {
            int x, y;
            _ReSize(e.Location, out x, out y);
            // Horizontal position sets z and vertical position sets y mirrored; x stays as it is.
            RefreshColor(-1, y ^ __value_max, x);
        }

        /// <summary>
        /// 画面ZX座標がクリックされたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_zx_MouseClick(object sender, MouseEventArgs e)
        {
            int x, y;
            _ReSize(e.Location, out x, out y);
            // Horizontal position sets x mirrored and vertical position sets z.
            RefreshColor(x ^ __value_max, -1, y);
        }

        /// <summary>
        /// 画面Z座標がクリックされたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_z_MouseClick(object sender, MouseEventArgs e)
        {
            int x, y;
            _ReSize(e.Location, out x, out y);
            // As in the Z factor, the distance from the top-left corner picks z, capped at 255. x
            // and y are left unchanged.
            int z = BitLogic.Sqrt(x * x + y * y);
            if (z > __value_max)
                z = __value_max;
            RefreshColor(-1, -1, z);
        }

        /// <summary>
        /// X軸上のスクロールバーが移動されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _trackBar_x_Scroll(object sender, EventArgs e)
        {
            // Undoes the reversed x slider, so slider 255 means x=0.
            RefreshColor(x: _trackBar_x.Value ^ __value_max);
        }

        /// <summary>
        /// Y軸上のスクロールバーが移動されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _trackBar_y_Scroll(object sender, EventArgs e)
        {
            RefreshColor(y: _trackBar_y.Value);
        }

        /// <summary>
        /// Z軸の水平上にあるスクロールバーが移動されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _trackBar_zh_Scroll(object sender, EventArgs e)
        {
            // The horizontal z slider holds z directly.
            RefreshColor(z: _trackBar_zh.Value);
        }

        /// <summary>
        /// Z軸の垂直上にあるスクロールバーが移動されたときに実行される、イベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _trackBar_zv_Scroll(object sender, EventArgs e)
        {
            // The vertical z slider is stored inverted, and XOR restores z.
            RefreshColor(z: _trackBar_zv.Value ^ __value_max);
        }
        
        /// <summary>
        /// 色を変更する際のWindows標準色選択ウィンドウを表示します。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _label_color_Click(object sender, EventArgs e)
        {
            // Starts from the current colour. OK goes through Item, so HSV is derived and every
            // control updates. Clicking _label_name also opens this dialog.
            ColorDialog dialog = new ColorDialog();
            dialog.Color = _color;
            dialog.AllowFullOpen = true;
            dialog.FullOpen = true;
            if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                Item = dialog.Color;
        }

        /// <summary>
        /// 描画を行います。
        /// </summary>
        /// <param name="sender">PictureBox</param>
        /// <param name="e">ペイント情報</param>
        /// <param name="holizontalBar">X軸の選択情報があるスクロールバー</param>
        /// <param name="verticalBar">Y軸の選択情報があるスクロールバー</param>
        private void _pictureBox_Paint(PictureBox sender, PaintEventArgs e, TrackBar holizontalBar, TrackBar verticalBar)
        {
            // Maps slider values to pixels, with the vertical bar counting up from the bottom. In
            // a 137-pixel box, slider 255 gives x=137 (right edge), and a vertical value of 0
            // gives y=137 (bottom).
            int x = sender.Width * holizontalBar.Value / holizontalBar.Maximum;
            int y = sender.Height - sender.Height * verticalBar.Value / verticalBar.Maximum;
            e.Graphics.DrawLine(_pen, 0, y, sender.Width, y);
            e.Graphics.DrawLine(_pen, x, 0, x, sender.Height);
        }

        /// <summary>
        /// XY表示の無効地域に対して再描画を行うイベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_xy_Paint(object sender, PaintEventArgs e)
        {
            // The x and y sliders mark the point picked on the xy plane.
            _pictureBox_Paint(_pictureBox_xy, e, _trackBar_x, _trackBar_y);
        }

        /// <summary>
        /// YZ表示の無効地域に対して再描画を行うイベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_yz_Paint(object sender, PaintEventArgs e)
        {
            // zh marks z horizontally and the y slider marks y vertically, matching the yz click.
            _pictureBox_Paint(_pictureBox_yz, e, _trackBar_zh, _trackBar_y);
        }

        /// <summary>
        /// Z表示の無効地域に対して再描画を行うイベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_z_Paint(object sender, PaintEventArgs e)
        {
            // With zh at z and zv at 255 − z, both radii come to about the box size × z/255. The
            // ellipse centred on the top-left corner therefore draws the arc of points at the
            // current z distance.
            int x = _pictureBox_z.Width * _trackBar_zh.Value / _trackBar_zh.Maximum;
            int y = _pictureBox_z.Height - _pictureBox_z.Height * _trackBar_zv.Value / _trackBar_zv.Maximum;
            e.Graphics.DrawEllipse(_pen, -x, -y, x * 2, y * 2);
        }

        /// <summary>
        /// ZX表示の無効地域に対して再描画を行うイベントメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火もと</param>
        /// <param name="e">イベント情報</param>
        private void _pictureBox_zx_Paint(object sender, PaintEventArgs e)
        {
            // zv runs inverted, so the flip from the bottom in _pictureBox_Paint leaves z measured
            // down from the top, as the zx click reads it.
            _pictureBox_Paint(_pictureBox_zx, e, _trackBar_x, _trackBar_zv);
        }

        // Dispose
        protected override void Dispose(bool disposing)
        {
            // The pen and the four bitmaps are released on every call, whatever the value of
            // disposing. The designer components are released only when disposing is true.
            _pen.Dispose();

            _bmp_z.Dispose();
            _bmp_xy.Dispose();
            _bmp_yz.Dispose();
            _bmp_zx.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。<br />
        /// このメソッドの内容を、コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._label_r = new System.Windows.Forms.Label();
            this._label_b = new System.Windows.Forms.Label();
            this._label_g = new System.Windows.Forms.Label();
            this._label_h = new System.Windows.Forms.Label();
            this._label_s = new System.Windows.Forms.Label();
            this._label_v = new System.Windows.Forms.Label();
            this._numericUpDown_r = new System.Windows.Forms.NumericUpDown();
            this._numericUpDown_g = new System.Windows.Forms.NumericUpDown();
            this._numericUpDown_b = new System.Windows.Forms.NumericUpDown();
            this._numericUpDown_h = new System.Windows.Forms.NumericUpDown();
            this._numericUpDown_s = new System.Windows.Forms.NumericUpDown();
            this._numericUpDown_v = new System.Windows.Forms.NumericUpDown();
            this._label_name = new System.Windows.Forms.Label();
            this._textBox_hex = new System.Windows.Forms.TextBox();
            this._comboBox_mode = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this._trackBar_x = new System.Windows.Forms.TrackBar();
            this._trackBar_y = new System.Windows.Forms.TrackBar();
            this._trackBar_zh = new System.Windows.Forms.TrackBar();
            this._trackBar_zv = new System.Windows.Forms.TrackBar();
            this._pictureBox_xy = new System.Windows.Forms.PictureBox();
            this._pictureBox_yz = new System.Windows.Forms.PictureBox();
            this._pictureBox_z = new System.Windows.Forms.PictureBox();
            this._pictureBox_zx = new System.Windows.Forms.PictureBox();
            this._label_color = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_r)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_g)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_b)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_h)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_s)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_v)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_x)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_y)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_zh)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_zv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_xy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_yz)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_z)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_zx)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this._label_r, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._label_b, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this._label_g, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._label_h, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this._label_s, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this._label_v, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this._numericUpDown_r, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this._numericUpDown_g, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this._numericUpDown_b, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this._numericUpDown_h, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this._numericUpDown_s, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this._numericUpDown_v, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this._label_name, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this._textBox_hex, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this._comboBox_mode, 4, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(308, 90);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // _label_r
            // 
            this._label_r.AutoSize = true;
            this._label_r.Dock = System.Windows.Forms.DockStyle.Right;
            this._label_r.Location = new System.Drawing.Point(6, 0);
            this._label_r.Name = "_label_r";
            this._label_r.Size = new System.Drawing.Size(21, 30);
            this._label_r.TabIndex = 0;
            this._label_r.Text = "R=";
            this._label_r.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _label_b
            // 
            this._label_b.AutoSize = true;
            this._label_b.Dock = System.Windows.Forms.DockStyle.Right;
            this._label_b.Location = new System.Drawing.Point(6, 60);
            this._label_b.Name = "_label_b";
            this._label_b.Size = new System.Drawing.Size(21, 30);
            this._label_b.TabIndex = 2;
            this._label_b.Text = "B=";
            this._label_b.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _label_g
            // 
            this._label_g.AutoSize = true;
            this._label_g.Dock = System.Windows.Forms.DockStyle.Right;
            this._label_g.Location = new System.Drawing.Point(6, 30);
            this._label_g.Name = "_label_g";
            this._label_g.Size = new System.Drawing.Size(21, 30);
            this._label_g.TabIndex = 1;
            this._label_g.Text = "G=";
            this._label_g.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _label_h
            // 
            this._label_h.AutoSize = true;
            this._label_h.Dock = System.Windows.Forms.DockStyle.Right;
            this._label_h.Location = new System.Drawing.Point(116, 0);
            this._label_h.Name = "_label_h";
            this._label_h.Size = new System.Drawing.Size(21, 30);
            this._label_h.TabIndex = 6;
            this._label_h.Text = "H=";
            this._label_h.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _label_s
            // 
            this._label_s.AutoSize = true;
            this._label_s.Dock = System.Windows.Forms.DockStyle.Right;
            this._label_s.Location = new System.Drawing.Point(116, 30);
            this._label_s.Name = "_label_s";
            this._label_s.Size = new System.Drawing.Size(21, 30);
            this._label_s.TabIndex = 7;
            this._label_s.Text = "S=";
            this._label_s.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _label_v
            // 
            this._label_v.AutoSize = true;
            this._label_v.Dock = System.Windows.Forms.DockStyle.Right;
            this._label_v.Location = new System.Drawing.Point(116, 60);
            this._label_v.Name = "_label_v";
            this._label_v.Size = new System.Drawing.Size(21, 30);
            this._label_v.TabIndex = 8;
            this._label_v.Text = "V=";
            this._label_v.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // _numericUpDown_r
            // 
            this._numericUpDown_r.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._numericUpDown_r.Increment = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._numericUpDown_r.Location = new System.Drawing.Point(33, 5);
            this._numericUpDown_r.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numericUpDown_r.Name = "_numericUpDown_r";
            this._numericUpDown_r.Size = new System.Drawing.Size(44, 22);
            this._numericUpDown_r.TabIndex = 3;
            this._numericUpDown_r.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDown_r.ValueChanged += new System.EventHandler(this._numericUpDown_r_ValueChanged);
            // 
            // _numericUpDown_g
            // 
            this._numericUpDown_g.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._numericUpDown_g.Increment = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._numericUpDown_g.Location = new System.Drawing.Point(33, 35);
            this._numericUpDown_g.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numericUpDown_g.Name = "_numericUpDown_g";
            this._numericUpDown_g.Size = new System.Drawing.Size(44, 22);
            this._numericUpDown_g.TabIndex = 4;
            this._numericUpDown_g.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDown_g.ValueChanged += new System.EventHandler(this._numericUpDown_g_ValueChanged);
            // 
            // _numericUpDown_b
            // 
            this._numericUpDown_b.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._numericUpDown_b.Increment = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._numericUpDown_b.Location = new System.Drawing.Point(33, 65);
            this._numericUpDown_b.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numericUpDown_b.Name = "_numericUpDown_b";
            this._numericUpDown_b.Size = new System.Drawing.Size(44, 22);
            this._numericUpDown_b.TabIndex = 5;
            this._numericUpDown_b.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDown_b.ValueChanged += new System.EventHandler(this._numericUpDown_b_ValueChanged);
            // 
            // _numericUpDown_h
            // 
            this._numericUpDown_h.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._numericUpDown_h.Increment = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this._numericUpDown_h.Location = new System.Drawing.Point(143, 5);
            this._numericUpDown_h.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numericUpDown_h.Name = "_numericUpDown_h";
            this._numericUpDown_h.Size = new System.Drawing.Size(44, 22);
            this._numericUpDown_h.TabIndex = 9;
            this._numericUpDown_h.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDown_h.ValueChanged += new System.EventHandler(this._numericUpDown_h_ValueChanged);
            // 
            // _numericUpDown_s
            // 
            this._numericUpDown_s.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._numericUpDown_s.Increment = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._numericUpDown_s.Location = new System.Drawing.Point(143, 35);
            this._numericUpDown_s.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numericUpDown_s.Name = "_numericUpDown_s";
            this._numericUpDown_s.Size = new System.Drawing.Size(44, 22);
            this._numericUpDown_s.TabIndex = 10;
            this._numericUpDown_s.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDown_s.ValueChanged += new System.EventHandler(this._numericUpDown_s_ValueChanged);
            // 
            // _numericUpDown_v
            // 
            this._numericUpDown_v.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._numericUpDown_v.Increment = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this._numericUpDown_v.Location = new System.Drawing.Point(143, 65);
            this._numericUpDown_v.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numericUpDown_v.Name = "_numericUpDown_v";
            this._numericUpDown_v.Size = new System.Drawing.Size(44, 22);
            this._numericUpDown_v.TabIndex = 11;
            this._numericUpDown_v.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDown_v.ValueChanged += new System.EventHandler(this._numericUpDown_v_ValueChanged);
            // 
            // _label_name
            // 
            this._label_name.AutoSize = true;
            this._label_name.BackColor = System.Drawing.Color.White;
            this._label_name.Dock = System.Windows.Forms.DockStyle.Fill;
            this._label_name.ForeColor = System.Drawing.Color.Black;
            this._label_name.Location = new System.Drawing.Point(193, 0);
            this._label_name.Name = "_label_name";
            this._label_name.Size = new System.Drawing.Size(112, 30);
            this._label_name.TabIndex = 12;
            this._label_name.Text = "COLOR = ";
            this._label_name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._label_name.Click += new System.EventHandler(this._label_color_Click);
            // 
            // _textBox_hex
            // 
            this._textBox_hex.Dock = System.Windows.Forms.DockStyle.Right;
            this._textBox_hex.Location = new System.Drawing.Point(245, 33);
            this._textBox_hex.MaxLength = 6;
            this._textBox_hex.Name = "_textBox_hex";
            this._textBox_hex.Size = new System.Drawing.Size(60, 22);
            this._textBox_hex.TabIndex = 13;
            this._textBox_hex.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._textBox_hex.TextChanged += new System.EventHandler(this._textBox_hex_TextChanged);
            // 
            // _comboBox_mode
            // 
            this._comboBox_mode.Dock = System.Windows.Forms.DockStyle.Fill;
            this._comboBox_mode.FormattingEnabled = true;
            this._comboBox_mode.Items.AddRange(new object[] {
            "RGB (RGB)",
            "RGB (GBR)",
            "RGB (BRG)",
            "HSV (HSV)",
            "HSV (SVH)",
            "HSV (VHS)",
            "CMY (CMY)",
            "CMY (MYC)",
            "CMY (YCM)"});
            this._comboBox_mode.Location = new System.Drawing.Point(193, 63);
            this._comboBox_mode.Name = "_comboBox_mode";
            this._comboBox_mode.Size = new System.Drawing.Size(112, 22);
            this._comboBox_mode.TabIndex = 14;
            this._comboBox_mode.SelectedIndexChanged += new System.EventHandler(this._comboBox_mode_SelectedIndexChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this._trackBar_x, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this._trackBar_y, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this._trackBar_zh, 2, 1);
            this.tableLayoutPanel2.Controls.Add(this._trackBar_zv, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this._pictureBox_xy, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this._pictureBox_yz, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this._pictureBox_z, 2, 2);
            this.tableLayoutPanel2.Controls.Add(this._pictureBox_zx, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this._label_color, 1, 1);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 90);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(308, 308);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // _trackBar_x
            // 
            this._trackBar_x.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this._trackBar_x.Dock = System.Windows.Forms.DockStyle.Fill;
            this._trackBar_x.Location = new System.Drawing.Point(0, 147);
            this._trackBar_x.Margin = new System.Windows.Forms.Padding(0);
            this._trackBar_x.Maximum = 255;
            this._trackBar_x.Name = "_trackBar_x";
            this._trackBar_x.Size = new System.Drawing.Size(147, 14);
            this._trackBar_x.SmallChange = 16;
            this._trackBar_x.TabIndex = 0;
            this._trackBar_x.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackBar_x.Value = 255;
            this._trackBar_x.Scroll += new System.EventHandler(this._trackBar_x_Scroll);
            // 
            // _trackBar_y
            // 
            this._trackBar_y.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this._trackBar_y.Dock = System.Windows.Forms.DockStyle.Fill;
            this._trackBar_y.Location = new System.Drawing.Point(147, 0);
            this._trackBar_y.Margin = new System.Windows.Forms.Padding(0);
            this._trackBar_y.Maximum = 255;
            this._trackBar_y.Name = "_trackBar_y";
            this._trackBar_y.Orientation = System.Windows.Forms.Orientation.Vertical;
            this._trackBar_y.Size = new System.Drawing.Size(14, 147);
            this._trackBar_y.SmallChange = 16;
            this._trackBar_y.TabIndex = 1;
            this._trackBar_y.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackBar_y.Scroll += new System.EventHandler(this._trackBar_y_Scroll);
            // 
            // _trackBar_zh
            // 
            this._trackBar_zh.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this._trackBar_zh.Dock = System.Windows.Forms.DockStyle.Fill;
            this._trackBar_zh.Location = new System.Drawing.Point(161, 147);
            this._trackBar_zh.Margin = new System.Windows.Forms.Padding(0);
            this._trackBar_zh.Maximum = 255;
            this._trackBar_zh.Name = "_trackBar_zh";
            this._trackBar_zh.Size = new System.Drawing.Size(147, 14);
            this._trackBar_zh.SmallChange = 16;
            this._trackBar_zh.TabIndex = 2;
            this._trackBar_zh.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackBar_zh.Scroll += new System.EventHandler(this._trackBar_zh_Scroll);
            // 
            // _trackBar_zv
            // 
            this._trackBar_zv.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this._trackBar_zv.Dock = System.Windows.Forms.DockStyle.Fill;
            this._trackBar_zv.Location = new System.Drawing.Point(147, 161);
            this._trackBar_zv.Margin = new System.Windows.Forms.Padding(0);
            this._trackBar_zv.Maximum = 255;
            this._trackBar_zv.Name = "_trackBar_zv";
            this._trackBar_zv.Orientation = System.Windows.Forms.Orientation.Vertical;
            this._trackBar_zv.Size = new System.Drawing.Size(14, 147);
            this._trackBar_zv.SmallChange = 16;
            this._trackBar_zv.TabIndex = 3;
            this._trackBar_zv.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackBar_zv.Value = 255;
            this._trackBar_zv.Scroll += new System.EventHandler(this._trackBar_zv_Scroll);
            // 
            // _pictureBox_xy
            // 
            this._pictureBox_xy.BackColor = System.Drawing.Color.Black;
            this._pictureBox_xy.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._pictureBox_xy.Cursor = System.Windows.Forms.Cursors.Cross;
            this._pictureBox_xy.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pictureBox_xy.Location = new System.Drawing.Point(5, 5);
            this._pictureBox_xy.Margin = new System.Windows.Forms.Padding(5);
            this._pictureBox_xy.Name = "_pictureBox_xy";
            this._pictureBox_xy.Size = new System.Drawing.Size(137, 137);
            this._pictureBox_xy.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this._pictureBox_xy.TabIndex = 4;
            this._pictureBox_xy.TabStop = false;
            this._pictureBox_xy.Paint += new System.Windows.Forms.PaintEventHandler(this._pictureBox_xy_Paint);
            this._pictureBox_xy.MouseClick += new System.Windows.Forms.MouseEventHandler(this._pictureBox_xy_MouseClick);
            // 
            // _pictureBox_yz
            // 
            this._pictureBox_yz.BackColor = System.Drawing.Color.Black;
            this._pictureBox_yz.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._pictureBox_yz.Cursor = System.Windows.Forms.Cursors.Cross;
            this._pictureBox_yz.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pictureBox_yz.Location = new System.Drawing.Point(166, 5);
            this._pictureBox_yz.Margin = new System.Windows.Forms.Padding(5);
            this._pictureBox_yz.Name = "_pictureBox_yz";
            this._pictureBox_yz.Size = new System.Drawing.Size(137, 137);
            this._pictureBox_yz.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this._pictureBox_yz.TabIndex = 5;
            this._pictureBox_yz.TabStop = false;
            this._pictureBox_yz.Paint += new System.Windows.Forms.PaintEventHandler(this._pictureBox_yz_Paint);
            this._pictureBox_yz.MouseClick += new System.Windows.Forms.MouseEventHandler(this._pictureBox_yz_MouseClick);
            // 
            // _pictureBox_z
            // 
            this._pictureBox_z.BackColor = System.Drawing.Color.Black;
            this._pictureBox_z.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._pictureBox_z.Cursor = System.Windows.Forms.Cursors.Cross;
            this._pictureBox_z.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pictureBox_z.Location = new System.Drawing.Point(166, 166);
            this._pictureBox_z.Margin = new System.Windows.Forms.Padding(5);
            this._pictureBox_z.Name = "_pictureBox_z";
            this._pictureBox_z.Size = new System.Drawing.Size(137, 137);
            this._pictureBox_z.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this._pictureBox_z.TabIndex = 6;
            this._pictureBox_z.TabStop = false;
            this._pictureBox_z.Paint += new System.Windows.Forms.PaintEventHandler(this._pictureBox_z_Paint);
            this._pictureBox_z.MouseClick += new System.Windows.Forms.MouseEventHandler(this._pictureBox_z_MouseClick);
            // 
            // _pictureBox_zx
            // 
            this._pictureBox_zx.BackColor = System.Drawing.Color.Black;
            this._pictureBox_zx.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._pictureBox_zx.Cursor = System.Windows.Forms.Cursors.Cross;
            this._pictureBox_zx.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pictureBox_zx.Location = new System.Drawing.Point(5, 166);
            this._pictureBox_zx.Margin = new System.Windows.Forms.Padding(5);
            this._pictureBox_zx.Name = "_pictureBox_zx";
            this._pictureBox_zx.Size = new System.Drawing.Size(137, 137);
            this._pictureBox_zx.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this._pictureBox_zx.TabIndex = 7;
            this._pictureBox_zx.TabStop = false;
            this._pictureBox_zx.Paint += new System.Windows.Forms.PaintEventHandler(this._pictureBox_zx_Paint);
            this._pictureBox_zx.MouseClick += new System.Windows.Forms.MouseEventHandler(this._pictureBox_zx_MouseClick);
            // 
            // _label_color
            // 
            this._label_color.AutoSize = true;
            this._label_color.BackColor = System.Drawing.Color.Black;
            this._label_color.Dock = System.Windows.Forms.DockStyle.Fill;
            this._label_color.Location = new System.Drawing.Point(149, 149);
            this._label_color.Margin = new System.Windows.Forms.Padding(2);
            this._label_color.Name = "_label_color";
            this._label_color.Size = new System.Drawing.Size(10, 10);
            this._label_color.TabIndex = 4;
            this._label_color.Click += new System.EventHandler(this._label_color_Click);
            // 
            // ColorBrowserForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(308, 428);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ColorBrowserForm";
            this.UseStrictSelection = true;
            this.Text = "Select Color";
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.tableLayoutPanel2, 0);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_r)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_g)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_b)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_h)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_s)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDown_v)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_x)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_y)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_zh)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackBar_zv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_xy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_yz)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_z)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_zx)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        /// <summary>
        /// The x and zv sliders start at 255, which under their inverted reading means x=0 and z=0.
        /// </summary>
        private System.Windows.Forms.TrackBar _trackBar_x;
        private System.Windows.Forms.TrackBar _trackBar_y;
        private System.Windows.Forms.TrackBar _trackBar_zh;
        private System.Windows.Forms.TrackBar _trackBar_zv;
        private System.Windows.Forms.Label _label_r;
        private System.Windows.Forms.Label _label_b;
        private System.Windows.Forms.Label _label_g;
        private System.Windows.Forms.Label _label_h;
        private System.Windows.Forms.Label _label_s;
        private System.Windows.Forms.Label _label_v;
        /// <summary>
        /// The designer gives each box a range of 0–255. RefreshColor writes RGB back in display
        /// form, inverted in CMY mode.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _numericUpDown_r;
        private System.Windows.Forms.NumericUpDown _numericUpDown_g;
        private System.Windows.Forms.NumericUpDown _numericUpDown_b;
        private System.Windows.Forms.NumericUpDown _numericUpDown_h;
        private System.Windows.Forms.NumericUpDown _numericUpDown_s;
        private System.Windows.Forms.NumericUpDown _numericUpDown_v;
        private System.Windows.Forms.Label _label_name;
        private System.Windows.Forms.TextBox _textBox_hex;
        /// <summary>
        /// All planes stretch their 256-pixel bitmaps to the box (StretchImage), which is why
        /// clicks are rescaled to 0–255 by _ReSize.
        /// </summary>
        private System.Windows.Forms.PictureBox _pictureBox_xy;
        private System.Windows.Forms.PictureBox _pictureBox_yz;
        private System.Windows.Forms.PictureBox _pictureBox_z;
        private System.Windows.Forms.PictureBox _pictureBox_zx;
        /// <summary>
        /// Holds nine items, three models times three axis rotations. The selection handler reads
        /// the model as index/3.
        /// </summary>
        private System.Windows.Forms.ComboBox _comboBox_mode;
        private System.Windows.Forms.Label _label_color;
    }
}
