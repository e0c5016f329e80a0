/*
 * Computes numeric approximations of the standard normal, chi-square, t and F distributions, and
 * the point probability of a 2×2 table. Distribution functions return the right-tail probability;
 * inverse functions return the value whose right tail equals P. The inverses build on the forward
 * functions: ChiInv and FInv bisect over ChiDist and FDist, TDist reduces to FDist, and ChiInv and
 * TInv start from NormSInv. A second part repeats NormSInv, TInv, TDist, FDist and NormDensity for
 * any T that OperationInfo<T> can compute with, following the same steps through its operations.
 */
namespace PelsaVan.Analysis
{
    using System;

    public static partial class Statistics
    {
        /// <summary>
        /// Number of bisection steps in FInv.
        /// </summary>
        private static readonly int MaxFisher = 500;

        /// <summary>
        /// Static members that only forward to object's and are hidden from editor completion.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        public static double NormDensity(double X)
        {
            // Standard normal density; at X = 0 it gives 1/sqrt(2π), about 0.3989.
            double result = Math.Exp(-X * X / 2) / Math.Sqrt(Math.PI * 2);
            return result;
        }

        /// <summary>
        /// 標準正規分布の右側積分がPである時のXの値を返す
        /// </summary>
        /// <param name="P"></param>
        /// <returns></returns>
        public static double NormSInv(double P)
        {
            // A P outside [0, 1] gives NaN. The tails P = 0 and P = 1 map to +∞ and -∞.
            if (P < 0 || 1 < P)
            {
                return double.NaN;
            }
            if (P == 1)
            {
                return double.NegativeInfinity;
            }
            if (P == 0)
            {
                return double.PositiveInfinity;
            }
            // The upper half of P is folded into the lower half, and the sign is flipped at the
            // end, using the symmetry of the normal distribution.
            bool isR = (P > .5);
            if (isR)
            {
                P = 1 - P;
            }
            // Rational approximation in t = sqrt(ln(1/P²)). For P = 0.5, t ≈ 1.1774, and the
            // correction (2.30753 + 0.27061t)/(1 + 0.99229t + 0.04481t²) ≈ 2.6262/2.2304 ≈ 1.1774,
            // so the result is about 0.
            double res = Math.Sqrt(Math.Log(1 / P / P));
            res -= (2.30753 + .27061 * res) / (1 + (.99229 + .04481 * res) * res);
            // When P is so small that 1/P/P overflows, t is infinite and the correction becomes
            // ∞/∞ = NaN. The result is then taken as +∞.
            if (double.IsNaN(res))
            {
                res = double.PositiveInfinity;
            }
            if (isR)
            {
                return -res;
            }
            return res;
        }

        /// <summary>
        /// 標準正規分布の右側積分を返す
        /// </summary>
        /// <param name="X"></param>
        /// <returns></returns>
        public static double NormSDist(double X)
        {
            // A negative X uses symmetry: the right tail at -X is 1 minus the right tail at X.
            bool isPower = (X < 0);
            if (isPower)
            {
                X = -X;
            }
            // Polynomial approximation Q(x) ≈ (1 + c1x + … + c6x⁶)^-16 / 2 for x ≥ 0. At X = 0 the
            // polynomial is 1, so Q = 0.5.
            double temp = 1 + (.049867347 + (.0211410061 + (.0032776263 + (.0000380036 + (.0000488906+ .000005383 * X) * X) * X) * X) * X) * X;
            double res = Math.Pow(temp, -16) / 2;
            if (isPower)
            {
                res = 1 - res;
            }
            return res;
        }

        public static double ChiInv(int n, double P)
        {
            if (P < 0 || 1 < P || n <= 0)
            {
                return double.NaN;
            }
            if (P == 0)
            {
                return double.PositiveInfinity;
            }
            if (P == 1)
            {
                return 0;
            }
            // With one degree of freedom the statistic is Z². A right tail P splits into P/2 on
            // each side of the normal, so the answer is NormSInv(P/2) squared.
            if (n == 1)
            {
                double _R1 = NormSInv(P / 2) * NormSInv(P / 2);
                return _R1;
            }
            if (n == 2)
            {
                // With two degrees the right tail is exp(-x/2), which inverts in closed form.
                double _R2 = -2 * Math.Log(P);
                return _R2;
            }
            double min = 0;
            double max = 1;
            double center = 0.5;
            double pp = P;
            // Bisects over center in (0, 1), mapped to X = 1/center - 1 so that the whole range
            // (0, ∞) is searched. Center 0.5 starts at X = 1. A larger center means a smaller X
            // and so a larger right tail. The search always runs 500 halvings, with no early stop.
            double X = 1 / center - 1;
            double tempP = ChiDist(n, X);
            for (int i = 0; i < 500; i++)
            {
                // A tail below the target means X is still too large, so the lower bound of center
                // moves up.
                if (tempP < pp)
                {
                    min = center;
                }
                else
                {
                    max = center;
                }
                center = (min + max) / 2;
                X = 1 / center - 1;
                tempP = ChiDist(n, X);
            }
            return 1 / center - 1;
        }

        /// <summary>
        /// カイ二乗分布の右側積分を返す
        /// </summary>
        /// <param name="n"></param>
        /// <param name="C"></param>
        /// <returns></returns>
        public static double ChiDist(int n, double C)
        {
            if (n <= 0)
            {
                return double.NaN;
            }
            if (C < 0)
            {
                return 1;
            }
            if (double.IsPositiveInfinity(C))
            {
                return 0;
            }
            // Above 40 degrees, the cube root of C/n is treated as normal with mean 1 - 2/(9n) and
            // variance 2/(9n).
            if (n > 40)
            {//Wilson-Hilferty近似
                double pC = (Math.Pow(C / n, 1.0 / 3) - (1 - 2.0 / (9 * n))) / Math.Sqrt(2.0 / (9 * n));
                double _result = NormSDist(pC);
                return _result;
            }
            double start = 0;
            double root = Math.Sqrt(C);
            double temp = 1;
            bool isEven = n % 2 == 0;
            // Even n: exp(-C/2) times the sum of (C/2)^k/k! for k = 0 … n/2-1. Here
            // root^i/(2·4·…·i) is that term for k = i/2. For n = 4 and C = 2, start = 1 + 2/2 = 2,
            // and times e^-1 it is about 0.7358.
            if (isEven)
            {
                start = 1;
                for (int i = 2; i <= n - 2; i += 2)
                {
                    temp *= i;
                    start += Math.Pow(root, i) / temp;
                }
                start *= Math.Exp(-C / 2);
            }
            else
            {
                // Odd n: sqrt(2/π)·exp(-C/2) times the sum of C^(i/2)/(1·3·…·i) over odd i up to
                // n-2, plus twice the normal right tail at sqrt(C). For n = 1 the sum is empty.
                for (int i = 1; i <= n - 2; i += 2)
                {
                    temp *= i;
                    start += Math.Pow(root, i) / temp;
                }
                start *= Math.Sqrt(2 / Math.PI) * Math.Exp(-C / 2);
                start += 2 * NormSDist(root);
            }
            return start;
        }

        public static double TInv(int n, double P)
        {
            if (P < 0 || 1 < P || n <= 0)
            {
                return double.NaN;
            }
            if (P == 0)
            {
                return double.PositiveInfinity;
            }
            if (P == 1)
            {
                return double.NegativeInfinity;
            }
            // Expands the t quantile around the normal quantile z in powers of 1/n up to 1/n⁵.
            // Each coefficient is z times a polynomial in z², and the last line evaluates them
            // Horner-style. As n grows, the result approaches NormSInv(P).
            double Normal = NormSInv(P);
            double p2 = Normal * Normal;
            double _R = (1 + p2) * Normal / 4;
            double _R2 = (3 + (16 + 5 * p2) * p2) * Normal / 96;
            double _R3 = (-15 + (17 + (19 + 3 * p2) * p2) * p2) * Normal / 384;
            double _R4 = (-945 + (-1920 + (1482 + (776 + 79 * p2) * p2) * p2) * p2) * Normal / 92160;
            double _R5 = (17955 + (765 + (-1782 + (930 + (339 + 27 * p2) * p2) * p2) * p2) * p2) * Normal / 368640;
            double res = Normal + (_R + (_R2 + (_R3 + (_R4 + _R5 / n) / n) / n) / n) / n;
            return res;
        }

        public static double TDist(int n, double t)
        {
            if (n <= 0)
            {
                return double.NaN;
            }
            // t² with n degrees follows F(1, n), so FDist gives the two-sided tail, and half of it
            // is the one-sided tail for positive t. For t ≤ 0 the complement is taken; at t = 0
            // FDist returns 1, giving 0.5.
            double res = FDist(1, n, t * t) / 2;
            if (t > 0)
            {
                return res;
            }
            return 1 - res;
        }

        public static double FInv(int m, int n, double P)
        {
            if (P < 0 || 1 < P || n <= 0 || m <= 0)
            {
                return double.NaN;
            }
            if (P == 0)
            {
                return double.PositiveInfinity;
            }
            if (P == 1)
            {
                return 0;
            }
            // When both degrees exceed 30, uses a normal approximation on cube roots of F. The
            // quadratic for the cube root is solved with z = NormSInv(P), and the root is cubed. A
            // negative discriminant gives NaN, which is reported as +∞.
            if (m > 30 && n > 30)
            {
                double u1 = m;
                double u2 = n;
                double _R1 = NormSInv(P);
                double _R2 = 2 / (9 * u1);
                double _R3 = 2 / (9 * u2);
                double _res = ((1 - _R2) * (1 - _R3) + _R1 * Math.Sqrt((1 - _R2) * (1 - _R2) * _R3 + (1 - _R3) * (1 - _R3) * _R2 - _R2 * _R3 * _R1 * _R1)) / ((1 - _R3) * (1 - _R3) - _R3 * _R1 * _R1);
                _res = _res * _res * _res;
                if (double.IsNaN(_res))
                {
                    return double.PositiveInfinity;
                }
                return _res;
            }
            double u_1 = m;
            double u_2 = n;
            double min = 0;
            double max = 1;
            double center = 0.5;
            double pp = P;
            // Bisects as in ChiInv, but with X = (1/center - 1)·m/n, so center 0.5 starts at F =
            // m/n.
            double X = (1 / center - 1) * u_1 / u_2;
            double tempP = FDist(m, n, X);
            for (int i = 0; i < MaxFisher; i++)
            {
                // A target tail above the current one means X must shrink, so the lower bound of
                // center rises.
                if (pp > tempP)
                {
                    min = center;
                }
                else
                {
                    max = center;
                }
                center = (min + max) / 2;
                X = (1 / center - 1) * u_1 / u_2;
                tempP = FDist(m, n, X);
            }
            center = (1 / center - 1) * u_1 / u_2;
            if (double.IsNaN(center))
            {
                return double.PositiveInfinity;
            }
            return center;
        }

        /// <summary>
        /// F統計量が指定された値より大きい確率を返す
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        /// <param name="F"></param>
        /// <returns></returns>
        public static double FDist(int m, int n, double F)
        {
            if (n <= 0 || m <= 0)
            {
                return double.NaN;
            }
            if (F < 0)
            {
                return 1;
            }
            // u = n/(n + mF) lies in (0, 1] for F ≥ 0; F = 0 gives u = 1, and the result is then
            // 1.
            double u = ((double)n) / (n + m * F);
            int ddf1 = m % 2;
            int ddf2 = n % 2;
            double first = 0;
            double first_c = 0;
            // The parities of m and n pick a closed form for the smallest degrees (1 or 2 each).
            // They also pick first_c, the term the recurrences below build on.
            if (ddf2 == 1 && ddf1 == 1)
            {
                first = 1 - 2.0 / Math.PI * Math.Atan(Math.Sqrt(1 / u - 1));
                first_c = Math.Sqrt(u * (1 - u)) / Math.PI;
            }
            else if (ddf2 == 1 && ddf1 == 0)
            {
                first = Math.Sqrt(u);
                first_c = Math.Sqrt(u) * (1 - u) / 2;
            }
            else if (ddf2 == 0 && ddf1 == 1)
            {
                first = 1 - Math.Sqrt(1 - u);
                first_c = u * Math.Sqrt(1 - u) / 2;
            }
            else if (ddf2 == 0 && ddf1 == 0)
            {
                first = u;
                first_c = u * (1 - u);
            }
            // Odd degrees start the recurrences at 1, even degrees at 2.
            if (ddf1 == 0)
            {
                ddf1 = 2;
            }
            if (ddf2 == 0)
            {
                ddf2 = 2;
            }
            int start_ddf1 = ddf1;
            int j = ddf2;
            // First raises the denominator degree by 2 up to n, subtracting terms; j ends equal to
            // n and is reused in the second loop. Then it raises the numerator degree up to m,
            // adding terms. For m = n = 2 and F = 1: u = 0.5, first = 0.5, neither loop runs, and
            // 0.5 matches 1/(1+F).
            for (; j < n; j += 2)
            {
                first -= 2.0 * first_c / j;
                first_c = (start_ddf1 + j) * u * first_c / j;
            }
            for (int i = start_ddf1; i < m; i += 2)
            {
                first += 2.0 * first_c / i;
                first_c = (i + j) * (1 - u) * first_c / i;
            }
            // Clamps rounding drift into [0, 1].
            if (first > 1)
            {
                first = 1;
            }
            if (first < 0)
            {
                first = 0;
            }
            return first;
        }

        /// <summary>
        /// フィッシャーの正確確率検定における2*2のクロス表の確率を返す
        /// 2*2のクロス表の対角二つの三角行列の値はそのまま
        /// 対角ではない二つの三角行列の値は入れ替える
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static double LogFisher(int a, int b, int c, int d)
        {
            if (a < 0 || b < 0 || c < 0 || d < 0)
            {
                return double.NaN;
            }
            int size = a + b + c + d;
            // values[i] holds ln(i!), built cumulatively for i from 0 to a+b+c+d.
            double[] values = new double[size + 1];
            values[0] = 0;
            for (int i = 1; i < values.Length; i++)
            {
                values[i] = values[i - 1] + Math.Log(i);
            }
            // Log of (a+b)!(c+d)!(a+c)!(b+d)!/(a!b!c!d!N!), the hypergeometric probability of this
            // table with fixed margins. It is then exponentiated, so the return value is a
            // probability. For a = d = 1 and b = c = 0, res = -ln 2 and the result is 0.5.
            double res = values[a + b] + values[a + c] + values[b + d] + values[c + d] - values[a] - values[b] - values[c] - values[d] - values[size];
            double left = Math.Exp(res);
            return left;
        }
    }

    #region OpList
    static partial class Statistics
    {
        public static T NormDensity<T>(T X)
        {
            // OperationInfo<T>.Info supplies every arithmetic step, so the formula matches the
            // double version.
            OperationInfo<T> op = PelsaVan.OperationInfo<T>.Info;
            return op.Divide(op.Exp(op.Negate(op.Divide(op.Multiply(X, X), op.ConstInt(2)))), op.Sqrt(op.Multiply(op.ConstInt(2), op.ConstReal(Math.PI))));
        }

        /// <summary>
        /// 標準正規分布の右側積分がPである時のXの値を返す
        /// </summary>
        /// <param name="P"></param>
        /// <returns></returns>
        public static T NormSInv<T>(T P)
        {
            OperationInfo<T> op = PelsaVan.OperationInfo<T>.Info;
            // Here P = 0 and P = 1 are checked before the range test. An out-of-range P returns
            // ConstInvalid instead of NaN.
            if (op.IsSameValue(P, 0))
            {
                return op.ConstReal(double.PositiveInfinity);
            }
            if (op.IsSameValue(P, 1))
            {
                return op.ConstReal(double.NegativeInfinity);
            }
            if (op.Compare(P, op.ConstInt(0)) < 0 || op.Compare(P, op.ConstInt(1)) > 0)
            {
                return op.ConstInvalid();
            }
            bool isR = (op.Compare(P, op.Divide(op.ConstInt(1), op.ConstInt(2))) > 0);
            if (isR)
            {
                P = op.Subtract(op.ConstInt(1), P);
            }
            T res = op.Sqrt(op.Ln(op.Divide(op.ConstInt(1), op.Multiply(P, P))));
            res = op.Subtract(res, op.Divide(op.Add(op.ConstReal(2.30753), op.Multiply(op.ConstReal(0.27061), res)), op.Add(op.ConstInt(1), op.Multiply(op.Add(op.ConstReal(0.99229), op.Multiply(op.ConstReal(0.04481), res)), res))));
            // IsValid takes the place of the NaN check in the double version.
            if (!op.IsValid(res))
            {
                res = op.ConstReal(double.PositiveInfinity);
            }
            T result = isR ? op.Negate(res) : res;
            return result;
        }
        public static T TInv<T>(int n, T P)
        {
            OperationInfo<T> op = PelsaVan.OperationInfo<T>.Info;
            if (op.IsSameValue(P, 0))
            {
                return op.ConstReal(double.PositiveInfinity);
            }
            if (op.IsSameValue(P, 1))
            {
                return op.ConstReal(double.NegativeInfinity);
            }
            if (n <= 0 || op.Compare(P, op.ConstInt(0)) < 0 || op.Compare(P, op.ConstInt(1)) > 0)
            {
                return op.ConstInvalid();
            }
            // Same 1/n expansion as the double TInv, carried out through op.
            T Normal = NormSInv(P);
            T p2 = op.Multiply(Normal, Normal);
            T _R = op.Divide(op.Multiply(op.Add(op.ConstInt(1), p2), Normal), op.ConstInt(4));
            T _R2 = op.Divide(op.Multiply(Normal, op.Add(op.ConstInt(3), op.Multiply(p2, op.Add(op.ConstInt(16), op.Multiply(p2, op.ConstInt(5)))))), op.ConstInt(96));
            T _R3 = op.Divide(op.Multiply(Normal, op.Add(op.ConstInt(-15), op.Multiply(p2, op.Add(op.ConstInt(17), op.Multiply(p2, op.Add(op.ConstInt(19), op.Multiply(p2, op.ConstInt(3)))))))), op.ConstInt(384));
            T _R4 = op.Divide(op.Multiply(Normal, op.Add(op.ConstInt(-945), op.Multiply(p2, op.Add(op.ConstInt(-1920), op.Multiply(p2, op.Add(op.ConstInt(1482), op.Multiply(p2, op.Add(op.ConstInt(776), op.Multiply(p2, op.ConstInt(79)))))))))), op.ConstInt(92160));
            T _R5 = op.Divide(op.Multiply(Normal, op.Add(op.ConstInt(17955), op.Multiply(p2, op.Add(op.ConstInt(765), op.Multiply(p2, op.Add(op.ConstInt(-1782), op.Multiply(p2, op.Add(op.ConstInt(930), op.Multiply(p2, op.Add(op.ConstInt(339), op.Multiply(p2, op.ConstInt(27)))))))))))), op.ConstInt(368640));
            T _n = op.ConstInt(n);
            T res = op.Add(Normal, op.Divide(op.Add(_R, op.Divide(op.Add(_R2, op.Divide(op.Add(_R3, op.Divide(op.Add(_R4, op.Divide(_R5, _n)), _n)), _n)), _n)), _n));
            return res;
        }

        public static T TDist<T>(int n, T t)
        {
            OperationInfo<T> op = PelsaVan.OperationInfo<T>.Info;
            if (n <= 0)
            {
                return op.ConstInvalid();
            }
            // Same reduction to F(1, n) as the double TDist.
            T res = op.Divide(FDist<T>(1, n, op.Multiply(t, t)), op.ConstInt(2));
            if (op.Compare(t, op.ConstInt(0)) > 0)
            {
                return res;
            }
            T result = op.Subtract(op.ConstInt(1), res);
            return result;
        }

        /// <summary>
        /// F統計量が指定された値より大きい確率を返す
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        /// <param name="F"></param>
        /// <returns></returns>
        public static T FDist<T>(int m, int n, T F)
        {
            OperationInfo<T> op = PelsaVan.OperationInfo<T>.Info;
            if (n <= 0 || m <= 0)
            {
                return op.ConstInvalid();
            }
            if (op.Compare(F, op.ConstInt(0)) < 0)
            {
                return op.ConstInt(1);
            }
            T un = op.ConstInt(n);
            T um = op.ConstInt(m);
            T one = op.ConstInt(1);
            T two = op.ConstInt(2);
            // up holds 1 - u for the closed forms below.
            T u = op.Divide(un, op.Add(un, op.Multiply(um, F)));
            T up = op.Subtract(one, u);
            int ddf1 = m % 2;
            int ddf2 = n % 2;
            T first = op.ConstInt(0);
            T first_c = op.ConstInt(0);
            T Pi;
            if (ddf2 == 1 && ddf1 == 1)
            {
                Pi = op.ConstReal(Math.PI);
                first = op.Subtract(one, op.Multiply(op.Divide(two, Pi), op.Atan(op.Sqrt(op.Divide(up, u)))));
                first_c = op.Divide(op.Sqrt(op.Multiply(u, up)), Pi);
            }
            else if (ddf2 == 1 && ddf1 == 0)
            {
                first = op.Sqrt(u);
                first_c = op.Multiply(op.Sqrt(u), op.Divide(up, two));
            }
            else if (ddf2 == 0 && ddf1 == 1)
            {
                first = op.Subtract(one, op.Sqrt(up));
                first_c = op.Divide(op.Multiply(u, op.Sqrt(up)), two);
            }
            else if (ddf2 == 0 && ddf1 == 0)
            {
                first = u;
                first_c = op.Multiply(u, up);
            }
            if (ddf1 == 0)
            {
                ddf1 = 2;
            }
            if (ddf2 == 0)
            {
                ddf2 = 2;
            }
            int start_ddf1 = ddf1;
            T _n;
            T dd;
            // i and its T copy _n advance together. dd is set to start_ddf1 inside the first loop
            // and reassigned as the numerator degree in the second loop.
            int i = ddf2; _n = op.ConstInt(i);
            for (; i < n; i += 2, _n = op.ConstInt(i))
            {
                first = op.Subtract(first, op.Divide(op.Multiply(two, first_c), _n));
                first_c = op.Divide(op.Multiply(op.Multiply(op.Add(dd = op.ConstInt(start_ddf1), _n), u), first_c), _n);
            }
            // _n now holds the final i, equal to n, which plays the part of j in the double
            // version.
            _n = op.ConstInt(i);
            for (i = start_ddf1, dd = op.ConstInt(i); i < m; i += 2, dd = op.ConstInt(i))
            {
                first = op.Add(first, op.Divide(op.Multiply(two, first_c), dd));
                first_c = op.Divide(op.Multiply(op.Multiply(op.Add(dd, _n), op.Subtract(one, u)), first_c), dd);
            }
            if (op.Compare(first, one) > 0)
            {
                first = one;
            }
            if (op.Compare(first, op.ConstInt(0)) < 0)
            {
                first = op.ConstInt(0);
            }
            return first;
        }
    }
    #endregion
}
