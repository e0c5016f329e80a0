/*
 * Turns a LINQ expression tree into C# syntax text in one of two forms. The execution form is
 * compilable code with global type names, casts and generic arguments. The formula form drops
 * casts and quotes, writes members of constants by name alone, and shows extension methods as
 * instance calls. Write(Expression, int) decides parentheses by comparing a node's Precedence with
 * the value its parent passes down, then hands the node to WriteCore, which recurses into operands
 * and uses WriteCall for method calls. All text goes into one StringBuilder owned by the instance
 * and never cleared, so repeated calls accumulate text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using PelsaVan.Reflection;

namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 式を C# の構文の文字列に書き出します。
    /// </summary>
    internal sealed class ExpressionFormulationWriter
    {
        private static readonly ClrCodeLiteralizer __literalizer = new ClrCodeLiteralizer();
        private readonly ExpressionFormats _format;
        /// <summary>
        /// Output accumulates here for the writer's lifetime and is never cleared, so a second call
        /// to Write(Expression) returns the first text followed by the second.
        /// </summary>
        private readonly StringBuilder _builder = new StringBuilder();

        public ExpressionFormulationWriter(ExpressionFormats format) { _format = format; }

        private bool Execution { get { return _format == ExpressionFormats.CSharpExecution; } }

        public string Write(Expression expression)
        {
            // Outer precedence 0 is below every value Precedence returns, so the root expression
            // is never parenthesized.
            Write(expression, 0);
            return _builder.ToString();
        }

        private string TypeName(Type type)
        {
            // The execution format qualifies type names with global:: so the code compiles; the
            // formula format drops the namespace so it reads more easily.
            return type.ToTypeString(Execution ? TypeStringFormats.Global : TypeStringFormats.WithoutNamespace);
        }

        // C# の演算子の優先順位 (大きいほど強く結び付く)。
        private static int Precedence(ExpressionType type)
        {
            // Write parenthesizes a child only when this value is lower than the one its parent
            // passes down. Every kind not listed, such as constants, parameters, calls, member
            // access and indexing, gets 15, the tightest, so it is never wrapped.
            switch (type)
            {
                case ExpressionType.Lambda: return 1;
                case ExpressionType.Conditional: return 2;
                case ExpressionType.Coalesce: return 3;
                case ExpressionType.OrElse: return 4;
                case ExpressionType.AndAlso: return 5;
                case ExpressionType.Or: return 6;
                case ExpressionType.ExclusiveOr: return 7;
                case ExpressionType.And: return 8;
                case ExpressionType.Equal: case ExpressionType.NotEqual: return 9;
                case ExpressionType.LessThan: case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan: case ExpressionType.GreaterThanOrEqual:
                case ExpressionType.TypeIs: case ExpressionType.TypeAs: return 10;
                case ExpressionType.LeftShift: case ExpressionType.RightShift: return 11;
                case ExpressionType.Add: case ExpressionType.AddChecked: case ExpressionType.Subtract: case ExpressionType.SubtractChecked: return 12;
                case ExpressionType.Multiply: case ExpressionType.MultiplyChecked: case ExpressionType.Divide: case ExpressionType.Modulo: return 13;
                case ExpressionType.Negate: case ExpressionType.NegateChecked: case ExpressionType.UnaryPlus: case ExpressionType.Not:
                case ExpressionType.OnesComplement: case ExpressionType.Convert: case ExpressionType.ConvertChecked: return 14;
                default: return 15;
            }
        }

        private static string Operator(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.Add: case ExpressionType.AddChecked: return "+";
                case ExpressionType.Subtract: case ExpressionType.SubtractChecked: return "-";
                case ExpressionType.Multiply: case ExpressionType.MultiplyChecked: return "*";
                case ExpressionType.Divide: return "/";
                case ExpressionType.Modulo: return "%";
                case ExpressionType.And: return "&";
                case ExpressionType.Or: return "|";
                case ExpressionType.ExclusiveOr: return "^";
                case ExpressionType.AndAlso: return "&&";
                case ExpressionType.OrElse: return "||";
                case ExpressionType.Equal: return "==";
                case ExpressionType.NotEqual: return "!=";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                case ExpressionType.LeftShift: return "<<";
                case ExpressionType.RightShift: return ">>";
                case ExpressionType.Coalesce: return "??";
                // Binary kinds with no operator listed here, such as Assign, end up raising
                // NotSupportedException. Power and ArrayIndex are handled in WriteCore before
                // reaching this.
                default: throw new NotSupportedException(type.ToString());
            }
        }

        private void Write(Expression node, int outer)
        {
            // In the formula format, casts and quotes are invisible: the operand is written in
            // their place with the parent's outer precedence. For example, Convert(x + 1) under a
            // multiplication still gets parentheses, because the addition (12) is compared with
            // 13.
            if (!Execution && (node.NodeType == ExpressionType.Convert || node.NodeType == ExpressionType.ConvertChecked || node.NodeType == ExpressionType.Quote))
            {
                Write(((UnaryExpression)node).Operand, outer);
                return;
            }
            var precedence = Precedence(node.NodeType);
            var constant = node as ConstantExpression;
            // A constant whose invariant text starts with a minus sign, such as -1 or -2.5, counts
            // as negative. Strings and chars are excluded because their text is quoted.
            var negative = constant != null && constant.Value is IConvertible && !(constant.Value is string) && !(constant.Value is char)
                && Convert.ToString(constant.Value, System.Globalization.CultureInfo.InvariantCulture).StartsWith("-");
            // Negatives are also wrapped under a unary operator, cast or postfix context (outer 14
            // or 15). Negate of the constant -1 writes -(-1) rather than --1, and an
            // execution-format cast writes (T)(-1).
            var parenthesis = precedence < outer || negative && outer >= 14;
            if (parenthesis) _builder.Append('(');
            WriteCore(node, precedence);
            if (parenthesis) _builder.Append(')');
        }

        /// <summary>
        /// Each item is written at outer 0 because the surrounding commas and brackets already
        /// delimit it, so no argument gets parentheses of its own.
        /// </summary>
        private void WriteList(IEnumerable<Expression> nodes)
        {
            var first = true;
            foreach (var node in nodes)
            {
                if (!first) _builder.Append(", ");
                Write(node, 0);
                first = false;
            }
        }

        /// <summary>
        /// precedence is the node's own value from Precedence; each case passes it, or one more, to
        /// its operands. Kinds without a case fall through to the binary form after the switch.
        /// </summary>
        private void WriteCore(Expression node, int precedence)
        {
            switch (node.NodeType)
            {
                case ExpressionType.Constant:
                    {
                        var value = ((ConstantExpression)node).Value;
                        // In execution, a null of a non-object type becomes default(T) so the code
                        // keeps its type; other values go through the literalizer. In the formula
                        // format only strings, chars, bools and null are literalized. Other
                        // formattable values except enums use the invariant culture, so 2.5 never
                        // becomes 2,5, and the rest use their own ToString.
                        if (Execution) _builder.Append(value == null && node.Type != typeof(object) ? "default(" + TypeName(node.Type) + ")" : __literalizer.Literalize(value));
                        else if (value is string || value is char || value is bool || value == null) _builder.Append(__literalizer.Literalize(value));
                        else if (value is IFormattable && !(value is Enum)) _builder.Append(((IFormattable)value).ToString(null, System.Globalization.CultureInfo.InvariantCulture));
                        else _builder.Append(value);
                        return;
                    }
                case ExpressionType.Parameter:
                    _builder.Append(((ParameterExpression)node).Name);
                    return;
                case ExpressionType.MemberAccess:
                    {
                        var member = (MemberExpression)node;
                        // 数式では、捕らえた変数などの定数のメンバーを名前だけで書く。
                        if (!Execution && member.Expression is ConstantExpression) { _builder.Append(member.Member.Name); return; }
                        // A null target means a static member, which is written after its
                        // declaring type's name.
                        if (member.Expression == null) _builder.Append(TypeName(member.Member.DeclaringType));
                        else Write(member.Expression, 15);
                        _builder.Append('.').Append(member.Member.Name);
                        return;
                    }
                case ExpressionType.Call:
                    WriteCall((MethodCallExpression)node);
                    return;
                case ExpressionType.Invoke:
                    {
                        var invoke = (InvocationExpression)node;
                        // The delegate is written at outer 15, so anything looser is wrapped:
                        // invoking a lambda writes (x => x)(1).
                        Write(invoke.Expression, 15);
                        _builder.Append('(');
                        WriteList(invoke.Arguments);
                        _builder.Append(')');
                        return;
                    }
                case ExpressionType.Lambda:
                    {
                        var lambda = (LambdaExpression)node;
                        // Execution always writes (Type x) with typed parameters. The formula
                        // format omits types and drops the parentheses only for exactly one
                        // parameter, e.g. x => x + 1 but () => 1 and (x, y) => x.
                        var typed = Execution || lambda.Parameters.Count != 1;
                        _builder.Append(typed ? "(" : "");
                        _builder.Append(string.Join(", ", lambda.Parameters.Select(p => Execution ? TypeName(p.Type) + " " + p.Name : p.Name)));
                        _builder.Append(typed ? ")" : "").Append(" => ");
                        // The body gets outer 1, the lowest value Precedence returns, so no body
                        // is wrapped.
                        Write(lambda.Body, 1);
                        return;
                    }
                case ExpressionType.Conditional:
                    {
                        var conditional = (ConditionalExpression)node;
                        // The test gets one more than the conditional's own 2, so a nested
                        // conditional in the test is wrapped, while one in either branch is not,
                        // matching C#'s right-associative ?:.
                        Write(conditional.Test, precedence + 1);
                        _builder.Append(" ? ");
                        Write(conditional.IfTrue, precedence);
                        _builder.Append(" : ");
                        Write(conditional.IfFalse, precedence);
                        return;
                    }
                case ExpressionType.ArrayIndex:
                    {
                        var binary = (BinaryExpression)node;
                        // The array is written at 15 so that a looser expression is wrapped before
                        // the brackets; the index needs no parentheses inside them.
                        Write(binary.Left, 15);
                        _builder.Append('[');
                        Write(binary.Right, 0);
                        _builder.Append(']');
                        return;
                    }
                case ExpressionType.Power:
                    {
                        var binary = (BinaryExpression)node;
                        // Power has no C# operator, so it becomes a call; only the execution
                        // format names System.Math.
                        _builder.Append(Execution ? "global::System.Math.Pow(" : "Pow(");
                        WriteList(new[] { binary.Left, binary.Right });
                        _builder.Append(')');
                        return;
                    }
                case ExpressionType.ArrayLength:
                    // .Length binds like a member access, so the operand is written at 15.
                    Write(((UnaryExpression)node).Operand, 15);
                    _builder.Append(".Length");
                    return;
                case ExpressionType.Negate: case ExpressionType.NegateChecked: case ExpressionType.UnaryPlus:
                case ExpressionType.Not: case ExpressionType.OnesComplement:
                    {
                        var unary = (UnaryExpression)node;
                        // Not becomes ~ for non-boolean operands, where it is bitwise, and ! for
                        // bool and bool?. OnesComplement is always ~, and the Negate kinds are -.
                        _builder.Append(node.NodeType == ExpressionType.UnaryPlus ? "+" :
                            node.NodeType == ExpressionType.OnesComplement || node.NodeType == ExpressionType.Not && unary.Operand.Type != typeof(bool) && unary.Operand.Type != typeof(bool?) ? "~" :
                            node.NodeType == ExpressionType.Not ? "!" : "-");
                        // The operand shares precedence 14, so a nested unary or cast stays bare,
                        // as in -~x, while a binary operand is wrapped, as in -(a + b).
                        Write(unary.Operand, precedence);
                        return;
                    }
                case ExpressionType.Convert: case ExpressionType.ConvertChecked:
                    {
                        var unary = (UnaryExpression)node;
                        // Only the execution format reaches this case, because Write strips casts
                        // in the formula format.
                        _builder.Append('(').Append(TypeName(node.Type)).Append(')');
                        Write(unary.Operand, precedence);
                        return;
                    }
                case ExpressionType.Quote:
                    // Also reached only in execution. A quote has no syntax of its own, so only
                    // its operand is written.
                    Write(((UnaryExpression)node).Operand, precedence);
                    return;
                case ExpressionType.TypeAs:
                    Write(((UnaryExpression)node).Operand, precedence);
                    _builder.Append(" as ").Append(TypeName(node.Type));
                    return;
                case ExpressionType.TypeIs:
                    {
                        var typeIs = (TypeBinaryExpression)node;
                        Write(typeIs.Expression, precedence);
                        _builder.Append(" is ").Append(TypeName(typeIs.TypeOperand));
                        return;
                    }
                case ExpressionType.Default:
                    _builder.Append("default(").Append(TypeName(node.Type)).Append(')');
                    return;
                case ExpressionType.New:
                    {
                        var create = (NewExpression)node;
                        _builder.Append("new ").Append(TypeName(node.Type)).Append('(');
                        WriteList(create.Arguments);
                        _builder.Append(')');
                        return;
                    }
                case ExpressionType.NewArrayInit:
                    _builder.Append("new ").Append(TypeName(node.Type.GetElementType())).Append("[] { ");
                    WriteList(((NewArrayExpression)node).Expressions);
                    _builder.Append(" }");
                    return;
                case ExpressionType.NewArrayBounds:
                    // NewArrayBounds puts one size per dimension inside the brackets, e.g. new
                    // T[2, 3] for a two-dimensional array.
                    _builder.Append("new ").Append(TypeName(node.Type.GetElementType())).Append('[');
                    WriteList(((NewArrayExpression)node).Expressions);
                    _builder.Append(']');
                    return;
                case ExpressionType.MemberInit:
                    {
                        var init = (MemberInitExpression)node;
                        // WriteCore is called instead of Write, so the new expression is written
                        // with no parentheses check, and the initializer braces follow directly.
                        WriteCore(init.NewExpression, precedence);
                        _builder.Append(" { ");
                        var first = true;
                        foreach (var binding in init.Bindings)
                        {
                            var assignment = binding as MemberAssignment;
                            // Only plain member assignments are supported; nested member or list
                            // bindings raise NotSupportedException naming the binding type.
                            if (assignment == null) throw new NotSupportedException(binding.BindingType.ToString());
                            if (!first) _builder.Append(", ");
                            _builder.Append(assignment.Member.Name).Append(" = ");
                            Write(assignment.Expression, 0);
                            first = false;
                        }
                        _builder.Append(" }");
                        return;
                    }
                case ExpressionType.ListInit:
                    {
                        var init = (ListInitExpression)node;
                        WriteCore(init.NewExpression, precedence);
                        _builder.Append(" { ");
                        var first = true;
                        foreach (var initializer in init.Initializers)
                        {
                            if (!first) _builder.Append(", ");
                            // A single-argument initializer is written as its argument alone.
                            // Several arguments form an inner brace group, as with dictionary
                            // entries { { k, v } }.
                            if (initializer.Arguments.Count == 1) Write(initializer.Arguments[0], 0);
                            else { _builder.Append("{ "); WriteList(initializer.Arguments); _builder.Append(" }"); }
                            first = false;
                        }
                        _builder.Append(" }");
                        return;
                    }
            }
            // Every kind not handled above must be binary; others, such as a block, raise
            // NotSupportedException.
            var binaryNode = node as BinaryExpression;
            if (binaryNode == null) throw new NotSupportedException(node.NodeType.ToString());
            // The left side at the node's own precedence and the right at one more make operators
            // left-associative. a - b - c stays bare, while a - (b - c) keeps its parentheses
            // because the inner 12 is below the 13 passed to the right side.
            Write(binaryNode.Left, precedence);
            _builder.Append(' ').Append(Operator(node.NodeType)).Append(' ');
            Write(binaryNode.Right, precedence + 1);
        }

        private void WriteCall(MethodCallExpression call)
        {
            var method = call.Method;
            var arguments = call.Arguments.AsEnumerable();
            // A special-name get_Item on an instance is written as obj[args] instead of
            // obj.get_Item(args).
            if (call.Object != null && method.Name == "get_Item" && method.IsSpecialName)
            {
                Write(call.Object, 15);
                _builder.Append('[');
                WriteList(arguments);
                _builder.Append(']');
                return;
            }
            // The formula format writes an extension method as if called on its first argument,
            // e.g. xs.Where(...), and drops that argument from the list. Execution keeps the
            // static form Type.Method(xs, ...).
            if (call.Object != null) Write(call.Object, 15);
            else if (!Execution && method.IsDefined(typeof(ExtensionAttribute), false))
            {
                Write(call.Arguments[0], 15);
                arguments = arguments.Skip(1);
            }
            else _builder.Append(TypeName(method.DeclaringType));
            _builder.Append('.').Append(method.Name);
            // Generic type arguments appear only in the execution format, each written through
            // TypeName.
            if (Execution && method.IsGenericMethod)
            {
                _builder.Append('<').Append(string.Join(", ", method.GetGenericArguments().Select(TypeName))).Append('>');
            }
            _builder.Append('(');
            WriteList(arguments);
            _builder.Append(')');
        }
    }
}
