/*
 * Keeps a 32-bit ARGB bitmap together with a managed byte array that holds a copy of its pixels,
 * so single pixels can be read and written without locking the bitmap each time. GetPixel,
 * SetPixel, the indexer and Filter work only on the array. The Bitmap property and
 * BeginGraphicsEdit copy the array into the bitmap. EndGraphicsEdit copies the bitmap back into
 * the array. After drawing through the Graphics from BeginGraphicsEdit, EndGraphicsEdit must run
 * before the next pixel access, or the next copy into the bitmap overwrites the drawing with the
 * older array.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// <see cref = "System.Drawing.Bitmap" /> を直接編集するためのクラスです。
    /// </summary>
    public class BitmapBuilder : IDisposable
    {
        /// <summary> ピクセルあたりのバイト数(4byte) </summary>
        private const int __picel_byte = 4;
        /// <summary> ピクセルのデータ型 </summary>
        private const PixelFormat __picel_format = PixelFormat.Format32bppArgb;

        /// <summary> 内部のビットマップ </summary>
        private readonly Bitmap _bmp;
        /// <summary> 内部のビットマップのメモリ レイアウト </summary>
        private readonly Rectangle _bmp_rect;
        /// <summary> 内部のビットマップのアドレスコピー </summary>
        private readonly byte[] _rgb_byte;

        /// <summary>
        /// 内部で保持するビットマップを編集できるビルダーを作成する
        /// </summary>
        /// <param name="width">横幅</param>
        /// <param name="height">縦幅</param>
        public BitmapBuilder(int width, int height)
        {
            _bmp = new Bitmap(width, height, __picel_format);
            _bmp_rect = new Rectangle(0, 0, _bmp.Width, _bmp.Height);
            // Each pixel takes 4 bytes and rows follow each other with no padding, because a 32bpp
            // row is already a multiple of 4 bytes; a 3x2 image needs 24 bytes.
            _rgb_byte = new byte[_bmp.Width * _bmp.Height * __picel_byte];
            // Setting every byte to 0xff afterwards makes the array start as opaque white
            // (A=R=G=B=255). The bitmap keeps its own pixels until the first copy back into it.
            this.BitmapToByte();
            for (int i = 0; i < _rgb_byte.Length; i++) { _rgb_byte[i] = 0xff; }
        }

        /// <summary>
        /// 内部で保持するビットマップ
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                // The array is pushed into the bitmap first, so the returned object shows every
                // SetPixel and Filter change. It is the internal instance, so it becomes unusable
                // after Dispose.
                this.ByteToBitmap();
                return _bmp;
            }
        }

        public Graphics BeginGraphicsEdit()
        {
            // Syncing first means GDI+ drawing starts from the current array contents. The caller
            // disposes the returned Graphics and then calls EndGraphicsEdit.
            this.ByteToBitmap();
            var g = Graphics.FromImage(_bmp);
            return g;
        }

        public void EndGraphicsEdit()
        {
            // Without this read-back, the next Bitmap get or BeginGraphicsEdit would replace the
            // drawing with the older array.
            this.BitmapToByte();
        }

        /// <summary> BitmapからByteへのコピーを行う </summary>
        private void BitmapToByte()
        {
            // The lock gives Scan0, the start of the top row. The whole image is copied in one
            // block, which relies on the unpadded 4-byte rows.
            var dat = _bmp.LockBits(_bmp_rect, ImageLockMode.ReadOnly, _bmp.PixelFormat);
            var bmpPtr = dat.Scan0;

            int rgbLength = _bmp.Width * _bmp.Height * __picel_byte;
            Marshal.Copy(bmpPtr, _rgb_byte, 0, rgbLength);

            // The lock must be released before GDI+ can use the bitmap again.
            _bmp.UnlockBits(dat);
        }

        /// <summary> ByteからBitmapへのコピーを行う </summary>
        private void ByteToBitmap()
        {
            // WriteOnly is enough because every byte of the locked area is overwritten from the
            // array.
            var dat = _bmp.LockBits(_bmp_rect, ImageLockMode.WriteOnly, _bmp.PixelFormat);
            var bmpPtr = dat.Scan0;

            Marshal.Copy(_rgb_byte, 0, bmpPtr, _rgb_byte.Length);

            _bmp.UnlockBits(dat);
        }

        /// <summary>
        /// 指定したピクセルの値を取得、設定する
        /// </summary>
        /// <param name="x">横方向</param>
        /// <param name="y">縦方向</param>
        /// <returns></returns>
        public int this[int x, int y]
        {
            get
            {
                byte a, r, g, b;
                this.GetPixel(x, y, out a, out r, out g, out b);
                // Packs in the same layout as Color.ToArgb; with a=0xFF, r=0x10, g=0x20, b=0x30
                // the result is 0xFF102030, which is negative as an int.
                int argb = (a << 24) | (r << 16) | (g << 8) | b;
                return argb;
            }
            set
            {
                // Masking after each shift removes the sign bits that the arithmetic shift brings
                // in for negative values, so 0xFF102030 gives a=0xFF again.
                byte a = (byte)((value >> 24) & 0xff);
                byte r = (byte)((value >> 16) & 0xff);
                byte g = (byte)((value >> 8) & 0xff);
                byte b = (byte)((value >> 0) & 0xff);
                this.SetPixel(x, y, a, r, g, b);
            }
        }

        /// <summary>
        /// 指定した座標のインデックスを探す
        /// </summary>
        /// <param name="x">横方向</param>
        /// <param name="y">縦方向</param>
        /// <returns></returns>
        private int Argbindex(int x, int y)
        {
            // Row-major offset: with width 10, the point x=3, y=2 gives (2*10+3)*4 = 92. No range
            // check is made, so callers keep x and y inside the image, for example with
            // SetInnerRange.
            int index = (y * _bmp_rect.Width + x) * __picel_byte;
            return index;
        }

        /// <summary>
        /// 指定したピクセルの値を取得する
        /// </summary>
        /// <param name="x">横方向</param>
        /// <param name="y">縦方向</param>
        /// <param name="a">透明度</param>
        /// <param name="r">色(赤)</param>
        /// <param name="g">色(緑)</param>
        /// <param name="b">色(青)</param>
        public void GetPixel(int x, int y, out byte a, out byte r, out byte g, out byte b)
        {
            var index = Argbindex(x, y);
            // In memory a Format32bppArgb pixel is stored as B, G, R, A, so alpha is the byte at
            // offset 3 and blue is the byte at offset 0.
            a = _rgb_byte[index + 3];
            r = _rgb_byte[index + 2];
            g = _rgb_byte[index + 1];
            b = _rgb_byte[index + 0];
        }

        /// <summary>
        /// 指定したピクセルの値を取得する
        /// </summary>
        /// <param name="x">横方向</param>
        /// <param name="y">縦方向</param>
        /// <param name="r">色(赤)</param>
        /// <param name="g">色(緑)</param>
        /// <param name="b">色(青)</param>
        public void GetPixel(int x, int y, out byte r, out byte g, out byte b)
        {
            var index = Argbindex(x, y);
            r = _rgb_byte[index + 2];
            g = _rgb_byte[index + 1];
            b = _rgb_byte[index + 0];
        }

        /// <summary>
        /// 指定したピクセルの値を設定する
        /// </summary>
        /// <param name="x">横方向</param>
        /// <param name="y">縦方向</param>
        /// <param name="a">透明度</param>
        /// <param name="r">色(赤)</param>
        /// <param name="g">色(緑)</param>
        /// <param name="b">色(青)</param>
        public void SetPixel(int x, int y, byte a, byte r, byte g, byte b)
        {
            var index = Argbindex(x, y);
            _rgb_byte[index + 3] = a;
            _rgb_byte[index + 2] = r;
            _rgb_byte[index + 1] = g;
            _rgb_byte[index + 0] = b;
        }

        /// <summary>
        /// 指定したピクセルの値を設定する
        /// </summary>
        /// <param name="x">横方向</param>
        /// <param name="y">縦方向</param>
        /// <param name="r">色(赤)</param>
        /// <param name="g">色(緑)</param>
        /// <param name="b">色(青)</param>
        public void SetPixel(int x, int y, byte r, byte g, byte b)
        {
            var index = Argbindex(x, y);
            // The alpha byte is left untouched, so the pixel keeps its earlier transparency, which
            // is 0xff after construction.
            _rgb_byte[index + 2] = r;
            _rgb_byte[index + 1] = g;
            _rgb_byte[index + 0] = b;
        }

        /// <summary>
        /// すべてのピクセルをフィルタで書き換える
        /// </summary>
        /// <param name="filter">ピクセルごとに呼ばれるフィルタ</param>
        public void Filter(FilterMethod filter)
        {
            // Visits rows top to bottom and each row left to right. The filter gets references
            // into the array, so its changes land in place and reach the bitmap on the next copy
            // into it.
            for (int y = 0; y < _bmp_rect.Height; y++)
                for (int x = 0; x < _bmp_rect.Width; x++)
                {
                    var index = Argbindex(x, y);
                    filter(x, y, ref _rgb_byte[index + 3], ref _rgb_byte[index + 2], ref _rgb_byte[index + 1], ref _rgb_byte[index + 0]);
                }
        }

        /// <summary>
        /// 有効範囲内に収める
        /// </summary>
        /// <param name="x">横方向</param>
        /// <param name="y">縦方向</param>
        public void SetInnerRange(ref int x, ref int y)
        {
			// Limit gets 0 and the last valid index of each axis, which keeps the coordinates
			// where Argbindex can address them.
			x = x.Limit ( 0 , _bmp_rect.Width  - 1 );
			y = y.Limit ( 0 , _bmp_rect.Height - 1 );
        }

        /// <summary>
        /// Only the bitmap holds unmanaged resources; the byte array is left to the garbage
        /// collector.
        /// </summary>
        public void Dispose() { _bmp.Dispose(); }
    }
}
