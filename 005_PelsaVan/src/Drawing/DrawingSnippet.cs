/*
 * Holds drawing helpers. FontData and PenData keep the plain values of a Font or Pen in
 * serializable structs, and ToFont or ToPen rebuild a new object from them. DrawingItems keeps
 * shared default font, format, colour, brush and pen. MetaImageBuilder records drawing into an
 * enhanced metafile that is backed either by its own memory stream or by a Metafile passed in.
 * While its Graphics is open, it can be drawn on; Finalize, GetBuffer and WriteTo close that
 * Graphics before the recorded data is read.
 */
using System;
using System.Runtime.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace PelsaVan.Drawing
{
    /// <summary>
    /// <see cref="Font"/>の データ型と値だけを保持する構造体
    /// <para>フォントはプロセス外でも永続化のため</para>
    /// </summary>
    [Serializable]
    public struct FontData
    {
        /// <summary> フォント ファミリの名前 </summary>
        private readonly string FamilyName;
        /// <summary> フォントサイズ </summary>
        private readonly float Size;
        /// <summary> フォントの書体 </summary>
        private readonly FontStyle Style;
        /// <summary> 描画単位 </summary>
        private readonly int _unit;
        /// <summary> GDI 文字セット </summary>
        private readonly byte _gdiCharSet;
        /// <summary> GDI 縦書きフォント </summary>
        private readonly bool _gdiVerticalFont;

        public bool IsValid
        {
            get
            {
                // A default FontData has a null family name, so it counts as invalid and ToFont
                // returns null for it.
                return this.FamilyName != null;
            }
        }
        /// <summary>
        /// 参考にしたオブジェクトをコピーする
        /// </summary>
        /// <param name="font"></param>
        public FontData( Font font )
        {
            Checker.ArgumentNotNull ( font );
            FamilyName = font.FontFamily.Name;
            Size  = font.Size ;
            Style = font.Style;
            // The unit is stored as an int and cast back to GraphicsUnit in ToFont.
            _unit = (int)font.Unit;
            _gdiCharSet = font.GdiCharSet;
            _gdiVerticalFont = font.GdiVerticalFont;
        }
        public Font ToFont()
        {
            if (IsValid)
            {
                // Each call creates a new Font, which the caller then owns and disposes.
                var font = new Font(FamilyName, Size, Style, (GraphicsUnit)_unit, _gdiCharSet, _gdiVerticalFont);
                return font;
            }
            return null;
        }
    }
    /// <summary>
    /// <see cref="System.Drawing.Pen"/>の データ型と値だけを保持する構造体
	/// <para>ペンはプロセス外でも永続化のため</para>
    /// </summary>
    [Serializable]
    public struct PenData
    {
        /// <summary>
        /// 有効なパラメータの場合は <see cref="ToPen"/> が使用可能です
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A default PenData has width 0, so ToPen returns null for it.
                return this.Width > 0;
            }
        }
        /// <summary> ペンの色 </summary>
        private readonly Color Color;
        /// <summary>
        /// ペイントする図形に対するペンの幅です。この値はペンの単位で格納されます。既定値は 1.0 です。
        /// </summary>
        private readonly float Width;
        /// <summary>
        /// 閉じた図形線の始点に合わせたペンが使用する書式設定を表す線分キャップ スタイルを取得
        /// </summary>
        /// <exception cref="ArgumentException">指定されたラインキャップを、閉じた図形線の始点で使用することはできません。</exception>
        private readonly LineCap StartStyle;
        /// <summary>
        /// 閉じた図形線の終点に合わせたペンが使用する線分キャップ スタイルを表すLineCap 列挙型のメンバーを取得
        /// <para>新しいライン キャップの書式設定を持つ Pen</para>
        /// </summary>
        /// <exception cref="ArgumentException">指定されたラインキャップを、閉じた図形線の終点で使用することはできません。</exception>
        private readonly LineCap EndStyle;
        /// <summary> このペンで描画した破線の書式設定を表すDashStyle列挙値を取得※ </summary>
        /// <value> <see cref="Pen"/> の破線書式を表す <see cref="DashStyle"/> の値。 </value>
        private readonly DashStyle DashStyle;

        /// <summary>
        /// 参考になるパラメータをペン情報にして保持する
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="pen"/> が null です</exception>
        public PenData(Pen pen)
        {
            Checker.ArgumentNotNull(pen);
            this.StartStyle = pen.StartCap;
            this.EndStyle = pen.EndCap;
            this.DashStyle = pen.DashStyle;
            this.Width = pen.Width;
            this.Color = pen.Color;
        }
        /// <summary>
        /// 格納しているデータでペンを生成します
        /// </summary>
        public Pen ToPen()
        {
            // Only colour, width, the start and end caps and the dash style are carried over;
            // other pen settings take their Pen defaults.
            if (this.IsValid) { return new Pen(this.Color, this.Width) { StartCap = this.StartStyle, EndCap = this.EndStyle, DashStyle = this.DashStyle, }; }
            return null;
        }
    }
    /// <summary>
    /// 適当にデフォルトで使っていそうな情報を記憶しておくところ
    /// </summary>
    public static class DrawingItems
	{
        /// <summary>
        /// フォント描画に利用されるファミリ
        /// </summary>
        public static FontFamily DefaultFamily { get { return __default_family; } set { __default_family = value ?? __default_family; __default_font = __default_font.ChangeFamily(__default_family); } }
        /// <summary>
        /// とりあえず参照されます :引用
        /// </summary>
        public static Font DefaultFont { get { return __default_font; } set { __default_font = value ?? __default_font; } }
        /// <summary>
        /// 文字列中のすべてのルールが重なります
        /// </summary>
        public static StringFormat DefaultFormat { get { return __default_format; } }
        /// <summary>
        /// 色をデフォに使っておこう
        /// </summary>
        public static Color DefaultColor { get { return __default_color; } set { __default_color = value; __default_brush.Color = __default_color; __default_pen.Color = __default_color; } }
        /// <summary>
        /// 「べったりペイント」
        /// </summary>
        public static SolidBrush DefaultBrush { get { return __default_brush; } }
        /// <summary>
        /// 線描きますよ
        /// </summary>
        public static Pen DefaultPen { get { return __default_pen; } }
        /// <summary> 共通で利用されるフォントッファミリ </summary>
        static FontFamily __default_family = FontFamily.GenericMonospace;
        /// <summary> デフォルトで利用されるフォント </summary>
        static Font __default_font = new Font(__default_family, 12F);
        /// <summary> デフォルト文字列書式 </summary>
        static readonly System.Drawing.StringFormat __default_format = new System.Drawing.StringFormat();
        /// <summary> デフォルト色 </summary>
        static Color __default_color = Color.Black;
        /// <summary> デフォルト色ブラシ </summary>
        readonly static SolidBrush __default_brush = new SolidBrush(__default_color);
        /// <summary> デフォルト色ペン </summary>
        readonly static Pen __default_pen = new Pen(__default_color, 1e-1f);
    }

    #region MetaFile

    /// <summary>
    /// 追記可能状態のメタファイルを扱います
    /// </summary>
    [Serializable]
    public class MetaImageBuilder : IDisposable, IDeserializationCallback
    {
        /// <summary>
        /// 描画に使われる事が無ければ、初期化時に十分な大きさのサイズを確保してください
        /// <para>必ずdisposeを呼んでください</para>
        /// </summary>
        /// <param name="baseForm"></param>
        private Metafile MakeMetaFile(Form baseForm = null)
        {
            // Requires the memory stream, which only the Form-based constructor creates, and it
            // creates it before calling this method.
            Checker.StateTrue(this._memory_stream != null);
            // Remembers whether the form was created here, so that only such a temporary form is
            // disposed at the end.
            var ownForm = baseForm == null;
            baseForm = baseForm ?? new Form();
            var g = baseForm.CreateGraphics();
            // The device context gives the new metafile its reference device. It is released, and
            // the Graphics disposed, once the Metafile exists.
            var Hdc = g.GetHdc();
            // EmfPlusDual records both EMF+ and plain EMF records into the stream.
            var meta = new Metafile(this._memory_stream, Hdc, EmfType.EmfPlusDual);
            g.ReleaseHdc(Hdc);
            g.Dispose();
            if (ownForm) { baseForm.Dispose(); }
            return meta;
        }

        private void SetGraphics()
        {
            // Any exception leaves _g null, so IsEditable turns false instead of an exception
            // reaching the caller.
            try { _g = Graphics.FromImage(this._meta_file); }
            catch (Exception) { _g = null; }
        }

        // メタファイルシリアライズは出来ません。
        // データを再生成して復元します。
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // _g is not serialized, so after deserialization a new Graphics has to be opened on
            // the restored metafile.
            SetGraphics();
        }
        public MetaImageBuilder(Form baseForm = null)
        {
            // The stream is assigned before MakeMetaFile, which checks that it is present.
            _memory_stream = new System.IO.MemoryStream();
            _meta_file = MakeMetaFile(baseForm);
            SetGraphics();
        }
        /// <exception cref="ArgumentNullException"><paramref name="meta"/> が null 参照です。</exception>
        public MetaImageBuilder(Metafile meta)
        {
            // This path has no memory stream, so GetBuffer returns null and WriteTo always goes
            // through Metafile.Save.
            Checker.ArgumentNotNull(meta);
            _meta_file = meta;
            SetGraphics();
        }

        /// <summary>
        /// A Graphics cannot be serialized; OnDeserialization recreates it.
        /// </summary>
        [NonSerialized]
        private Graphics _g;

        /// <summary>
        /// 直接編集可能な<see cref="System.Drawing.Graphics"/>を取得できます。nullが入っていたら編集できません
        /// </summary>
        public Graphics Graphics { get { return _g; } }
        /// <summary>
        /// 編集可能です <see cref="Graphics"/> も参照できます
        /// </summary>
        public bool IsEditable { get { return !(_g == null); } }
        readonly System.IO.MemoryStream _memory_stream;
        readonly Metafile _meta_file;
        /// <returns>.emf形式</returns>
        public byte[] GetBuffer()
        {
            // Finalize disposes the Graphics first, so the recorded data is in the stream before
            // it is read. GetBuffer returns the stream's whole internal array, whose bytes past
            // the stream's Length are unused capacity.
            this.Finalize();
            if (this._memory_stream == null) { return null; }
            return this._memory_stream.GetBuffer();
        }
        public Metafile Finalize()
        {
            // Setting _g to null makes repeated calls harmless and turns IsEditable false.
            if (_g != null) { _g.Dispose(); _g = null; }
            return _meta_file;
        }
        /// <summary>
        /// 指定した形式で指定したストリームに、<see cref="System.Drawing.Image"/> を保存します。
        /// </summary>
        /// <param name="stream">
        /// <see cref="System.Drawing.Image"/> の保存先の <see cref="System.IO.Stream"/>。
        /// </param>
        /// <param name="format">
        /// <see cref="System.Drawing.Image"/> の保存に使用する書式を表す
        /// <see cref="System.Drawing.Imaging.ImageFormat"/>。
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> が null 参照です。</exception>
        public void WriteTo(System.IO.Stream stream, System.Drawing.Imaging.ImageFormat format = null)
        {
            Checker.ArgumentNotNull(stream);
            this.Finalize();
            // For no format, Emf or Wmf, the recorded stream bytes are written as they are, up to
            // the stream's Length only. Any other format is converted by Metafile.Save.
            if (this._memory_stream != null && (format == null || format.Equals(System.Drawing.Imaging.ImageFormat.Emf) || format.Equals(System.Drawing.Imaging.ImageFormat.Wmf)))
            {
                stream.Write(this._memory_stream.GetBuffer(), 0, (int)this._memory_stream.Length);
            }
            else { _meta_file.Save(stream, format ?? System.Drawing.Imaging.ImageFormat.Emf); }
            // After writing, a new Graphics is opened; if that throws, the builder stays not
            // editable.
            this.SetGraphics();
        }
        /// <summary>
        /// このインスタンスを使用して確保しているリソースをすべて解放します。
        /// </summary>
        public void Dispose()
        {
            // The Graphics is disposed first so that recording ends, then the metafile, and last
            // the stream it writes into.
            if ( this._g                  != null ) { this._g.Dispose ( );                    }
            if ( this._meta_file          != null ) { this._meta_file.Dispose ( );            }
            if ( this._memory_stream      != null ) { this._memory_stream.Dispose ( );        }
        }
        public override string ToString()
        {
            string ret;
            try
            {
                ret = "[Meta File";
                if (this._meta_file != null) { ret += " : " + this._meta_file.Width + "x" + this._meta_file.Height; }
                if (this._memory_stream != null) { ret += " : " + this._memory_stream.Length + "Byte"; }
                ret += "]";
            }
            catch (Exception) { ret = "[Meta File Not Finalized]"; }
            return ret;
        }
    }
    #endregion
}
