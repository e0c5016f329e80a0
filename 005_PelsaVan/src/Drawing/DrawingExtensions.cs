/*
 * Extension methods over System.Drawing that measure, align and draw text and images, draw lines
 * and star polygons, derive fonts, and do small geometry on rectangles, points and sizes. Rotation
 * works with signed sizes: Rotate turns a size into one whose negative parts extend left or up
 * from the anchor, Align shifts the anchor to match, and DrawImage maps the image onto a
 * three-point parallelogram. Rotated text is drawn into a bitmap at the origin by the textHeight
 * overload and then placed by DrawImage. Missing fonts, brushes and pens fall back to DrawingItems
 * defaults, and some methods change the shared DefaultFormat and DefaultPen, so those settings
 * carry over to later calls.
 */
using PelsaVan.Text;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using TextRange = System.Drawing.RectangleF;



namespace PelsaVan.Drawing
{
  public static class DrawingExtensions
  {
    /// <summary>
    /// Both members just forward to object, and EditorBrowsable hides them from completion lists on
    /// this static class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)] new public static bool Equals( object objA, object objB ) => object.Equals( objA, objB );
    [EditorBrowsable(EditorBrowsableState.Never)] new public static bool ReferenceEquals( object objA, object objB ) => object.ReferenceEquals( objA, objB );



    #region Metrics, Rotate

    /// <summary>
    /// Keeps the aspect ratio: 200x100 resized to width 50 gives 50x25. A NaN or infinite width
    /// returns the input size unchanged.
    /// </summary>
    public static SizeF ResizeByWidth( this SizeF size, float width )
    {
      if( float.IsNaN( width ) || float.IsInfinity( width ) )
        return size;

      var result = new SizeF( width , size.Height * width / size.Width );
      return result;
    }

    /// <summary>
    /// Same as ResizeByWidth with the axes swapped: 200x100 resized to height 50 gives 100x50.
    /// </summary>
    public static SizeF ResizeByHeight( this SizeF size, float height )
    {
      if( float.IsNaN( height ) || float.IsInfinity( height ) )
        return size;

      var result = new SizeF( size.Width * height / size.Height, height );
      return result;
    }

    /// <summary>
    /// Returns a signed size, where a negative part means the drawn box extends left or up from its
    /// anchor. Rotate90FlipNone on 40x10 gives (-10, 40), a box 10 wide to the left of x and 40
    /// tall below y. Any value not listed returns the size as given.
    /// </summary>
    public static SizeF Rotate( this RotateFlipType rotation, SizeF size )
    {
      switch( rotation )
      {
        case RotateFlipType.Rotate90FlipNone:
          return new SizeF( -size.Height, size.Width );

        case RotateFlipType.Rotate180FlipNone:
          return new SizeF( -size.Width, -size.Height );

        case RotateFlipType.Rotate270FlipNone:
          return new SizeF( size.Height, -size.Width );

        case RotateFlipType.Rotate90FlipX:
          return new SizeF( size.Height, size.Width );

        case RotateFlipType.Rotate180FlipX:
          return new SizeF( size.Width, -size.Height );

        case RotateFlipType.Rotate270FlipX:
          return new SizeF( -size.Height, -size.Width );

        case RotateFlipType.RotateNoneFlipX:
          return new SizeF( -size.Width, size.Height );

        default:
          return size;
      }
    }

    /// <summary>
    /// True only for quarter turns, where the output width and height swap.
    /// </summary>
    public static bool RotateXYChanging( this RotateFlipType rotation )
    {
      switch( rotation )
      {
        case RotateFlipType.Rotate90FlipNone:
        case RotateFlipType.Rotate270FlipNone:
        case RotateFlipType.Rotate90FlipX:
        case RotateFlipType.Rotate270FlipX:
          return true;
      }

      return false;
    }

    /// <summary>
    /// Moves the anchor (x, y) so a box of signed size lands as the alignment asks. For Near and
    /// Top a negative extent pushes the anchor forward by its length, so the box still starts at
    /// the anchor. For Far and Bottom a positive extent pulls it back, so the box ends at the
    /// anchor. Center and Middle subtract half, which centres the box for either sign.
    /// </summary>
    public static void Align( this TextAlignment align, SizeF size, ref float x, ref float y )
    {
      switch( align.Horizontal() )
      {
        case TextAlignment.Near:
          if( size.Width < 0 )
            x = x - size.Width;
          break;

        case TextAlignment.Far:
          if( size.Width > 0 )
            x = x - size.Width;
          break;

        case TextAlignment.Center:
          x = x - size.Width / 2;
          break;
      }

      switch( align.Vertical() )
      {
        case TextAlignment.Top:
          if( size.Height < 0 )
            y = y - size.Height;
          break;

        case TextAlignment.Bottom:
          if( size.Height > 0 )
            y = y - size.Height;
          break;

        case TextAlignment.Middle:
          y = y - size.Height / 2;
          break;
      }

    }

    /// <summary>
    /// The rotated, signed size is written back through ref, and DrawImage uses it as its
    /// three-point extents.
    /// </summary>
    public static void Align( this TextAlignment align, RotateFlipType rotation, ref SizeF size, ref float x, ref float y )
    {
      size = rotation.Rotate( size );
      align.Align( size, ref x, ref y );
    }


    /// <summary>
    /// Computes the rectangle a string would take up without drawing it. When textHeight is given,
    /// the measured size is scaled so its height equals textHeight. Quarter turns swap width and
    /// height. The result always has positive extents, with x and y moved back for Far, Center,
    /// Middle and Bottom.
    /// </summary>
    public static TextRange DrowStringRange( this Graphics g, string s, float x, float y, float textHeight = float.NaN, TextAlignment aligh = TextAlignment.Default, Font font = null, Brush brush = null, RotateFlipType rotation = RotateFlipType.RotateNoneFlipNone )
    {
      font = font ?? DrawingItems.DefaultFont;
      brush = brush ?? DrawingItems.DefaultBrush;
      var size = g.MeasureString( s, font );

      if( float.IsNaN( textHeight ) == false )
        size = size.Mul( textHeight / size.Height );

      if( rotation.RotateXYChanging() )
        size = new SizeF( size.Height, size.Width );

      switch( aligh.Horizontal() )
      {
        case TextAlignment.Far: x -= size.Width; break;
        case TextAlignment.Center: x -= size.Width / 2; break;
      }

      switch( aligh.Vertical() )
      {
        case TextAlignment.Middle: y -= size.Height / 2; break;
        case TextAlignment.Bottom: y -= size.Height; break;
      }

      var result = new TextRange( x, y, size.Width, size.Height );
      return result;
    }

    /// <summary>
    /// Unpacks the style into the main DrowStringRange overload.
    /// </summary>
    public static TextRange DrowStringRange( this Graphics g, string s, float x, float y, TextDrawingStyle style, float textHeight = float.NaN ) => g.DrowStringRange( s, x, y, textHeight, style.Alignment, style.Font, style.Brush, style.Rotation );

    #endregion
    #region Draw String / Image : x,y base

    /// <summary>
    /// The flags are written into the shared DefaultFormat and stay there after the call. The
    /// unscaled measured size decides the aligned anchor.
    /// </summary>
    public static void DrawString( this Graphics g, string s, float x, float y, TextAlignment aligh = TextAlignment.Default, Font font = null, Brush brush = null, StringFormatFlags format = 0 )
    {
      font = font ?? DrawingItems.DefaultFont;
      brush = brush ?? DrawingItems.DefaultBrush;

      DrawingItems.DefaultFormat.FormatFlags = format;

      aligh.Align( g.MeasureString( s, font ), ref x, ref y );
      g.DrawString( s, font, brush, x, y, DrawingItems.DefaultFormat );
    }

    /// <summary>
    /// Scales the font so the measured line height becomes textHeight. A 10pt font measuring 15
    /// tall with textHeight 30 becomes 20pt. NaN or negative heights are rejected by Checker before
    /// any measuring.
    /// </summary>
    public static void DrawString( this Graphics g, string s, float x, float y, float textHeight, TextAlignment aligh = TextAlignment.Default, Font baseFont = null, Brush brush = null, StringFormatFlags format = 0 )
    {
      Checker.ArgumentTrue( !float.IsNaN( textHeight ), 1 );
      Checker.ArgumentTrue( textHeight >= 0, 1 );

      baseFont = baseFont ?? DrawingItems.DefaultFont;


      var size = g.MeasureString( s, baseFont );
      baseFont = baseFont.ChangeSize( baseFont.Size * textHeight / size.Height );
      g.DrawString( s, x, y, aligh, baseFont, brush, format );
    }

    /// <summary>
    /// A NaN textHeight falls back to the font's own line height.
    /// </summary>
    public static void DrawString( this Graphics g, string s, float x, float y, RotateFlipType rotation, float textHeight = float.NaN, TextAlignment aligh = TextAlignment.Default, Font font = null, Brush brush = null, StringFormatFlags format = 0 )
    {
      font = font ?? DrawingItems.DefaultFont;

      if( float.IsNaN( textHeight ) )
        textHeight = font.Height;


      // Text is first drawn into an image at the origin with NearTop alignment, so the whole
      // image can be rotated and aligned by DrawImage. A bitmap serves, since libgdiplus records
      // no metafile and crashes drawing one rotated.
      var measured = g.MeasureString( s, font );
      // The bitmap width scales the measured width by the same ratio as the height, and each side
      // is at least 1 pixel. A string measuring 80x16 with textHeight 24 gives a 120x24 bitmap.
      using( var temp = new Bitmap( Math.Max( 1, (int)Math.Ceiling( measured.Width * textHeight / measured.Height ) ), Math.Max( 1, (int)Math.Ceiling( textHeight ) ) ) )
      {
        using( var tg = Graphics.FromImage( temp ) )
          tg.DrawString( s, 0, 0, textHeight, format: format, aligh: TextAlignment.NearTop, baseFont: font, brush: brush );

        // A null resize makes DrawImage use the bitmap's own pixel size, so alignment and rotation
        // apply to the full rendered text.
        g.DrawImage( temp, x, y, null, aligh, rotation );
      }
    }

    /// <summary>
    /// Shorthand for the rotated overload with a fixed Rotate270FlipNone.
    /// </summary>
    public static void DrawStringRotate( this Graphics g, string s, float x, float y, float textHeight = float.NaN, TextAlignment aligh = TextAlignment.Default, Font font = null, Brush brush = null, StringFormatFlags format = 0 ) => g.DrawString( s, x, y, RotateFlipType.Rotate270FlipNone, textHeight, aligh, font, brush, format );

    /// <summary>
    /// Unpacks the style, including its rotation, into the rotated DrawString overload.
    /// </summary>
    public static void DrawString( this Graphics g, string s, float x, float y, TextDrawingStyle style, float textHeight = float.NaN ) => g.DrawString( s, x, y, style.Rotation, textHeight, style.Alignment, style.Font, style.Brush, style.Format );



    /// <summary>
    /// Draws at the image's pixel size unless resize is given, rotated and aligned about (x, y).
    /// </summary>
    public static void DrawImage( this Graphics g, Image image, float x, float y, SizeF? resize = null, TextAlignment aligh = TextAlignment.Default, RotateFlipType rotation = RotateFlipType.RotateNoneFlipNone )
    {
      Checker.ArgumentNotNull( image, 1 );

      var size = resize.HasValue ? resize.Value : image.Size;

      // After this call size is signed, and x, y are where the image's top-left corner goes.
      aligh.Align( rotation, ref size, ref x, ref y );

      // Graphics.DrawImage takes the destinations of the image's upper-left, upper-right and
      // lower-left corners. For quarter turns the top edge runs vertically. Example: a 40x10 image
      // with Rotate90FlipNone at NearTop (0,0) gets size (-10, 40) and x = 10, so the points are
      // (10,0), (10,40), (0,0), a clockwise turn filling x 0..10, y 0..40.
      if( rotation.RotateXYChanging() )
        g.DrawImage( image, new[] { new PointF( x, y ), new PointF( x, y + size.Height ), new PointF( x + size.Width, y ) } );
      else
        g.DrawImage( image, new[] { new PointF( x, y ), new PointF( x + size.Width, y ), new PointF( x, y + size.Height ) } );
    }

    #endregion
    #region Draw Line, Polygon

    public static void DrawLine( this Graphics g, float x1, float y1, float x2, float y2, Pen pen = null )
    {
      pen = pen ?? DrawingItems.DefaultPen;

      g.DrawLine( pen, x1, y1, x2, y2 );
    }

    /// <summary>
    /// Width, cap and dash style are written into the shared DefaultPen and stay there. A null
    /// color keeps whatever color the pen last had. Later calls that fall back to DefaultPen, such
    /// as DrawLine with no pen or DrawPolygon, draw with these settings.
    /// </summary>
    public static void DrawLine( this Graphics g, float x1, float y1, float x2, float y2, float width, Color? color = null, LineCap endStyle = LineCap.Flat, DashStyle dashStyle = DashStyle.Solid )
    {
      Checker.ArgumentTrue( !float.IsNaN( width ), 1 );
      Checker.ArgumentTrue( width >= 0, 1 );

      DrawingItems.DefaultPen.Width = width;
      DrawingItems.DefaultPen.EndCap = endStyle;
      DrawingItems.DefaultPen.DashStyle = dashStyle;

      if( color.HasValue ) DrawingItems.DefaultPen.Color = color.Value;

      g.DrawLine( DrawingItems.DefaultPen, x1, y1, x2, y2 );
    }



    /// <summary>
    /// The polygon is inscribed in the width x height box centred at (x, y). The defaults of 5
    /// vertices stepping 2 give a pentagram, where FillMode.Alternate leaves the inner pentagon
    /// empty and Winding fills it.
    /// </summary>
    public static void FillPolygon( this Graphics g, float x, float y, float width, float height, int simplex = 5, int rotation = 2, double phase = 0d, Brush brush = null, FillMode mode = FillMode.Alternate )
    {
      brush = brush ?? DrawingItems.DefaultBrush;

      var points = SimplexPoints( x, y, width, height, simplex, rotation, phase ).ToArray();

      g.FillPolygon( brush, points, mode );
    }

    /// <summary>
    /// A negative simplex draws chords instead of a closed outline. It uses |simplex| points and
    /// joins point i to point i + n/2 for the first n/2 points. Simplex -6 with rotation 1 draws
    /// three diameters through the centre. With an odd count such as -5, only chords 0-2 and 1-3
    /// are drawn and the last point is left unjoined.
    /// </summary>
    public static void DrawPolygon( this Graphics g, float x, float y, float width, float height, int simplex = 5, int rotation = 2, double phase = 0d, Pen pen = null )
    {
      pen = pen ?? DrawingItems.DefaultPen;

      var points = SimplexPoints( x, y, width, height, Math.Abs( simplex ), rotation, phase ).ToArray();

      if( simplex > 0 )
        g.DrawPolygon( pen, points );
      else
      {
        var sub = points.Length / 2;

        for( var i = 0; i < sub; i++ )
          g.DrawLine( pen, points[i], points[i + sub] );
      }
    }

    /// <summary>
    /// Needs rotation &gt; 0 and simplex &gt; rotation. The checks run when the method is called,
    /// while the points are made lazily on enumeration.
    /// </summary>
    public static IEnumerable<PointF> SimplexPoints( float x, float y, float width, float height, int simplex, int rotation, double phase )
    {
      Checker.ArgumentTrue( rotation > 0, 2 );
      Checker.ArgumentTrue( simplex > rotation, 2 );
      Checker.ArgumentTrue( !double.IsNaN( phase ), 2 );

      // Halving turns the box into radii, so (x, y) is the centre and the unit-circle points scale
      // onto the inscribed ellipse.
      width /= 2;
      height /= 2;

      var result =
        from p in SimplexPointsCore( rotation, simplex, phase )
        select new PointF( p.X * width + x, p.Y * height + y );

      return result;
    }

    /// <summary>
    /// Yields simplex points on the unit circle, moving rotation/simplex of a full turn each step.
    /// Simplex 5 with rotation 2 visits -90, 54, 198, 342 and 486 degrees, the pentagram order.
    /// </summary>
    static IEnumerable<PointF> SimplexPointsCore( int rotation, int simplex, double phase )
    {
      // -90 degrees puts the first vertex at the top in screen coordinates, where y grows
      // downward.
      phase += -Math.PI / 2;
      var current_phase = phase;
      var restart = 0;

      for( var i = 0; i < simplex; i++ )
      {
        // When rotation and simplex share a factor, the path returns to the start early. Here each
        // new loop begins one vertex before the one the last loop ended on, which no loop has
        // visited yet. Example: simplex 6, rotation 2 gives indices 0 and 3 as restarts, yielding
        // two interleaved triangles, the second from 180 degrees after the first ends at 240;
        // simplex 8, rotation 2 gives two squares, the second from 225 degrees.
        if( rotation * i % simplex == 0 )
          current_phase = phase - 2 * Math.PI * ( rotation + 1 ) * restart++ / simplex;

        var rad = 2 * Math.PI * rotation * i / simplex + current_phase;
        yield return new PointF( (float)Math.Cos( rad ), (float)Math.Sin( rad ) );
      }
    }

    #endregion
    #region Create Font

    /// <summary>
    /// Each of these returns a new Font, which the caller then owns.
    /// </summary>
    public static Font ChangeFamily( this Font font, FontFamily family ) => new Font( family, font.Size, font.Style, font.Unit );
    public static Font ChangeSize( this Font font, float size ) => new Font( font != null ? font.FontFamily : DrawingItems.DefaultFamily, size, font.Style, font.Unit );
    public static Font ChangeStyle( this Font font, FontStyle style = FontStyle.Regular, float size = float.NaN )
    {
      // A NaN size keeps the font's current size, so only the style changes.
      if( float.IsNaN( size ) ) size = font.Size;
      return new Font( font != null ? font.FontFamily : DrawingItems.DefaultFamily, size, style, font.Unit );
    }

    #endregion
    #region Create, Expand, Conversion Rectangle

    /// <summary>
    /// Inclusive on all four edges, so a point on Right or Bottom counts as inside.
    /// </summary>
    public static bool IsInner( this Rectangle rect, Point point ) => rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom;
    public static bool IsInner( this RectangleF rect, PointF point ) => rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom;
    /// <summary>
    /// edgeCut shrinks the rectangle on every side before testing, and a negative value grows it.
    /// </summary>
    public static bool IsInner( this Rectangle rect, Point point, int edgeCut ) => edgeCut + rect.Left <= point.X && point.X <= rect.Right - edgeCut && edgeCut + rect.Top <= point.Y && point.Y <= rect.Bottom - edgeCut;
    public static bool IsInner( this RectangleF rect, PointF point, float edgeCut ) => edgeCut + rect.Left <= point.X && point.X <= rect.Right - edgeCut && edgeCut + rect.Top <= point.Y && point.Y <= rect.Bottom - edgeCut;

    /// <summary>
    /// Returns column index of length equal integer slices. Width 100 with length 3 gives widths of
    /// 33 at offsets 0, 33 and 66, leaving the last pixel uncovered. Length 0 throws
    /// DivideByZeroException.
    /// </summary>
    public static Rectangle DivX( this Rectangle rect, int length, int index ) => new Rectangle( rect.X + rect.Width * index / length, rect.Y, rect.Width / length, rect.Height );
    public static Rectangle DivY( this Rectangle rect, int length, int index ) => new Rectangle( rect.X, rect.Y + rect.Height * index / length, rect.Width, rect.Height / length );

    /// <summary>
    /// These with-style helpers return a copy with one part replaced, since Rectangle is a value
    /// type.
    /// </summary>
    public static Rectangle X( this Rectangle rect, int value ) => new Rectangle( value, rect.Y, rect.Width, rect.Height );
    public static Rectangle Y( this Rectangle rect, int value ) => new Rectangle( rect.X, value, rect.Width, rect.Height );
    public static Rectangle Width( this Rectangle rect, int value ) => new Rectangle( rect.X, rect.Y, value, rect.Height );
    public static Rectangle Height( this Rectangle rect, int value ) => new Rectangle( rect.X, rect.Y, rect.Width, value );
    public static Rectangle Location( this Rectangle rect, Point value ) => new Rectangle( value, rect.Size );
    public static Rectangle Size( this Rectangle rect, Size value ) => new Rectangle( rect.Location, value );
    public static Point TopLeft( this Rectangle rect ) => rect.Location;
    /// <summary>
    /// The corner points use Right and Bottom, one past the last pixel row and column.
    /// </summary>
    public static Point TopRight( this Rectangle rect ) => rect.Location.Add( rect.Width, 0 );
    public static Point BottomLeft( this Rectangle rect ) => rect.Location.Add( 0, rect.Height );
    public static Point BottomRight( this Rectangle rect ) => rect.Location.Add( rect.Width, rect.Height );

    public static RectangleF X( this RectangleF rect, float value ) => new RectangleF( value, rect.Y, rect.Width, rect.Height );
    public static RectangleF Y( this RectangleF rect, float value ) => new RectangleF( rect.X, value, rect.Width, rect.Height );
    public static RectangleF Width( this RectangleF rect, float value ) => new RectangleF( rect.X, rect.Y, value, rect.Height );
    public static RectangleF Height( this RectangleF rect, float value ) => new RectangleF( rect.X, rect.Y, rect.Width, value );
    public static RectangleF Location( this RectangleF rect, PointF value ) => new RectangleF( value, rect.Size );
    public static RectangleF Size( this RectangleF rect, SizeF value ) => new RectangleF( rect.Location, value );
    public static RectangleF Round( this Rectangle rect ) => Rectangle.Round( rect );
    public static PointF TopLeft( this RectangleF rect ) => rect.Location;
    public static PointF TopRight( this RectangleF rect ) => rect.Location.Add( rect.Width, 0 );
    public static PointF BottomLeft( this RectangleF rect ) => rect.Location.Add( 0, rect.Height );
    public static PointF BottomRight( this RectangleF rect ) => rect.Location.Add( rect.Width, rect.Height );

    /// <summary>
    /// False if any coordinate or extent is NaN or infinite.
    /// </summary>
    public static bool IsValid( this RectangleF rect ) => rect.Size.IsValid() && rect.Location.IsValid();

    #endregion
    #region Create, Expand, Conversion Point

    public static Point X( this Point point, int value ) => new Point( value, point.Y );
    public static Point Y( this Point point, int value ) => new Point( point.X, value );
    public static Point Round( this PointF point ) => System.Drawing.Point.Round( point );
    public static Point Minus( this Point point ) => new Point( -point.X, -point.Y );
    public static Point Minus( this Point point, Point value ) => new Point( point.X - value.X, point.Y - value.Y );
    public static Point Add( this Point point, Point value ) => new Point( point.X + value.X, point.Y + value.Y );
    public static Point Add( this Point point, int x, int y ) => new Point( point.X + x, point.Y + y );
    public static Point Point( this Size size ) => new Point( size.Width, size.Height );

    public static PointF X( this PointF point, float value ) => new PointF( value, point.Y );
    public static PointF Y( this PointF point, float value ) => new PointF( point.X, value );

    /// <summary>
    /// Relies on the implicit Point to PointF conversion.
    /// </summary>
    public static PointF F( this Point point ) => point;
    public static PointF Minus( this PointF point ) => new PointF( -point.X, -point.Y );
    public static PointF Minus( this PointF point, PointF value ) => new PointF( point.X - value.X, point.Y - value.Y );
    public static PointF Add( this PointF point, PointF value ) => new PointF( point.X + value.X, point.Y + value.Y );
    public static PointF Add( this PointF point, float x, float y ) => new PointF( point.X + x, point.Y + y );

    /// <summary>
    /// Linear interpolation, from + (to - from) * ratio. From (0,0) to (10,0) with ratio 0.3 gives
    /// (3,0), and ratios outside 0..1 extrapolate along the line.
    /// </summary>
    public static PointF ToWard( this PointF from, PointF to, float ratio ) => to.Minus( from ).Size().Mul( ratio ).Add( from ).Point();
    /// <summary>
    /// Turns a distance into a ratio. From (0,0) to (3,4), the distance is 5, so length 2 gives
    /// ratio 0.4 and the point (1.2, 1.6). Coincident points give NaN coordinates, which IsValid
    /// reports.
    /// </summary>
    public static PointF ToWardLength( this PointF from, PointF to, float length )
    {
      var dist = from.Length( to );
      var result = from.ToWard( to, length / dist );

      return result;
    }

    public static float Length( this PointF from, PointF to ) => to.Minus( from ).Length();
    /// <summary>
    /// Euclidean distance from the origin, worked out in float.
    /// </summary>
    public static float Length( this PointF fromZero )
    {
      var length = (float)Math.Sqrt( fromZero.X * fromZero.X + fromZero.Y * fromZero.Y );
      return length;
    }

    public static PointF Point( this SizeF size ) => new PointF( size.Width, size.Height );
    public static bool IsValid( this PointF point ) => !float.IsNaN( point.X ) && !float.IsInfinity( point.X ) && !float.IsNaN( point.Y ) && !float.IsInfinity( point.Y );

    #endregion
    #region Create, Expand, Conversion Size

    public static Size Size( this Point point ) => new Size( point.X, point.Y );
    public static Size Width( this Size size, int value ) => new Size( value, size.Height );
    public static Size Height( this Size size, int value ) => new Size( size.Width, value );
    public static Size Round( this SizeF size ) => System.Drawing.Size.Round( size );
    public static Size Add( this Size size, Point value ) => new Size( size.Width + value.X, size.Height + value.Y );
    public static Size Add( this Size size, int w, int h ) => new Size( size.Width + w, size.Height + h );
    /// <summary>
    /// Returns SizeF, so scaling an integer size is not rounded.
    /// </summary>
    public static SizeF Mul( this Size size, float value ) => new SizeF( size.Width * value, size.Height * value );

    public static SizeF Width( this SizeF size, float value ) => new SizeF( value, size.Height );
    public static SizeF Height( this SizeF size, float value ) => new SizeF( size.Width, value );
    public static SizeF F( this Size size ) => size;
    public static SizeF Add( this SizeF size, PointF value ) => new SizeF( size.Width + value.X, size.Height + value.Y );
    public static SizeF Add( this SizeF size, float w, float h ) => new SizeF( size.Width + w, size.Height + h );
    public static SizeF Mul( this SizeF size, float value ) => new SizeF( size.Width * value, size.Height * value );

    public static SizeF Size( this PointF point ) => new SizeF( point.X, point.Y );
    /// <summary>
    /// Same test as the PointF IsValid, applied to width and height.
    /// </summary>
    public static bool IsValid( this SizeF size ) => !float.IsNaN( size.Width ) && !float.IsInfinity( size.Width ) && !float.IsNaN( size.Height ) && !float.IsInfinity( size.Height );

    #endregion
  }
}
