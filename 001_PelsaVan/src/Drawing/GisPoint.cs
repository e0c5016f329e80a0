/*
 * Holds a latitude and longitude as two AngleDegree values, compared by both parts. It can round
 * the point to whole degrees, minutes or seconds, and formats it with N/S and E/W letters. Grid
 * cell corners and codes are computed by scaling each coordinate, flooring the result and, for the
 * codes, taking a remainder.
 */
using PelsaVan.Text;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// GPS (Sistem Positioning Global) を扱えるようにしています。
    /// </summary>
    [Serializable]
    public struct GisPoint : IEquatable<GisPoint>
    {
        /// <summary>
        /// These hide the static Equals and ReferenceEquals from the editor and delegate straight
        /// to Object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB){
            return Object.Equals(objA, objB); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB) {
            return Object.ReferenceEquals(objA, objB); }


        private AngleDegree _n;
        private AngleDegree _e;

        public GisPoint(AngleDegree n, AngleDegree e)
        {
            _n = n;
            _e = e;
        }

        /// <summary>
        /// この値はとても大きい値を表しているか、存在しません。
        /// </summary>
        public bool IsNaN { get { return _e.IsNaN || _n.IsNaN; } }

        /// <summary>
        /// 北緯の値を表す。
        /// </summary>
        public AngleDegree N { get { return _n; } }
        /// <summary>
        /// 南緯の値を表す。
        /// </summary>
        public AngleDegree S { get { return _n.ToMinus(); } }
        /// <summary>
        /// 東径の値を表します。
        /// </summary>
        public AngleDegree E { get { return _e; } }
        /// <summary>
        /// 西径の値を表します。
        /// </summary>
        public AngleDegree W { get { return _e.ToMinus(); } }

        /// <summary>
        /// 同じ精度で物理的に等しい位置を指しているかどうかを確認します。
        /// </summary>
        public static bool operator ==(GisPoint left, GisPoint right)
        { return left.Equals(right); }
        /// <summary>
        /// 同じ精度で物理的に位置がずれているかどうかを確認します。
        /// </summary>
        public static bool operator !=(GisPoint left, GisPoint right)
        { return !left.Equals(right); }
        /// <summary>
        /// Two points are equal only when both N and E compare equal under AngleDegree.Equals.
        /// </summary>
        public bool Equals(GisPoint other)
        {
            return this.N.Equals(other.N) &&
                this.E.Equals(other.E);
        }

        public override bool Equals(object obj)
        {
            if(!(obj is GisPoint)) return false;
            return this.Equals((GisPoint)obj);
        }

        public override int GetHashCode()
        {
            // Because XOR is symmetric, points whose N and E are swapped get the same hash.
            return this.N.GetHashCode() ^ this.E.GetHashCode();
        }

        /// <summary>
        /// The point is scaled by mul, rounded with the default Math.Round and scaled back;
        /// Round(60) turns 35.76 into 2145.6, then 2146, then 2146 / 60 ≈ 35.7667.
        /// </summary>
        private GisPoint Round(double mul)
        {
            return new GisPoint(
                Math.Round(this.N.TotalDegree * mul) / mul,
                Math.Round(this.E.TotalDegree * mul) / mul);
        }

        /// <summary>
        /// 精度を度単位に制限します。
        /// 四捨五入を用います。
        /// </summary>
        public GisPoint RoundDegree() { return Round(1); }
        /// <summary>
        /// 精度を分単位に制限します。
        /// 四捨五入を用います。
        /// </summary>
        public GisPoint RoundMinute() { return Round(60); }
        /// <summary>
        /// 精度を秒単位に制限します。
        /// 四捨五入を用います。
        /// </summary>
        public GisPoint RoundSecond() { return Round(3600); }

        public override string ToString()
        {
            return ToString(false, null);
        }

        /// <summary>
        /// A NaN point yields the format's NaN symbol. Otherwise each part is printed as a
        /// hemisphere letter chosen by sign, followed by its absolute value.
        /// </summary>
        public string ToString(bool longExpression = false, Text.NumberFormat format = null, char deg = '˙', char min = '\'', char sec = '"')
        {
            format = format ?? NumberFormats.DefaultInt;
            if (this.IsNaN)
                return format.Format.NaNSymbol;
            var sb = StaticStringBuilder.Take(64);
            sb.Append(this.N.IsMinus ? "S" : "N")
                .Append(this.N.Abs().ToString(longExpression, format, deg, min, sec))
                .Append(" ")
                .Append(this.E.IsMinus ? "W" : "E")
                .Append(this.E.Abs().ToString(longExpression, format, deg, min, sec));
            return StaticStringBuilder.ReturnString(sb);
        }

        /// <summary>
        /// Each coordinate is floored after scaling by its own multiplier, so N and E can use
        /// different cell sizes.
        /// </summary>
        private GisPoint Floor(double mulN, double mulE)
        {
            return new GisPoint(
                Math.Floor(this.N.TotalDegree * mulN) / mulN,
                Math.Floor(this.E.TotalDegree * mulE) / mulE);
        }
        /// <summary>
        /// X comes from E and Y from N: each is floored after scaling, cast to int, and reduced
        /// modulo its own modulus.
        /// </summary>
        private Point Code(double mulN, int modN, double mulE, int modE)
        {
            return new Point(
                ((int)Math.Floor(this.E.TotalDegree * mulE)) % modE,
                ((int)Math.Floor(this.N.TotalDegree * mulN)) % modN);
        }
        /// <summary>
        /// この緯度と経度を含む1次メッシュ図の
        /// 左下点を表します。
        /// </summary>
        public GisPoint MeshPoint1st { get { return Floor(3d / 2d, 1d); } }
        /// <summary>
        /// この緯度と経度を含む2次メッシュ図の
        /// 左下点を表します。
        /// </summary>
        public GisPoint MeshPoint2nd { get { return Floor(12, 8); } }
        /// <summary>
        /// この緯度と経度を含む3次メッシュ図の
        /// 左下点を表します。
        /// </summary>
        public GisPoint MeshPoint3rd { get { return Floor(120, 80); } }

        /// <summary>
        /// 1次メッシュの4桁の数値
        /// </summary>
        public string MeshCode1st
        {
            get
            {
                // For example, N35.7 E139.7 gives Y = floor(53.55) = 53 and X = 139 - 100 = 39, so
                // the code is "5339".
                var p = Code(3d / 2, 100, 1, 100);
                return p.Y.ToString("D2") + p.X.ToString("D2");
            }
        }
        /// <summary>
        /// 2次メッシュの2桁の数値
        /// </summary>
        public string MeshCode2nd
        {
            get
            {
                // For N35.7 E139.7: 35.7 * 12 = 428.4, floored to 428, and 428 % 8 = 4; 139.7 * 8
                // = 1117.6, floored to 1117, and 1117 % 8 = 5; the code is "45".
                var p = Code(12, 8, 8, 8);
                return p.Y.ToString() + p.X;
            }
        }
        /// <summary>
        /// 3次メッシュの2桁の数値
        /// </summary>
        public string MeshCode3rd
        {
            get
            {
                // For N35.71 E139.71: 35.71 * 120 = 4285.2, floored to 4285, and 4285 % 10 = 5;
                // 139.71 * 80 = 11176.8, floored to 11176, and 11176 % 10 = 6; the code is "56".
                var p = Code(120, 10, 80, 10);
                return p.Y.ToString() + p.X;
            }
        }
    }
}
