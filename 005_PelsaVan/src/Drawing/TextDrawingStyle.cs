/*
 * Stores the font, a solid brush for the text colour, alignment, StringFormatFlags and rotation
 * used to draw text. Serialization is custom: GetObjectData turns the font into FontData and the
 * brush into its Color, and the private constructor rebuilds both from them. The style owns the
 * font and brush it holds and disposes both in Dispose. Size, Style and Family go through SetFont,
 * which creates a new Font.
 */
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// 文字描画スタイルを格納する
    /// </summary>
    [Serializable, KnownType("GetKnownTypes")]
    public sealed class TextDrawingStyle : ISerializable, IDisposable
    {
        /// <summary> デフォルト描画単位 </summary>
        private const GraphicsUnit __default_unit = GraphicsUnit.Pixel;
        #region シリアライズ名
        /// <summary> フォント情報シリアライズ名 </summary>
        private const string __font = "Font";
        /// <summary> 色情報シリアライズ名 </summary>
        private const string __color = "Color";
        /// <summary> 配置情報シリアライズ名 </summary>
        private const string __align = "Alignment";
        /// <summary> 文字列書式情報シリアライズ名 </summary>
        private const string __format = "Format";
        /// <summary> 回転シリアライズ名 </summary>
        private const string __rotation = "Rotation";
        #endregion
        /// <summary> フォントオブジェクト </summary>
        private Font _font;
        /// <summary> ブラシオブジェクト </summary>
        private SolidBrush _brush;
        /// <summary> 配置情報 </summary>
        private TextAlignment _align;
        /// <summary> 文字列書式情報 </summary>
        private StringFormatFlags _format;
        /// <summary> 回転情報 </summary>
        private RotateFlipType _rotation;

        #region 実装

        /// <summary>
        /// The KnownType attribute names this method by string. It lists the two types that
        /// GetObjectData stores as values, FontData and Color.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(FontData);
            yield return typeof(Color);
        }

        public void Dispose()
        {
            // The font from the constructor or the Font setter is disposed here, even though the
            // caller supplied it. A font replaced through the setter or SetFont is not disposed by
            // this class.
            _font.Dispose();
            _brush.Dispose();
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The Font itself is not stored, only its FontData: family name, size, style, unit,
            // character set and vertical flag.
            info.AddValue(__font, new FontData(_font));
            // Only the brush colour is kept; the deserializing constructor creates a new
            // SolidBrush from it.
            info.AddValue(__color, _brush.Color);
            info.AddValue(__align, _align);
            info.AddValue(__format, _format);
            info.AddValue(__rotation, _rotation);
        }
        #endregion

        /// <summary> デシリアライズ用のコンストラクタ </summary>
        private TextDrawingStyle(SerializationInfo info, StreamingContext context)
        {
            // ToFont returns null for an invalid FontData, which would leave _font null.
            _font = SerializableFunction.Get<FontData>(info, __font).ToFont();
            _brush = new SolidBrush(SerializableFunction.Get<Color>(info, __color));
            // The keys match those written in GetObjectData; a renamed constant would break
            // reading data written earlier.
            SerializableFunction.Get(info, __align, out _align);
            SerializableFunction.Get(info, __format, out _format);
            SerializableFunction.Get(info, __rotation, out _rotation);
        }

        /// <summary>
        /// <see cref="PelsaVan.Drawing.TextDrawingStyle"/> クラスのインスタンスを初期化します
        /// </summary>
        /// <param name="font">フォント</param>
        /// <param name="color">色</param>
        /// <param name="align">文字列配置</param>
        /// <param name="format">文字列書式オプション</param>
        /// <param name="rotation">描画回転情報</param>
        public TextDrawingStyle(Font font, Color? color = null, TextAlignment align = PelsaVan.Text.TextAlignment.LeftTop, StringFormatFlags format = 0, RotateFlipType rotation = RotateFlipType.RotateNoneFlipNone)
        {
            Checker.ArgumentNotNull(font);
            // The caller's Font instance is kept as it is and is disposed along with this style.
            _font = font;
            // A missing colour gives black text.
            _brush = new SolidBrush(color ?? Color.Black);
            _align = align;
            _format = format;
            _rotation = rotation;
        }

        /// <summary>
        /// <see cref="PelsaVan.Drawing.TextDrawingStyle"/> クラスのインスタンスを特定のパラメータで初期化します
        /// </summary>
        /// <param name="unit">描画単位</param>
        /// <param name="size">フォントサイズ 未指定はデフォルトフォント情報</param>
        /// <param name="style">フォントの書体</param>
        /// <param name="family">フォント ファミリの名前</param>
        /// <param name="color">色</param>
        /// <param name="align">文字列配置</param>
        /// <param name="format">文字列書式オプション</param>
        /// <param name="rotation">描画回転情報</param>
        public TextDrawingStyle(GraphicsUnit unit, float size = float.NaN, FontStyle style = FontStyle.Regular, FontFamily family = null, Color? color = null, TextAlignment align = PelsaVan.Text.TextAlignment.LeftTop, StringFormatFlags format = 0, RotateFlipType rotation = RotateFlipType.RotateNoneFlipNone)
        {
            // NaN, zero or a negative size falls back to DrawingItems.DefaultFont.Size, for
            // example 12 while that default keeps its initial 12F. Only the number is taken, and
            // it is read in the unit passed here.
            if (float.IsNaN(size) || size <= 0) { size = DrawingItems.DefaultFont.Size; }
            _font = new Font(family ?? DrawingItems.DefaultFont.FontFamily, size, style, unit);
            _brush = new SolidBrush(color ?? Color.Black);
            _align = align;
            _format = format;
            _rotation = rotation;
        }
        #region プロパティ

        /// <summary>
        /// 保持しているフォント オブジェクト
        /// </summary>
        public Font Font
        {
            get { return _font; }
            // The new font is stored as it is: no null check, and the old font is not disposed.
            set { _font = value; }
        }

        /// <summary>
        /// 保持ブラシ オブジェクト
        /// </summary>
        public SolidBrush Brush { get { return _brush; } }

        /// <summary>
        /// 文字配置情報
        /// </summary>
        public TextAlignment Alignment
        {
            get { return _align; }
            set { _align = value; }
        }

        /// <summary>
        /// 文字描画の追加情報
        /// </summary>
        public StringFormatFlags Format
        {
            get { return _format; }
            set { _format = value; }
        }

        /// <summary>
        /// 描画回転情報
        /// </summary>
        public RotateFlipType Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        #endregion

        #region フォントへのアクセス
        /// <summary>
        /// フォントを書き換える
        /// </summary>
        /// <param name="size">フォントサイズ</param>
        /// <param name="style">フォントの書体</param>
        /// <param name="family">フォント ファミリの名前</param>
        public void SetFont(float size = float.NaN, FontStyle? style = null, FontFamily family = null)
        {
            // NaN or a size of zero or less keeps the current size, and a null style or family
            // keeps the current one. The unit always stays the same. Every call makes a new Font
            // and leaves the previous one undisposed.
            if (float.IsNaN(size) || size <= 0) { size = _font.Size; }
            _font = new Font(family ?? _font.FontFamily, size, style ?? _font.Style, _font.Unit);
        }
        #endregion

        #region ブラシへのアクセス
        /// <summary> 文字列の色を表す色情報 </summary>
        public Color Color
        {
            get { return _brush.Color; }
            set
            {
                // If setting the colour throws ArgumentException, a new brush replaces the old
                // one. Callers still holding the earlier Brush reference then keep the old colour.
                try { _brush.Color = value; } catch (ArgumentException) { _brush = new SolidBrush(value); }
            }
        }
        #endregion

        #region フォントへのプロキシ
        /// <summary> ポイント単位のフォントサイズ </summary>
        public float Point { get { return _font.SizeInPoints; } }
        /// <summary> フォント描画サイズ </summary>
        public float Height { get { return _font.GetHeight(); } }

        /// <summary>
        /// フォントのサイズ
        /// </summary>
        public float Size
        {
            get { return _font.Size; }
            // A value of zero or less, or NaN, leaves the size unchanged, because SetFont treats
            // it as "keep current".
            set { this.SetFont(size: value); }
        }

        /// <summary>
        /// フォントの書体
        /// </summary>
        public FontStyle Style
        {
            get { return _font.Style; }
            // Family, unit and size are kept; only the style changes through a new Font.
            set { this.SetFont(style: value); }
        }

        /// <summary>
        /// フォントのファミリ
        /// </summary>
        public FontFamily Family
        {
            get { return _font.FontFamily; }
            // Setting null keeps the current family, since SetFont falls back to it.
            set { this.SetFont(family: value); }
        }
        #endregion
    }
}
