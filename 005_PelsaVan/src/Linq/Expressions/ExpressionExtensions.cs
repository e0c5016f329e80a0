/*
 * Extension methods that print, search, rewrite and partly evaluate expression trees. Replacer
 * asks a callback about each node top-down. It swaps in a returned node without visiting inside
 * it, or visits the children when the answer is null, and it can report after each subtree whether
 * a leaf condition held anywhere within. Evaluator uses that report once on the root to find every
 * node that depends on a parameter. It then replaces the largest remaining subtrees its predicate
 * selects with constants obtained by compiling and running them. Replace, Contains and
 * GetParameterList drive Replacer; ToConst and ToPublicAccessMembers drive Evaluator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan.Reflection;

namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 式の書き出し、置き換え、評価などの拡張メソッドを提供します。
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>式を文字列で表します。</summary>
        /// <param name="expression">式。</param>
        /// <param name="format">書式。<see cref="ExpressionFormats.CSharpExecution"/> ならコンパイルできる C# のコード。</param>
        /// <exception cref="NotSupportedException">書式で表せない節があります。</exception>
        public static string ToFormulationText(this Expression expression, ExpressionFormats format = ExpressionFormats.None)
        {
            Checker.ArgumentNotNull(expression);
            return new ExpressionFormulationWriter(format).Write(expression);
        }

        /// <summary>
        /// 引数によらない部分式のうち、公開されていないメンバー (ラムダ式が捕らえた変数など) を参照するものを、
        /// 評価した値の定数に置き換えます。
        /// </summary>
        /// <param name="expression">式。</param>
        /// <param name="isAccessible">参照してよいメンバーの条件。null なら公開されたメンバー。</param>
        public static TExpression ToPublicAccessMembers<TExpression>(this TExpression expression, Func<MemberInfo, bool> isAccessible = null)
            where TExpression : Expression
        {
            Checker.ArgumentNotNull(expression);
            // By default a member may stay in the tree only when IsPublicMember accepts it; any
            // other member access that doesn't depend on a parameter is evaluated now.
            isAccessible = isAccessible ?? IsPublicMember;
            return (TExpression)new Evaluator(node =>
            {
                var member = node as MemberExpression;
                return member != null && !isAccessible(member.Member);
            }).Visit(expression);
        }

        private static bool IsPublicMember(MemberInfo member)
        {
            // A member of a type that fails IsPublicAccessLevel is never accepted. A property
            // needs a public getter, and a member that is neither a field, a property nor a method
            // depends only on its type.
            if (!member.DeclaringType.IsPublicAccessLevel()) return false;
            var field = member as FieldInfo;
            if (field != null) return field.IsPublic;
            var property = member as PropertyInfo;
            if (property != null) return property.GetGetMethod() != null;
            var method = member as MethodBase;
            return method == null || method.IsPublic;
        }

        /// <summary>引数によらない部分式を、評価した値の定数に置き換えます。</summary>
        public static Expression ToConst(this Expression expression)
        {
            Checker.ArgumentNotNull(expression);
            // Constants, quotes and lambdas are left alone, so lambda bodies are still visited and
            // folded inside. Example: x + 2 * 3 becomes x + 6, because x depends on a parameter
            // and 2 * 3 does not.
            return new Evaluator(node => node.NodeType != ExpressionType.Constant && node.NodeType != ExpressionType.Quote && node.NodeType != ExpressionType.Lambda).Visit(expression);
        }

        /// <summary>式の中で <paramref name="from"/> と構造の等しい部分式をすべて <paramref name="to"/> に置き換えます。</summary>
        public static Expression Replace(this Expression expression, Expression from, Expression to)
        {
            Checker.ArgumentNotNull(expression);
            Checker.ArgumentNotNull(from);
            Checker.ArgumentNotNull(to);
            // A match is returned without visiting it, so a to that contains from doesn't loop,
            // and matches nested within a replaced subtree are not searched.
            return new Replacer(node => Expression2.Equals(node, from) ? to : null).Visit(expression);
        }

        /// <summary>式が <paramref name="target"/> と構造の等しい部分式を含むかどうかを返します。</summary>
        public static bool Contains(this Expression expression, Expression target)
        {
            Checker.ArgumentNotNull(expression);
            var found = false;
            // The callback always returns null, so the whole tree is walked even after a match is
            // found.
            new Replacer(node => { found = found || Expression2.Equals(node, target); return null; }).Visit(expression);
            return found;
        }

        /// <summary>式の中に現れる、式の中で宣言されていない引数を、現れる順に重複なく返します。</summary>
        public static IEnumerable<ParameterExpression> GetParameterList(this Expression expression)
        {
            Checker.ArgumentNotNull(expression);
            var declared = new HashSet<ParameterExpression>();
            var result = new List<ParameterExpression>();
            new Replacer(node =>
            {
                var lambda = node as LambdaExpression;
                // Lambdas are reached before their bodies, so their parameters are declared before
                // any use inside; the set only grows during the walk.
                if (lambda != null) declared.UnionWith(lambda.Parameters);
                var parameter = node as ParameterExpression;
                if (parameter != null && !declared.Contains(parameter) && !result.Any(p => Expression2.Equals(p, parameter))) result.Add(parameter);
                return null;
            }).Visit(expression);
            return result;
        }

        /// <summary>二つの式を、数式の文字列の序数順で比べます。</summary>
        public static int Compare(this Expression expression, Expression other)
        {
            if (ReferenceEquals(expression, other)) return 0;
            if (expression == null) return -1;
            if (other == null) return 1;
            return string.CompareOrdinal(expression.ToFormulationText(), other.ToFormulationText());
        }

        /// <summary>式を指定の型へ変換する式を返します。型が同じならそのままです。</summary>
        public static Expression ConvertTo(this Expression expression, Type type)
        {
            Checker.ArgumentNotNull(expression);
            Checker.ArgumentNotNull(type);
            return expression.Type == type ? expression : Expression.Convert(expression, type);
        }

        /// <summary>式が参照するメンバー (フィールド、プロパティ、メソッド、コンストラクター) を返します。なければ null です。</summary>
        public static MemberInfo GetMember(this Expression expression)
        {
            while (expression != null)
            {
                switch (expression.NodeType)
                {
                    case ExpressionType.Convert:
                    case ExpressionType.ConvertChecked:
                    case ExpressionType.Quote:
                    case ExpressionType.TypeAs:
                        // Conversions, quotes and TypeAs are looked through, and a lambda yields
                        // its body, so a lambda whose body boxes a property read still gives that
                        // property.
                        expression = ((UnaryExpression)expression).Operand;
                        break;
                    case ExpressionType.Lambda:
                        expression = ((LambdaExpression)expression).Body;
                        break;
                    case ExpressionType.MemberAccess:
                        return ((MemberExpression)expression).Member;
                    case ExpressionType.Call:
                        return ((MethodCallExpression)expression).Method;
                    case ExpressionType.New:
                        return ((NewExpression)expression).Constructor;
                    case ExpressionType.MemberInit:
                        return ((MemberInitExpression)expression).NewExpression.Constructor;
                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// 自分自身を引数に取る再帰の定義から、再帰するデリゲート、再帰を引数のまま残した式、およびその引数を作ります。
        /// </summary>
        /// <param name="recursiveDefinition">自分自身を受けてラムダ式を返す定義。例: <c>f =&gt; n =&gt; n &lt;= 1 ? 1 : n * f(n - 1)</c>。</param>
        /// <param name="tailCall">末尾呼び出しとしてコンパイルする場合は <c>true</c>。</param>
        public static Tuple<TD, Expression<TD>, ParameterExpression> RecursiveTuple<TD>(this Expression<Func<TD, Expression<TD>>> recursiveDefinition, bool tailCall)
            where TD : class
        {
            Checker.ArgumentNotNull(recursiveDefinition);
            var self = recursiveDefinition.Parameters[0];
            // Quote and Convert wrappers around the returned lambda are peeled off before it must
            // be an Expression<TD>.
            var body = recursiveDefinition.Body;
            while (body.NodeType == ExpressionType.Quote || body.NodeType == ExpressionType.Convert) body = ((UnaryExpression)body).Operand;
            var inner = body as Expression<TD>;
            Checker.ArgumentTrue(inner != null);
            inner = Expression.Lambda<TD>(inner.Body, inner.Name, tailCall, inner.Parameters);
            var variable = Expression.Variable(typeof(TD), self.Name);
            // Builds v = inner with self replaced by v, then returns v. The lambda reads v only
            // when called, which is after the assignment, so each self call reaches the finished
            // delegate. Example: f => n => n <= 1 ? 1 : n * f(n - 1) gives a delegate that maps 5
            // to 120.
            var recursive = Expression.Lambda<Func<TD>>(Expression.Block(new[] { variable },
                Expression.Assign(variable, new Replacer(node => node == self ? variable : null).Visit(inner)),
                variable));
            // Item2 still holds self as an unbound parameter, given as Item3, so it cannot be
            // compiled on its own.
            return Tuple.Create(recursive.Compile()(), inner, self);
        }

        /// <summary>条件に合う部分式を、評価した値の定数に置き換えます。引数に依存する部分式は残します。</summary>
        private sealed class Evaluator : ExpressionVisitor
        {
            private readonly Func<Expression, bool> _target;
            /// <summary>
            /// Built on the first Visit, which is the root, then used for every nested visit of
            /// that walk.
            /// </summary>
            private HashSet<Expression> _dependent;

            public Evaluator(Func<Expression, bool> target) { _target = target; }

            public override Expression Visit(Expression node)
            {
                if (node == null) return null;
                if (_dependent == null)
                {
                    _dependent = new HashSet<Expression>();
                    MarkDependent(node);
                }
                // Checked top-down, so once a node is folded its children are not visited. Void
                // nodes are skipped because they have no value to box.
                if (!_dependent.Contains(node) && _target(node) && node.Type != typeof(void))
                {
                    // The node is boxed to object so that one Func<object> lambda type serves
                    // every node, and the constant keeps the node's static type.
                    return Expression.Constant(Expression.Lambda<Func<object>>(Expression.Convert(node, typeof(object))).Compile()(), node.Type);
                }
                return base.Visit(node);
            }

            private void MarkDependent(Expression root)
            {
                // Parameters are the leaves. After each subtree the flag tells whether any
                // parameter lies below, and such nodes are recorded as dependent.
                new Replacer(null, node =>
                {
                    if (node is ParameterExpression) { _dependent.Add(node); return true; }
                    return false;
                }, (node, dependent) => { if (dependent) _dependent.Add(node); }).Visit(root);
            }
        }

        /// <summary>部分式ごとに置き換えを問い合わせます。null なら置き換えずに子をたどります。</summary>
        private sealed class Replacer : ExpressionVisitor
        {
            private readonly Func<Expression, Expression> _replace;
            private readonly Func<Expression, bool> _leaf;
            private readonly Action<Expression, bool> _after;
            /// <summary>
            /// Whether the leaf condition held in the subtree being visited. It is reset per node
            /// and combined afterwards, so an earlier sibling's result never marks a later sibling.
            /// </summary>
            private bool _flag;

            public Replacer(Func<Expression, Expression> replace) { _replace = replace; }

            public Replacer(Func<Expression, Expression> replace, Func<Expression, bool> leaf, Action<Expression, bool> after)
            {
                _replace = replace;
                _leaf = leaf;
                _after = after;
            }

            public override Expression Visit(Expression node)
            {
                if (node == null) return null;
                var replaced = _replace == null ? null : _replace(node);
                if (replaced != null) return replaced;
                if (_after == null) return base.Visit(node);
                // 子のどれかが条件に合えば、親も合うとして後から通知する。
                var outer = _flag;
                _flag = _leaf(node);
                var result = base.Visit(node);
                _after(node, _flag);
                _flag = outer || _flag;
                return result;
            }
        }
    }
}
