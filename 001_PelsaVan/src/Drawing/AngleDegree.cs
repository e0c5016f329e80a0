/*
 * Stores an angle in degrees, wrapped into (-180, 180] whenever one is constructed, and gives it
 * in degrees, arc minutes, seconds, milliseconds and radians. The implicit conversion from double,
 * the arithmetic operators and the INumeric members all go through the constructor, so every
 * result is wrapped again. Comparison, equality and hashing use the stored degree value. ToString
 * splits the absolute value into degree, minute, second and millisecond parts, and its short form
 * can drop zero parts.
 */
namespace PelsaVan.Drawing
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Text;

    using PelsaVan.Text;

    /// <summary>
    /// -180度～180度の範囲で度数を格納する構造体を表します。
    /// </summary>
    [Serializable]
    public partial struct AngleDegree : Numerics.INumeric<AngleDegree>, IComparable<AngleDegree>, IEquatable<AngleDegree>
    {
        /// <summary>
        /// 360度
        /// </summary>
        public const double FullRotateDegree = 360;
        /// <summary>
        /// 180度
        /// </summary>
        public const double HalfRotateDegree = FullRotateDegree / 2;
        /// <summary>
        /// 180度
        /// </summary>
        public const double MaxDegree = HalfRotateDegree;
        /// <summary>
        /// -180度
        /// </summary>
        public const double MinDegree = -HalfRotateDegree;

        private double _deg;

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// -180度～180度の範囲で度数を格納するインスタンスを作成します
        /// </summary>
        /// <param name="degree">角度</param>
        public AngleDegree(double degree)
        {
            // Values already in (-180, 180] are stored unchanged. NaN fails both tests and is kept
            // as it is.
            if (degree <= MinDegree || MaxDegree < degree)
            {
                // Shifts by 180, keeps the fractional part of a turn, and shifts back, which gives
                // [-180, 180). For 190: 370/360 ≈ 1.0278, the fraction 0.0278 times 360 is 10, and
                // minus 180 is -170. An infinite input becomes NaN here, since ∞ - floor(∞) is
                // NaN.
                degree += HalfRotateDegree;
                degree /= FullRotateDegree;
                degree -= Math.Floor(degree);
                degree *= FullRotateDegree;
                degree -= HalfRotateDegree;
                // Moves -180 to 180 so that the range is closed at the top; inputs of -180 and 540
                // both end as 180.
                if (degree == MinDegree) degree = MaxDegree;
            }
            this._deg = degree;
        }

        public AngleDegree FromRadian(double radian)
        {
            // Converts radians to degrees and wraps through the implicit conversion. The instance
            // it is called on does not affect the result.
            return (AngleDegree)(radian * 180 / Math.PI);
        }

        /// <summary>
        /// 値がNaNを示す場合はtrueを返します。
        /// </summary>
        public bool IsNaN
        {
            get
            {
                return double.IsNaN(this._deg) || double.IsInfinity(this._deg);
            }
        }

        /// <summary>
        /// 角度 (度) を返します。
        /// </summary>
        public double TotalDegree
        {
            get { return this._deg; }
        }

        /// <summary>
        /// 角度 (分) を返します。
        /// </summary>
        public double TotalMinute
        {
            get { return this._deg * 60; }
        }

        /// <summary>
        /// 角度 (秒) を返します。
        /// </summary>
        public double TotalSecond
        {
            get { return this._deg * 60 * 60; }
        }

        /// <summary>
        /// 度数が負かどうかを返します。
        /// </summary>
        public bool IsMinus
        {
            get { return this._deg < 0; }
        }

        private int TotalMiliSecondInt
        {
            // Absolute angle in whole milliseconds of arc, rounded. It is at most 180·3,600,000 =
            // 648,000,000, which fits in int. The sign is kept only by IsMinus.
            get { return (int)(Math.Round(Math.Abs(this._deg) * 60 * 60 * 1000)); }
        }

        /// <summary>
        /// 角度 (度) を返します。
        /// </summary>
        public int Degree
        {
            // Degree, Minute, Second and MiliSecond split this total. For 12.5125°, the 45,045,000
            // ms give 12 degrees, 30 minutes, 45 seconds and 0 ms.
            get { return this.TotalMiliSecondInt / 1000 / 60 / 60; }
        }

        /// <summary>
        /// 角度 (分) を返します。
        /// </summary>
        public int Minute
        {
            get { return this.TotalMiliSecondInt / 1000 / 60 % 60; }
        }

        /// <summary>
        /// 角度 (秒) を返します。
        /// </summary>
        public int Second
        {
            get { return this.TotalMiliSecondInt / 1000 % 60; }
        }

        /// <summary>
        /// 角度 (ミリ秒) を返します。
        /// </summary>
        public int MiliSecond
        {
            get { return this.TotalMiliSecondInt % 1000; }
        }

        /// <summary>
        /// 角度 ( ラジアン) を返します。
        /// </summary>
        public double ToRadian
        {
            get
            {
                return this._deg * Math.PI / HalfRotateDegree;
            }
        }

        public override string ToString()
        {
            return this.ToString(false);
        }

        public string ToString(bool longExpression = false, global::PelsaVan.Text.NumberFormat format = null, char deg = '˙', char min = '\'', char sec = '"')
        {
            // A null format falls back to NumberFormats.DefaultInt.
            format = format ?? NumberFormats.DefaultInt;
            if (this.IsNaN)
            {
                return format.Format.NaNSymbol;
            }
            int _deg = this.Degree;
            int _min = this.Minute;
            int _sec = this.Second;
            int _mili = this.MiliSecond;

            // The short form marks parts to omit with -1. Leading zero degrees are dropped, then
            // zero minutes, then zero seconds. Zero milliseconds are dropped together with zero
            // seconds.
            if (!longExpression)
            {
                if (_deg == 0)
                {
                    _deg = -1;
                    if (_min == 0)
                    {
                        _min = -1;
                        if (_sec == 0)
                        {
                            _sec = -1;
                        }
                    }
                }
                if (_mili == 0)
                {
                    _mili = -1;
                    if (_sec == 0)
                    {
                        _sec = -1;
                        if (_deg == 0)
                        {
                            _deg = -1;
                        }
                    }
                    else if (_sec == -1)
                    {
                        // Only reached when every part is zero and already hidden, so degrees come
                        // back and a zero angle prints as 0 with the degree mark.
                        _deg = 0;
                    }
                }
                else
                {
                    if (_sec == -1)
                    {
                        // Nonzero milliseconds need a seconds part to attach to, so hidden seconds
                        // are shown as 0.
                        _sec = 0;
                    }
                }
            }

            // The sign comes first: the format's negative sign, a space for non-negative values in
            // the long form, or nothing.
            StringBuilder res = StaticStringBuilder.Take(32).Append(IsMinus ? format.Format.NegativeSign : (longExpression ? " " : ""));
            // Set once a larger unit is written, so the minutes and seconds after it are padded to
            // two digits. For 12°0'45" the short form prints 12˙00'45".
            bool uper0 = false;
            if (_deg >= 0)
            {
                res.Append(_deg.ToString());
                res.Append(deg);
                uper0 = true;
            }

            if (_min >= 0)
            {
                res.Append(_min.ToString(uper0 ? "D2" : "G"));
                res.Append(min);
                uper0 = true;
            }

            if (_sec >= 0)
            {
                res.Append(_sec.ToString(uper0 ? "D2" : "G"));
                if (_mili >= 0)
                {
                    // Milliseconds use the format's decimal separator and always three digits.
                    res.Append(format.Format.NumberDecimalSeparator);
                    res.Append(_mili.ToString("D3"));
                }
                res.Append(sec);
            }
            // The builder taken from StaticStringBuilder.Take is passed back through ReturnString,
            // which produces the string.
            return StaticStringBuilder.ReturnString(res);
        }
    }
    #region operators
    partial struct AngleDegree
    {
        /// <summary>等価性を定義します</summary>
        public static bool operator ==(AngleDegree left, AngleDegree right)
        {
            return left.Equals(right);
        }

        /// <summary>等価性を定義します</summary>
        public static bool operator !=(AngleDegree left, AngleDegree right)
        {
            return !left.Equals(right);
        }

        /// <summary>left が right より大きい場合は true を返します</summary>
        public static bool operator >(AngleDegree left, AngleDegree right)
        {
            // Orders by the wrapped values, so 170 > -170 even though the two are only 20 degrees
            // apart around the circle.
            bool res = left.CompareTo(right) > 0;
            return res;
        }

        /// <summary>left が right より大きい場合は true を返します</summary>
        public static bool operator >=(AngleDegree left, AngleDegree right)
        {
            bool res = left.CompareTo(right) >= 0;
            return res;
        }

        /// <summary>left が right より小さい場合は true を返します</summary>
        public static bool operator <=(AngleDegree left, AngleDegree right)
        {
            bool res = left.CompareTo(right) <= 0;
            return res;
        }

        /// <summary>left が right より小さい場合は true を返します</summary>
        public static bool operator <(AngleDegree left, AngleDegree right)
        {
            bool res = left.CompareTo(right) < 0;
            return res;
        }

        /// <summary> このクラスに暗黙的にキャストする事を定義します  </summary>
        /// <param name="degree">キャストする値</param>
        /// <returns>一つ一つキャストされたメンバーを含むインスタンス</returns>
        public static implicit operator AngleDegree(double degree)
        {
            return new AngleDegree(degree);
        }
    }
    #endregion

    #region IComparable members & others
    partial struct AngleDegree : IComparable<AngleDegree>, IEquatable<AngleDegree>
    {
        /// <summary>このインスタンスが属する型の値を、その型の別の値と比較し、このインスタンスが他方より小さいか、等しいか、または大きいかに応じて、負の整数、0、または正の整数を返します。</summary>
        /// <returns>0 より小さい符号付き整数 このインスタンスが型として、 otherに先行する。<br />0 このインスタンスが型として、 otherが等しいです。<br />0より大きい符号付き整数 このインスタンスが型として他に従い、 other</returns>
        public int CompareTo(AngleDegree other)
        {
            // double.CompareTo orders NaN before every number.
            return this.TotalDegree.CompareTo(other.TotalDegree);
        }

        /// <summary>このインスタンスの値を、同じ型の別のインスタンスと比較し、等しいかどうかを示す値を返します。</summary>
        /// <returns>
        /// このインスタンスが指定されたオブジェクトと等しい場合は true。それ以外の場合は false。
        /// </returns>
        /// <param name="other">このインスタンスと比較する別のオブジェクト。</param>
        public bool Equals(AngleDegree other)
        {
            // double.Equals treats NaN as equal to NaN, so two NaN angles compare equal and hash
            // alike.
            return this.TotalDegree.Equals(other.TotalDegree);
        }

        /// <summary>現在のオブジェクトが、同じ型の別のオブジェクトと等しいかどうかを示す値を返します。</summary>
        /// <returns>現在のオブジェクトが、<paramref name="obj" />パラメーターと等しい場合はtrue。それ以外の場合はfalse。</returns>
        /// <param name="obj">このオブジェクトと比較するオブジェクト。</param>
        public override bool Equals(object obj)
        {
            if (!(obj is AngleDegree))
            {
                return false;
            }
            bool res = this.Equals((AngleDegree)obj);
            return res;
        }

        /// <summary>このインスタンスのハッシュコードを返します。</summary>
        /// <returns>32 ビット符号付き整数のハッシュ コード。</returns>
        public override int GetHashCode()
        {
            return this.TotalDegree.GetHashCode();
        }
    }
    #endregion

    partial struct AngleDegree : Numerics.INumeric<AngleDegree>
    {
        /// <summary>自身と同じ値を返します。</summary>
        public static AngleDegree operator +(AngleDegree one)
        {
            return one;
        }

        /// <summary>符号を反転させた値を返します。</summary>
        public static AngleDegree operator -(AngleDegree one)
        {
            // Negation wraps too, so negating 180 gives -180, which is stored as 180.
            return one.ToMinus();
        }

        /// <summary>left と right の和を返します。</summary>
        public static AngleDegree operator +(AngleDegree left, AngleDegree right)
        {
            // Sums wrap: 170 + 20 = 190 becomes -170.
            return left.Add(right);
        }

        /// <summary>left と right の差を返します。</summary>
        public static AngleDegree operator -(AngleDegree left, AngleDegree right)
        {
            return left.Add(right.ToMinus());
        }

        /// <summary>left と right の積を返します。</summary>
        public static AngleDegree operator *(AngleDegree left, double right)
        {
            // The product is wrapped: 120 × 2 = 240 becomes -120.
            return (AngleDegree)(left.TotalDegree * right);
        }

        /// <summary>left と right の商を返します。</summary>
        public static AngleDegree operator /(AngleDegree left, double right)
        {
            return (AngleDegree)(left.TotalDegree / right);
        }

        public AngleDegree Add(AngleDegree value)
        {
            return (AngleDegree)(this.TotalDegree + value.TotalDegree);
        }

        public AngleDegree ToMinus()
        {
            return (AngleDegree)(-this.TotalDegree);
        }

        public AngleDegree Abs()
        {
            return (AngleDegree)Math.Abs(this.TotalDegree);
        }

        AngleDegree global::PelsaVan.Numerics.INumeric<AngleDegree>.Cast
        {
            get { return this; }
        }

        AngleDegree global::PelsaVan.Numerics.INumeric<AngleDegree>.Multiply(AngleDegree value)
        {
            // Product of the two degree values, wrapped like every other result.
            return (AngleDegree)(this.TotalDegree * value.TotalDegree);
        }

        AngleDegree global::PelsaVan.Numerics.INumeric<AngleDegree>.ToInverse()
        {
            // An angle of 0 gives 1/0 = ∞, which the constructor turns into NaN.
            return (AngleDegree)(1 / this.TotalDegree);
        }
    }
}
