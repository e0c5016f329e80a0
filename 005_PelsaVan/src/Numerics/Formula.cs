/*
 * Represents symbolic formulas as immutable wrappers around LINQ expression trees. Formula
 * compares, hashes and prints by the wrapped tree, and Formula<T> requires that tree's Type to
 * equal T exactly. Every operator and math function builds a new node over the operands' trees,
 * passing a MethodInfo from the Method helper, and wraps it in a NumberFormula<T>; the operands
 * are never changed. MakeFunction turns a formula plus parameter formulas into a LambdaFormula
 * that can be compiled, while Substitute, Equate, ToConst and Convert rewrite the tree and rewrap
 * the result through Formulation.FromExpression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Linq.Expressions;
using Method = PelsaVan.OperationInfo.Method;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// Base of every formula kind; equality, hashing and text all work on the Expression tree
    /// rather than on object identity.
    /// </summary>
    public abstract class Formula : ElementValue<Formula>
    {
        public abstract Expression Expression { get; }

        public string Representation { get { return Expression.ToFormulationText(ExpressionFormats.None); } }

        public bool HasParameter<TParam>(ParameterFormula<TParam> parameter)
        {
            parameter.ArgumentNotNull(1);
            // True when this parameter's node occurs somewhere in the tree, so a parameter created
            // separately under the same name may not match.
            return Expression.Contains(parameter.Expression);
        }

        public Formula[] GetFreeParameters()
        {
            // The result is typed as the non-generic Formula because free parameters can each have
            // a different type.
            return Expression.GetParameterList().Select(p => Formulation.FromExpression(p)).ToArray();
        }

        public override bool Equals(Formula other)
        {
            // The runtime types must match before the trees are compared, so a ParameterFormula
            // and a NumberFormula never count as equal.
            if (ReferenceEquals(other, null) || GetType() != other.GetType()) return false;
            return Expression2.Equals(Expression, other.Expression);
        }

        public override int GetHashCode()
        {
            // The hash ignores the runtime type, which stays consistent with Equals because equal
            // formulas always have equal trees.
            return Expression2.GetHashCode(Expression);
        }

        public sealed override string ToString()
        {
            return Representation;
        }
    }

    public abstract class Formula<T> : Formula, IFunctionalCalculable<Formula<T>>, IInteger<Formula<T>>, IBitValue<Formula<T>>,
        INumeric<Formula<T>>, IComparable<Formula<T>>, IEquatable<Formula<T>>
    {
        /// <summary>
        /// Immutable tree; its Type was checked against T when the formula was built.
        /// </summary>
        private readonly Expression _ex;
        /// <summary>
        /// Never assigned, so it stays false; this makes the comparison nodes return plain bool
        /// even for nullable operands, which the Formula&lt;bool&gt; constructor needs.
        /// </summary>
        private static readonly bool _liftToNull;
        public sealed override Expression Expression { get { return _ex; } }

        internal Formula(Expression ex)
        {
            // The match must be exact: an int-typed tree cannot back a Formula<long>, so
            // Convert<TResult> has to be used instead.
            ex.ArgumentNotNull(1);
            (ex.Type == typeof(T)).ArgumentTrue(1);
            _ex = ex;
        }


        public bool Equals(Formula<T> other)
        {
            return base.Equals(other);
        }

        public int CompareTo(Formula<T> other)
        {
            // When Formulation.IsNull reports other as null, the result is 1, so this formula
            // sorts after it; otherwise the order comes from comparing the two trees.
            return Formulation.IsNull<T>(other) ? 1 : Expression.Compare(other.Expression);
        }

        public LambdaFormula<T, TD> MakeFunction<TD>(IEnumerable<Formula> parameters) where TD : class
        {
            // The as cast turns any formula that is not backed by a ParameterExpression into null
            // before the Where() call; the lambda keeps the remaining parameters in the order
            // given, and that order sets the delegate's argument order.
            var _p = parameters.Select(p => p.Expression as ParameterExpression).Where();
            // Compiling is left to LambdaFormula.Function; this step only builds the typed lambda
            // tree over the current body.
            return new LambdaFormula<T, TD>(Expression.Lambda<TD>(Expression, _p));
        }

        public LambdaFormula<T, TD> MakeFunction<TD>(params Formula[] parameters) where TD : class
        {
            return MakeFunction<TD>(parameters.AsEnumerable());
        }

        public LambdaFormula<T, Func<T>> MakeFunction()
        {
            return MakeFunction<Func<T>>(Enumerable.Empty<Formula>());
        }

        public LambdaFormula<T, Func<T1, T>> MakeFunction<T1>(ParameterFormula<T1> p1)
        {
            return MakeFunction<Func<T1, T>>(p1);
        }

        public LambdaFormula<T, Func<T1, T2, T>> MakeFunction<T1, T2>(ParameterFormula<T1> p1, ParameterFormula<T2> p2)
        {
            return MakeFunction<Func<T1, T2, T>>(p1, p2);
        }

        public LambdaFormula<T, Func<T1, T2, T3, T>> MakeFunction<T1, T2, T3>(ParameterFormula<T1> p1, ParameterFormula<T2> p2,
            ParameterFormula<T3> p3)
        {
            return MakeFunction<Func<T1, T2, T3, T>>(p1, p2, p3);
        }

        public Formula<T> Substitute<TParam>(ParameterFormula<TParam> parameter, Formula<TParam> value)
        {
            // Every occurrence of the parameter node is replaced by value's tree; both have type
            // TParam, so the body keeps type T.
            return Formulation.FromExpression<T>(Expression.Replace(parameter.Expression, value.Expression));
        }

        public Formula<T> Equate
            (EquateOptions options = EquateOptions.EquatedMonic)
        {
            return Formulation.FromExpression<T>(EquivalentExpressions.FromExpression(Expression).Equate(options).MakeExpression());
        }

        public Formula<T> ToConst()
        {
            return Formulation.FromExpression<T>(Expression.ToConst());
        }

        public Formula<T> ToPublicAccessMembers()
        {
            return Formulation.FromExpression<T>(Expression.ToPublicAccessMembers());
        }

        public Formula<TResult> Convert<TResult>()
        {
            return Formulation.FromExpression<TResult>(Expression.ConvertTo(typeof(TResult)));
        }

        public Formula Convert<TParam, TParamDest>(ParameterFormula<TParam> original, ParameterFormula<TParamDest> dest)
        {
            // Returned as the non-generic Formula because swapping a parameter for one of another
            // type can change the type of the whole tree.
            return Formulation.FromExpression(Expression2.Convert(Expression, original.Expression, dest.Expression));
        }

        #region Operator Overload

        public static Formula<T> operator +(Formula<T> x)
        {
            return new NumberFormula<T>(Expression.UnaryPlus(x.Expression, Method.UnaryPlus<T>()));
        }

        public static Formula<T> operator -(Formula<T> x)
        {
            return new NumberFormula<T>(Expression.Negate(x.Expression, Method.Negate<T>()));
        }

        /// <summary>
        /// Each binary operator passes the MethodInfo that Method supplies for T, so types without
        /// built-in operators can still form a node.
        /// </summary>
        public static Formula<T> operator +(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<T>(Expression.Add(x.Expression, y.Expression, Method.Add<T>()));
        }

        public static Formula<T> operator -(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<T>(Expression.Subtract(x.Expression, y.Expression, Method.Subtract<T>()));
        }

        public static Formula<T> operator *(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<T>(Expression.Multiply(x.Expression, y.Expression, Method.Multiply<T>()));
        }

        public static Formula<T> operator /(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<T>(Expression.Divide(x.Expression, y.Expression, Method.Divide<T>()));
        }

        public static Formula<T> operator %(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<T>(Expression.Modulo(x.Expression, y.Expression, Method.Modulo<T>()));
        }

        public static Formula<T> operator &(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<T>(Expression.And(x.Expression, y.Expression, Method.And<T>()));
        }

        public static Formula<T> operator |(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<T>(Expression.Or(x.Expression, y.Expression, Method.Or<T>()));
        }

        public static Formula<T> operator ^(Formula<T> x, Formula<T> y)
        {
            var code = Type.GetTypeCode(typeof(T));
            // Chooses Xor for integral primitives and bool, or for any T that Method has an
            // ExclusiveOr for, and Power otherwise. For int, the TypeCode is Int32, which lies
            // between Boolean and UInt64 and is not Char, so the result is Xor. For double, the
            // TypeCode Double lies past UInt64, so the result is Power unless
            // Method.ExclusiveOr<double>() is non-null. Char is left out of the Xor range.
            return Method.ExclusiveOr<T>() != null || typeof(T).IsPrimitive && code >= TypeCode.Boolean && code <= TypeCode.UInt64 && code != TypeCode.Char ? x.Xor(y) : x.Power(y);
        }

        public static Formula<T> operator ~(Formula<T> x)
        {
            return new NumberFormula<T>(Expression.OnesComplement(x.Expression, Method.OnesComplement<T>()));
        }

        public static Formula<T> operator !(Formula<T> x)
        {
            return new NumberFormula<T>(Expression.Not(x.Expression, Method.Not<T>()));
        }

        public static Formula<T> operator <<(Formula<T> x, int y)
        {
            // The shift count is embedded as a constant int node, not as a formula, so it cannot
            // depend on a parameter.
            return new NumberFormula<T>(
                Expression.LeftShift(x.Expression, Expression.Constant(y), Method.LeftShift<T>()));
        }

        public static Formula<T> operator >>(Formula<T> x, int y)
        {
            return new NumberFormula<T>(
                Expression.RightShift(x.Expression, Expression.Constant(y), Method.RightShift<T>()));
        }

        public static Formula<T> operator ++(Formula<T> x)
        {
            // For member access, first tries the built-in increment. If that throws, the error is
            // passed to Inform and the code falls through to the method-based node.
            if (x.Expression.NodeType == ExpressionType.MemberAccess)
            {
                try
                {
                    return new NumberFormula<T>(Expression.Increment(x.Expression));
                }
                catch (Exception ex)
                {
                    ex.Inform(Consoles.ErrorInternal);
                }
            }
            // The result is a new formula; x keeps its old tree, so ++ on a variable only rebinds
            // that variable.
            return new NumberFormula<T>(Expression.Increment(x.Expression, Method.Increment<T>()));
        }

        public static Formula<T> operator --(Formula<T> x)
        {
            if (x.Expression.NodeType == ExpressionType.MemberAccess)
            {
                try
                {
                    return new NumberFormula<T>(Expression.Decrement(x.Expression));
                }
                catch (Exception ex)
                {
                    ex.Inform(Consoles.ErrorInternal);
                }
            }
            return new NumberFormula<T>(Expression.Decrement(x.Expression, Method.Decrement<T>()));
        }

        public static Formula<bool> operator ==(Formula<T> x, Formula<T> y)
        {
            // Comparisons always produce Formula<bool> whatever T is, and the node's type is plain
            // bool because _liftToNull is false.
            return new NumberFormula<bool>(Expression.Equal(x.Expression, y.Expression, _liftToNull, Method.Equal<T>()));
        }

        public static Formula<bool> operator !=(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<bool>(Expression.NotEqual(x.Expression, y.Expression, _liftToNull, Method.NotEqual<T>()));
        }

        public static Formula<bool> operator >=(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<bool>(Expression.GreaterThanOrEqual(x.Expression, y.Expression, _liftToNull, Method.GreaterThanOrEqual<T>()));
        }

        public static Formula<bool> operator >(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<bool>(Expression.GreaterThan(x.Expression, y.Expression, _liftToNull, Method.GreaterThan<T>()));
        }

        public static Formula<bool> operator <(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<bool>(Expression.LessThan(x.Expression, y.Expression, _liftToNull, Method.LessThan<T>()));
        }

        public static Formula<bool> operator <=(Formula<T> x, Formula<T> y)
        {
            return new NumberFormula<bool>(Expression.LessThanOrEqual(x.Expression, y.Expression, _liftToNull, Method.LessThanOrEqual<T>()));
        }

        public static implicit operator Formula<T>(T value)
        {
            // Typing the constant explicitly as T keeps its node Type equal to T for a null value
            // or a value of a derived type, which the constructor requires.
            return new NumberFormula<T>(Expression.Constant(value, typeof(T)));
        }

        Formula<T> INumeric<Formula<T>>.Cast
        {
            get { return this; }
        }
        Formula<T> INumeric<Formula<T>>.Add(Formula<T> value)
        {
            return this + value;
        }
        Formula<T> INumeric<Formula<T>>.Multiply(Formula<T> value)
        {
            return this * value;
        }
        Formula<T> INumeric<Formula<T>>.ToMinus()
        {
            return -this;
        }
        Formula<T> INumeric<Formula<T>>.ToInverse()
        {
            // Builds 1 / this, with the constant one of type T taken from OperationInfo.ConstInt;
            // for example, x becomes 1 / x.
            return Formulation.Value<T>(OperationInfo.ConstInt<T>(1)) / this;
        }
        Formula<T> IInteger<Formula<T>>.Increment()
        {
            var value = this;
            // The ++ operator returns a new formula into the local variable, so this instance is
            // left unchanged.
            return ++value;
        }
        Formula<T> IInteger<Formula<T>>.Decrement()
        {
            var value = this;
            return --value;
        }
        Formula<T> IInteger<Formula<T>>.Shift(int shift)
        {
            // A negative amount shifts right by its magnitude: Shift(-3) gives this >> 3, and
            // Shift(2) gives this << 2.
            if (shift < 0) return this >> -shift;
            return this << shift;
        }
        Formula<T> IInteger<Formula<T>>.Mod(Formula<T> value)
        {
            return this % value;
        }
        Formula<T> IBitValue<Formula<T>>.Not()
        {
            return !this;
        }
        Formula<T> IBitValue<Formula<T>>.OnesComplement()
        {
            return ~this;
        }
        Formula<T> IBitValue<Formula<T>>.And(Formula<T> value)
        {
            return this & value;
        }
        Formula<T> IBitValue<Formula<T>>.Or(Formula<T> value)
        {
            return this | value;
        }

        #endregion

        public Formula<T> Xor(Formula<T> value)
        {
            return new NumberFormula<T>(Expression.ExclusiveOr(Expression, value.Expression, Method.ExclusiveOr<T>()));
        }

        public Formula<T> Ln()
        {
            // The math functions call static methods that Method resolves for T, so each result is
            // a call node, which NumberFormula accepts.
            return new NumberFormula<T>(Expression.Call(Method.Ln<T>(), Expression));
        }

        public Formula<T> Log(Formula<T> newBase)
        {
            return new NumberFormula<T>(Expression.Call(Method.Log<T>(), Expression, newBase.Expression));
        }

        public Formula<T> Power(Formula<T> power)
        {
            return new NumberFormula<T>(Expression.Power(Expression, power.Expression, Method.Power<T>()));
        }

        public Formula<T> Exp()
        {
            return new NumberFormula<T>(Expression.Call(Method.Exp<T>(), Expression));
        }

        public Formula<T> Sqrt()
        {
            return new NumberFormula<T>(Expression.Call(Method.Sqrt<T>(), Expression));
        }

        public Formula<T> Sin()
        {
            return new NumberFormula<T>(Expression.Call(Method.Sin<T>(), Expression));
        }

        public Formula<T> Cos()
        {
            return new NumberFormula<T>(Expression.Call(Method.Cos<T>(), Expression));
        }

        public Formula<T> Tan()
        {
            return new NumberFormula<T>(Expression.Call(Method.Tan<T>(), Expression));
        }

        public Formula<T> Asin()
        {
            return new NumberFormula<T>(Expression.Call(Method.Asin<T>(), Expression));
        }

        public Formula<T> Acos()
        {
            return new NumberFormula<T>(Expression.Call(Method.Acos<T>(), Expression));
        }

        public Formula<T> Atan()
        {
            return new NumberFormula<T>(Expression.Call(Method.Atan<T>(), Expression));
        }

        public Formula<T> Sinh()
        {
            return new NumberFormula<T>(Expression.Call(Method.Sinh<T>(), Expression));
        }

        public Formula<T> Cosh()
        {
            return new NumberFormula<T>(Expression.Call(Method.Cosh<T>(), Expression));
        }

        public Formula<T> Tanh()
        {
            return new NumberFormula<T>(Expression.Call(Method.Tanh<T>(), Expression));
        }
    }
}
