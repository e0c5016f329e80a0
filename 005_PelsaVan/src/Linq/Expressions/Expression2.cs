/*
 * Structural comparison flattens each expression tree into a token list with a visitor, in
 * visiting order. Equals compares two such lists element by element, and GetHashCode folds the
 * same list, so the two stay consistent. Convert is separate: it swaps one subexpression for
 * another through Replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 式の構造による比較と置き換えを提供します。引数は名前と型が同じなら等しいとみなします。
    /// </summary>
    public static class Expression2
    {
        /// <summary>二つの式の構造が等しいかどうかを返します。</summary>
        public static bool Equals(Expression x, Expression y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            // Fresh token lists are built for both trees on every call. Tokens use their own
            // Equals, so constants compare by value.
            return Tokens.Of(x).SequenceEqual(Tokens.Of(y));
        }

        /// <summary>式の構造から求めるハッシュ値を返します。構造が等しい式は同じ値になります。</summary>
        public static int GetHashCode(Expression expression)
        {
            // Null tokens from absent child nodes contribute 0, and unchecked lets the sum wrap
            // instead of throwing. Example: tokens [a, b] give (17*31+ha)*31+hb.
            return Tokens.Of(expression).Aggregate(17, (hash, token) => unchecked(hash * 31 + (token?.GetHashCode() ?? 0)));
        }

        /// <summary>式の中の引数 <paramref name="original"/> を <paramref name="dest"/> に置き換えます。型が違えば元の型へ変換します。</summary>
        public static Expression Convert(Expression expression, Expression original, Expression dest)
        {
            Checker.ArgumentNotNull(dest);
            // Example: replacing an int parameter with a long expression gives Convert(dest, int),
            // so the surrounding tree keeps its types.
            var replacement = dest.Type == original.Type ? dest : Expression.Convert(dest, original.Type);
            return expression.Replace(original, replacement);
        }

        /// <summary>式の節を、種類、型、およびメンバー、値または名前の並びにします。</summary>
        private sealed class Tokens : ExpressionVisitor
        {
            private readonly List<object> _tokens = new List<object>();

            public static List<object> Of(Expression expression)
            {
                var visitor = new Tokens();
                visitor.Visit(expression);
                return visitor._tokens;
            }

            public override Expression Visit(Expression node)
            {
                // A null token keeps positions aligned, so a missing child in one tree cannot line
                // up with a present one in the other.
                if (node == null) { _tokens.Add(null); return null; }
                _tokens.Add(node.NodeType);
                _tokens.Add(node.Type);
                return base.Visit(node);
            }

            protected override Expression VisitConstant(ConstantExpression node) { _tokens.Add(node.Value); return node; }
            /// <summary>
            /// Only the name is added here, and Visit adds the type. Two distinct parameters with
            /// the same name and type therefore give equal tokens.
            /// </summary>
            protected override Expression VisitParameter(ParameterExpression node) { _tokens.Add(node.Name); return node; }
            protected override Expression VisitMember(MemberExpression node) { _tokens.Add(node.Member); return base.VisitMember(node); }
            protected override Expression VisitMethodCall(MethodCallExpression node) { _tokens.Add(node.Method); return base.VisitMethodCall(node); }
            protected override Expression VisitNew(NewExpression node) { _tokens.Add(node.Constructor); return base.VisitNew(node); }
            /// <summary>
            /// Method is null for built-in operators, so those add a null token.
            /// </summary>
            protected override Expression VisitBinary(BinaryExpression node) { _tokens.Add(node.Method); return base.VisitBinary(node); }
            protected override Expression VisitUnary(UnaryExpression node) { _tokens.Add(node.Method); return base.VisitUnary(node); }
            protected override Expression VisitTypeBinary(TypeBinaryExpression node) { _tokens.Add(node.TypeOperand); return base.VisitTypeBinary(node); }
            protected override Expression VisitLambda<T>(Expression<T> node) { _tokens.Add(node.Parameters.Count); return base.VisitLambda(node); }
            protected override MemberBinding VisitMemberBinding(MemberBinding node) { _tokens.Add(node.Member); return base.VisitMemberBinding(node); }
        }
    }
}
