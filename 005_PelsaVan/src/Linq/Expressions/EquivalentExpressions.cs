/*
 * Rewrites a numeric expression tree into a sum of terms, each a coefficient times a list of
 * factor expressions, so equal polynomials written differently end up in the same shape.
 * FromExpression expands the tree recursively with Expand. Normalize then sorts each term's
 * factors by their formulation text, keys the term by those texts and sums the coefficients of
 * equal keys, dropping zero sums. Equate can divide through by the leading coefficient, and
 * MakeExpression rebuilds a tree of the original type from the terms. Expressions whose type isn't
 * a numeric primitive keep no terms and come back as they were given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.Numerics;

namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 数値の式を、係数と因子の積の和 (多項式) として表します。和、差、積、符号反転、定数での除算と
    /// 整数乗のほかの部分式は、ひとつの因子として扱います。
    /// </summary>
    public sealed class EquivalentExpressions
    {
        private readonly Type _type;
        /// <summary>
        /// Returned by MakeExpression when the type isn't numeric and so no terms exist.
        /// </summary>
        private readonly Expression _original;
        // 因子の並び (数式の文字列で整列) をキーにした項。
        private readonly SortedDictionary<string, KeyValuePair<double, Expression[]>> _terms;

        private EquivalentExpressions(Type type, Expression original, SortedDictionary<string, KeyValuePair<double, Expression[]>> terms)
        {
            _type = type;
            _original = original;
            _terms = terms;
        }

        /// <summary>式を多項式に展開します。数値の基本型でない式は、そのまま保ちます。</summary>
        public static EquivalentExpressions FromExpression(Expression expression)
        {
            Checker.ArgumentNotNull(expression);
            var code = Type.GetTypeCode(expression.Type);
            // TypeCodes from SByte to Decimal are the numeric primitives; anything else, such as
            // Boolean, String or Object, is kept whole.
            if (code < TypeCode.SByte || code > TypeCode.Decimal) return new EquivalentExpressions(expression.Type, expression, null);
            return new EquivalentExpressions(expression.Type, expression, Normalize(Expand(expression)));
        }

        private static SortedDictionary<string, KeyValuePair<double, Expression[]>> Normalize(IEnumerable<KeyValuePair<double, Expression[]>> terms)
        {
            var result = new SortedDictionary<string, KeyValuePair<double, Expression[]>>(StringComparer.Ordinal);
            foreach (var term in terms)
            {
                var factors = term.Value.OrderBy(f => f.ToFormulationText(), StringComparer.Ordinal).ToArray();
                var key = string.Join(" * ", factors.Select(f => f.ToFormulationText()));
                KeyValuePair<double, Expression[]> existing;
                // Terms with the same factor key merge. Example: (x + 1) * (x - 1) expands to x*x,
                // -x, +x and -1. The x terms sum to 0 and are removed, leaving x*x and -1.
                var coefficient = term.Key + (result.TryGetValue(key, out existing) ? existing.Key : 0);
                if (coefficient == 0) result.Remove(key);
                else result[key] = new KeyValuePair<double, Expression[]>(coefficient, factors);
            }
            return result;
        }

        private static IEnumerable<KeyValuePair<double, Expression[]>> Term(double coefficient, params Expression[] factors)
        {
            return new[] { new KeyValuePair<double, Expression[]>(coefficient, factors) };
        }

        private static IEnumerable<KeyValuePair<double, Expression[]>> Expand(Expression node)
        {
            switch (node.NodeType)
            {
                case ExpressionType.Constant:
                    // A constant becomes a term with no factors, so its coefficient is its value.
                    return Term(Convert.ToDouble(((ConstantExpression)node).Value, CultureInfo.InvariantCulture));
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.UnaryPlus:
                    {
                        var operand = ((UnaryExpression)node).Operand;
                        var code = Type.GetTypeCode(operand.Type);
                        // Numeric-to-numeric conversions are looked through; a conversion from any
                        // other type stays an opaque factor.
                        return code >= TypeCode.SByte && code <= TypeCode.Decimal ? Expand(operand) : Term(1, node);
                    }
                case ExpressionType.Negate:
                case ExpressionType.NegateChecked:
                    return Scale(Expand(((UnaryExpression)node).Operand), -1);
                case ExpressionType.Add:
                case ExpressionType.AddChecked:
                    return Expand(((BinaryExpression)node).Left).Concat(Expand(((BinaryExpression)node).Right));
                case ExpressionType.Subtract:
                case ExpressionType.SubtractChecked:
                    return Expand(((BinaryExpression)node).Left).Concat(Scale(Expand(((BinaryExpression)node).Right), -1));
                case ExpressionType.Multiply:
                case ExpressionType.MultiplyChecked:
                    {
                        var right = Expand(((BinaryExpression)node).Right).ToArray();
                        // Multiplication distributes: each left term pairs with each right term,
                        // multiplying coefficients and joining factors. The right side is
                        // materialised once so it isn't expanded again for every left term.
                        return Expand(((BinaryExpression)node).Left).SelectMany(l => right.Select(r => new KeyValuePair<double, Expression[]>(l.Key * r.Key, l.Value.Concat(r.Value).ToArray()))).ToArray();
                    }
                case ExpressionType.Divide:
                    {
                        var divisor = ((BinaryExpression)node).Right as ConstantExpression;
                        // Only division by a constant in a non-integer type is distributed,
                        // because integer division truncates and scaling by the reciprocal would
                        // change the result.
                        if (divisor == null || IsInteger(node.Type)) break;
                        return Scale(Expand(((BinaryExpression)node).Left), 1 / Convert.ToDouble(divisor.Value, CultureInfo.InvariantCulture));
                    }
                case ExpressionType.Power:
                    {
                        var exponent = ((BinaryExpression)node).Right as ConstantExpression;
                        if (exponent == null) break;
                        var n = Convert.ToDouble(exponent.Value, CultureInfo.InvariantCulture);
                        // Only a constant whole exponent of zero or more is expanded, by repeated
                        // multiplication; n = 0 leaves the single term 1 with no factors.
                        if (n < 0 || n != Math.Floor(n)) break;
                        var factor = Expand(((BinaryExpression)node).Left).ToArray();
                        IEnumerable<KeyValuePair<double, Expression[]>> result = Term(1);
                        for (var i = 0; i < n; i++) result = result.SelectMany(l => factor.Select(r => new KeyValuePair<double, Expression[]>(l.Key * r.Key, l.Value.Concat(r.Value).ToArray()))).ToArray();
                        return result;
                    }
            }
            return Term(1, node);
        }

        private static bool IsInteger(Type type)
        {
            var code = Type.GetTypeCode(type);
            return code >= TypeCode.SByte && code <= TypeCode.UInt64;
        }

        private static IEnumerable<KeyValuePair<double, Expression[]>> Scale(IEnumerable<KeyValuePair<double, Expression[]>> terms, double factor)
        {
            return terms.Select(t => new KeyValuePair<double, Expression[]>(t.Key * factor, t.Value));
        }

        /// <summary>式を整理します。</summary>
        /// <param name="options"><see cref="EquateOptions.EquatedMonic"/> なら、次数の最も高い項 (同じ次数では因子の並びの先の項) の係数で全体を割ります。</param>
        public EquivalentExpressions Equate(EquateOptions options)
        {
            if (_terms == null || _terms.Count == 0 || options != EquateOptions.EquatedMonic) return this;
            // OrderByDescending is stable and the dictionary is sorted by key, so among the terms
            // with the most factors, the one with the smallest key leads.
            var leading = _terms.Values.OrderByDescending(t => t.Value.Length).First().Key;
            // For integer types the division must be exact for every coefficient. Example: 2*x*x +
            // 4*x + 6 becomes x*x + 2*x + 3, while 2*x*x + 3 is returned unchanged.
            if (IsInteger(_type) && _terms.Values.Any(t => t.Key % leading != 0)) return this;
            return new EquivalentExpressions(_type, _original, Normalize(Scale(_terms.Values, 1 / leading)));
        }

        /// <summary>多項式を、次数の高い項から順に和の式にします。</summary>
        public Expression MakeExpression()
        {
            if (_terms == null) return _original;
            Expression result = null;
            foreach (var term in _terms.Values.OrderByDescending(t => t.Value.Length))
            {
                var coefficient = Math.Abs(term.Key);
                // The coefficient is written only when it isn't 1 or the term has no factors; its
                // sign is applied when the term joins the sum.
                Expression product = term.Value.Length == 0 || coefficient != 1 ? Constant(coefficient) : null;
                foreach (var factor in term.Value)
                {
                    var value = factor.Type == _type ? factor : Expression.Convert(factor, _type);
                    product = product == null ? value : Expression.Multiply(product, value);
                }
                result = result == null
                    ? (term.Key < 0 ? Expression.Negate(product) : product)
                    : (term.Key < 0 ? Expression.Subtract(result, product) : Expression.Add(result, product));
            }
            // When every term cancelled, the result is the constant 0 of the original type.
            return result ?? Constant(0);
        }

        private Expression Constant(double value)
        {
            return Expression.Constant(Convert.ChangeType(value, _type, CultureInfo.InvariantCulture), _type);
        }
    }
}
