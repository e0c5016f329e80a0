/*
 * Writes C# source to a TextWriter as a stream of tokens and tracks three flags. _lineStart makes
 * the next write emit indentation of four spaces per level. _glue makes the next token go out with
 * no leading space. _statement records that tokens were written since the last terminator. Block,
 * NextIf and Member check _statement and append the missing ';' themselves, so callers never write
 * terminators. Definition pushes the class being written onto _types, where Constructor and
 * Operator find its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// C# のソース コードを語の並びとして書き込みます。文は区切りなしで続けて書き、ブロックを閉じるときに ; を補います。
    /// </summary>
    public class ClrCodeBuilder
    {
        private readonly TextWriter _writer;
        private readonly ClrCodeLiteralizer _literalizer;
        private readonly List<string> _namespaces = new List<string>();
        private readonly Stack<Type> _types = new Stack<Type>();
        private int _indent;
        private bool _lineStart = true;
        private bool _statement;
        /// <summary>
        /// Starts true. Glued, the unary operators and NextParenthesis set it, so the following
        /// token attaches, as in "!x" or "(a".
        /// </summary>
        private bool _glue = true;

        /// <param name="writer">書き込み先。</param>
        /// <param name="literalizer">値の書き方。null なら既定。</param>
        public ClrCodeBuilder(TextWriter writer, ClrCodeLiteralizer literalizer = null)
        {
            Checker.ArgumentNotNull(writer);
            _writer = writer;
            _literalizer = literalizer ?? new ClrCodeLiteralizer();
        }

        /// <summary>
        /// Lets a TextWriter be passed where a builder is expected; a null writer stays null
        /// instead of reaching the constructor.
        /// </summary>
        public static implicit operator ClrCodeBuilder(TextWriter writer)
        {
            return writer == null ? null : new ClrCodeBuilder(writer);
        }

        /// <summary>書き込み先。</summary>
        public TextWriter Writer { get { return _writer; } }

        /// <summary>
        /// A space goes before a token only when the token is not first on its line, the caller
        /// asks for one and the previous write did not glue. Every write clears the glue.
        /// </summary>
        private ClrCodeBuilder Raw(string text, bool space)
        {
            if (_lineStart)
            {
                _writer.Write(new string(' ', _indent * 4));
                _lineStart = false;
            }
            else if (space && !_glue) _writer.Write(' ');
            _writer.Write(text);
            _glue = false;
            return this;
        }

        /// <summary>
        /// Writes with no space before and sets the glue, so the following token also attaches:
        /// NextRef between "a" and "b" gives "a.b".
        /// </summary>
        private ClrCodeBuilder Glued(string text)
        {
            Raw(text, false);
            _glue = true;
            return this;
        }

        private string TypeName(Type type)
        {
            return type.ToTypeString(TypeStringFormats.Global);
        }

        /// <summary>using する名前空間を加えます。</summary>
        public ClrCodeBuilder AddNamespace(params string[] namespaces)
        {
            // Empty and duplicate names are skipped and insertion order is kept, which is the
            // order UsingNamespace writes them in.
            foreach (var ns in namespaces.Where(ns => !string.IsNullOrEmpty(ns) && !_namespaces.Contains(ns))) _namespaces.Add(ns);
            return this;
        }

        /// <summary>加えた名前空間の using を書きます。</summary>
        public ClrCodeBuilder UsingNamespace()
        {
            foreach (var ns in _namespaces) Raw("using " + ns + ";", true).NextLine();
            // Each using gets its own line, and a blank line follows the list.
            return NextLine();
        }

        /// <summary>語を書きます。</summary>
        public ClrCodeBuilder NextItem(string item)
        {
            // Marks a pending statement, so the next Block, NextIf, Member or EndStatement appends
            // the ';'.
            _statement = true;
            return Raw(item, true);
        }

        /// <summary>型名を書きます。</summary>
        public ClrCodeBuilder NextItem(Type type)
        {
            return NextItem(TypeName(type));
        }

        /// <summary>演算子を書きます。</summary>
        /// <param name="operation">演算の種類。</param>
        /// <param name="first">条件演算子では ? なら <c>true</c>、: なら <c>false</c>。ほかの二項演算子では <c>false</c> なら複合代入 (+= など)。</param>
        public ClrCodeBuilder NextItem(ExpressionType operation, bool first)
        {
            string text;
            switch (operation)
            {
                case ExpressionType.Conditional: text = first ? "?" : ":"; break;
                // Unary operators write their sign and glue it to the operand, producing "-x"
                // rather than "- x".
                case ExpressionType.Not: NextItem("!"); _glue = true; return this;
                case ExpressionType.Negate: NextItem("-"); _glue = true; return this;
                case ExpressionType.OnesComplement: NextItem("~"); _glue = true; return this;
                case ExpressionType.Add: text = "+"; break;
                case ExpressionType.Subtract: text = "-"; break;
                case ExpressionType.Multiply: text = "*"; break;
                case ExpressionType.Divide: text = "/"; break;
                case ExpressionType.Modulo: text = "%"; break;
                case ExpressionType.And: text = "&"; break;
                case ExpressionType.Or: text = "|"; break;
                case ExpressionType.ExclusiveOr: text = "^"; break;
                case ExpressionType.AndAlso: text = "&&"; break;
                case ExpressionType.OrElse: text = "||"; break;
                case ExpressionType.Equal: text = "=="; break;
                case ExpressionType.NotEqual: text = "!="; break;
                case ExpressionType.LessThan: text = "<"; break;
                case ExpressionType.LessThanOrEqual: text = "<="; break;
                case ExpressionType.GreaterThan: text = ">"; break;
                case ExpressionType.GreaterThanOrEqual: text = ">="; break;
                case ExpressionType.LeftShift: text = "<<"; break;
                case ExpressionType.RightShift: text = ">>"; break;
                case ExpressionType.Coalesce: text = "??"; break;
                default: throw new NotSupportedException(operation.ToString());
            }
            // With first false, a binary operator becomes its compound assignment: Add gives "+="
            // and Coalesce gives "??=". The conditional always keeps its own sign.
            return NextItem(first || operation == ExpressionType.Conditional ? text : text + "=");
        }

        /// <summary>this を書きます。</summary>
        public ClrCodeBuilder NextItemThis() { return NextItem("this"); }

        /// <summary>値をリテラルで書きます。</summary>
        public ClrCodeBuilder NextValue(object value) { return NextItem(_literalizer.Literalize(value)); }

        /// <summary>代入演算子を書きます。</summary>
        public ClrCodeBuilder NextAssignment() { return NextItem("="); }

        /// <summary>return を書きます。</summary>
        public ClrCodeBuilder NextReturns() { return NextItem("return"); }

        /// <summary>メンバー参照の . を書きます。</summary>
        public ClrCodeBuilder NextRef() { return Glued("."); }

        /// <summary>メソッドの呼び出しを . から書きます。</summary>
        /// <param name="method">メソッド。</param>
        /// <param name="arguments">引数をひとつずつ書く処理。</param>
        public ClrCodeBuilder NextRef(MethodInfo method, params Action[] arguments)
        {
            Checker.ArgumentNotNull(method);
            NextRef();
            // The name and "(" are glued, and the glue after each "," keeps the next argument
            // close, so two arguments give ".M(a,b)".
            Glued(method.Name + "(");
            for (var i = 0; i < arguments.Length; i++)
            {
                if (i > 0) Glued(",");
                arguments[i]();
            }
            return Raw(")", false);
        }

        /// <summary>括弧で囲んで書きます。</summary>
        public ClrCodeBuilder NextParenthesis(Action inner)
        {
            // The "(" takes a leading space like any item, so after "if" it writes "if (". The
            // glue then attaches the inner text, giving "if (x == 1)".
            NextItem("(");
            _glue = true;
            if (inner != null) inner();
            return Raw(")", false);
        }

        /// <summary>改行します。</summary>
        public ClrCodeBuilder NextLine()
        {
            _writer.WriteLine();
            _lineStart = true;
            return this;
        }

        /// <summary>文を ; で終えます。</summary>
        public ClrCodeBuilder EndStatement()
        {
            // The ';' is written without a space and the line ends, so a pending "x = 1" becomes
            // "x = 1;".
            Raw(";", false);
            _statement = false;
            return NextLine();
        }

        /// <summary>属性や宣言の行を終えます。</summary>
        public ClrCodeBuilder EndDefinition()
        {
            _statement = false;
            return NextLine();
        }

        /// <summary>
        /// Puts "{" on its own line and raises the indent by four spaces for the body. It closes
        /// any statement the body left pending with ';', then writes "}" at the outer indent.
        /// Clearing _statement after the brace keeps the header before it from receiving a ';'.
        /// </summary>
        private ClrCodeBuilder Block(Action body)
        {
            if (!_lineStart) NextLine();
            Raw("{", true).NextLine();
            _indent++;
            _statement = false;
            if (body != null) body();
            if (_statement) EndStatement();
            else if (!_lineStart) NextLine();
            _indent--;
            return Raw("}", true).NextLine();
        }

        /// <summary>if 文を書きます。</summary>
        public ClrCodeBuilder NextIf(Action condition, Action then, Action otherwise)
        {
            // A statement still pending before the if is terminated first. Otherwise "if" would
            // continue that line, and the ';' would be lost when Block clears the flag.
            if (_statement) EndStatement();
            NextItem("if").NextParenthesis(condition);
            Block(then);
            if (otherwise != null)
            {
                NextItem("else");
                Block(otherwise);
            }
            // After the blocks nothing is pending, so a following Block or member adds no ';'
            // after the closing brace.
            _statement = false;
            return this;
        }

        private ClrCodeBuilder InNamespace(Type type, Action body)
        {
            // Nested types and types without a namespace are written in place, with no namespace
            // block.
            if (type.IsNested || string.IsNullOrEmpty(type.Namespace)) { body(); return this; }
            NextItem("namespace " + type.Namespace);
            return Block(body);
        }

        /// <summary>列挙型の定義を、名前空間の中に書きます。</summary>
        public ClrCodeBuilder Definition(Type type)
        {
            Checker.ArgumentNotNull(type);
            Checker.ArgumentTrue(type.IsEnum);
            return InNamespace(type, () =>
            {
                if (type.IsDefined(typeof(FlagsAttribute), false)) Raw("[" + TypeName(typeof(FlagsAttribute)) + "]", true).NextLine();
                NextItem("public enum " + type.Name + " : " + TypeName(Enum.GetUnderlyingType(type)));
                Block(() =>
                {
                    foreach (var name in Enum.GetNames(type))
                    {
                        // Converting to the underlying type makes the literalizer write a number
                        // instead of the member's own name, for example "Red = 1," rather than
                        // "Red = Color.Red,".
                        var value = Convert.ChangeType(Enum.Parse(type, name), Enum.GetUnderlyingType(type));
                        Raw(name + " = " + _literalizer.Literalize(value) + ",", true).NextLine();
                    }
                    // Member lines go through Raw, which never sets _statement, so with the flag
                    // clear Block appends no ';' after the last member.
                    _statement = false;
                });
            });
        }

        /// <summary>クラスの定義を、名前空間の中に書きます。</summary>
        /// <param name="type">定義するクラス。名前、基底の型およびインターフェースを写します。</param>
        /// <param name="body">メンバーを書く処理。</param>
        public ClrCodeBuilder Definition(Type type, Action body)
        {
            Checker.ArgumentNotNull(type);
            return InNamespace(type, () =>
            {
                // The base type is listed unless it is object, followed by every interface
                // GetInterfaces reports, inherited ones included.
                var bases = new[] { type.BaseType }.Where(t => t != null && t != typeof(object)).Concat(type.GetInterfaces()).Select(TypeName).ToArray();
                NextItem("public " + (type.IsAbstract ? "abstract " : "") + "class " + type.Name + (bases.Length > 0 ? " : " + string.Join(", ", bases) : ""));
                // Pushing the class lets Constructor and Operator inside body name it; the pop
                // restores the outer class for nested definitions.
                _types.Push(type);
                Block(body);
                _types.Pop();
            });
        }

        /// <summary>フィールドと、それを読み書きする公開プロパティを書きます。プロパティ名は <see cref="CodeBuilderCore.ToPropertyName"/> です。</summary>
        public ClrCodeBuilder Field(Type type, string name)
        {
            Checker.ArgumentNotNull(type);
            Checker.ArgumentNotNull(name);
            var typeName = TypeName(type);
            Raw("private " + typeName + " " + name + ";", true).NextLine();
            Raw("public " + typeName + " " + CodeBuilderCore.ToPropertyName(name) + " { get { return this." + name + "; } set { this." + name + " = value; } }", true).NextLine();
            // The field and the property are complete declarations written with Raw, so the flag
            // is cleared and no ';' gets added after them.
            _statement = false;
            return this;
        }

        private ClrCodeBuilder Member(string header, ParameterInfo[] parameters, string initializer, Action<ParameterInfo[]> body)
        {
            if (_statement) EndStatement();
            // Parameters are written as type and name pairs in their original order. The
            // initializer, such as " : base()", follows the closing parenthesis.
            NextItem(header + "(" + string.Join(", ", parameters.Select(p => TypeName(p.ParameterType) + " " + p.Name)) + ")" + initializer);
            return Block(() => body(parameters));
        }

        /// <summary>コンストラクターを書きます。</summary>
        /// <param name="ctor">引数の型と名前を写すコンストラクター。</param>
        /// <param name="body">本体を書く処理。引数を受けます。</param>
        /// <param name="options">既定の修飾 (<see cref="MemberOptions.Public"/>) を変える処理。null 可。</param>
        public ClrCodeBuilder Constructor(ConstructorInfo ctor, Action<ParameterInfo[]> body, Func<MemberOptions, MemberOptions> options = null)
        {
            Checker.ArgumentNotNull(ctor);
            // Inside a Definition the innermost class supplies the name, so a constructor taken
            // from another type is written for the class being defined.
            var type = _types.Count > 0 ? _types.Peek() : ctor.DeclaringType;
            var option = options == null ? MemberOptions.Public : options(MemberOptions.Public);
            var parameters = ctor.GetParameters();
            var initializer = " : base()";
            if ((option & MemberOptions.ParentArguemt) != 0)
            {
                var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                // With ParentArguemt, the non-private base constructor with the fewest parameters
                // is chosen, and First throws when none exists. Its parameters replace those of
                // ctor and pass through by name: a base (int a, string b) gives "(<type> a, <type>
                // b) : base(a, b)".
                var parent = ctor.DeclaringType.BaseType.GetConstructors(flags).Where(c => !c.IsPrivate).OrderBy(c => c.GetParameters().Length).First();
                parameters = parent.GetParameters();
                initializer = " : base(" + string.Join(", ", parameters.Select(p => p.Name)) + ")";
            }
            // The Static option puts "static" in place of "public" in the header; without options
            // the constructor is public.
            return Member(((option & MemberOptions.Static) != 0 ? "static " : "public ") + type.Name, parameters, initializer, body);
        }

        /// <summary>object.Equals(object) をオーバーライドするメソッドを書きます。</summary>
        public ClrCodeBuilder ObjectEquals(Action<ParameterInfo[]> body)
        {
            // The parameter's name and type come from object.Equals(object) itself, and body
            // receives that ParameterInfo.
            return Member("public override bool Equals", typeof(object).GetMethod("Equals", new[] { typeof(object) }).GetParameters(), "", body);
        }

        /// <summary>object.GetHashCode() をオーバーライドするメソッドを書きます。</summary>
        public ClrCodeBuilder ObjectGetHashcode(Action<ParameterInfo[]> body)
        {
            return Member("public override int GetHashCode", new ParameterInfo[0], "", body);
        }

        /// <summary>object.ToString() をオーバーライドするメソッドを書きます。</summary>
        public ClrCodeBuilder ObjectToString(Action<ParameterInfo[]> body)
        {
            return Member("public override string ToString", new ParameterInfo[0], "", body);
        }

        /// <summary>定義中のクラスの二項演算子 (引数 left, right) を書きます。</summary>
        public ClrCodeBuilder Operator(ExpressionType operation, Action<ParameterInfo[]> body)
        {
            // Operators need an enclosing class from Definition, because both operands and any
            // non-comparison result use its type.
            Checker.StateTrue(_types.Count > 0);
            var type = _types.Peek();
            var result = IsComparison(operation) ? typeof(bool) : type;
            var sign = new StringWriter();
            // A throwaway builder renders the operator sign with first set to true, giving the
            // plain symbol such as "+" rather than "+=".
            new ClrCodeBuilder(sign).NextItem(operation, true);
            return Member("public static " + TypeName(result) + " operator " + sign.ToString().Trim(),
                new ParameterInfo[] { new CodeParameter("left", type, 0), new CodeParameter("right", type, 1) }, "", body);
        }

        private static bool IsComparison(ExpressionType operation)
        {
            // Exactly the six relational and equality operators count as comparisons, so their
            // result type is bool.
            return operation == ExpressionType.Equal || operation == ExpressionType.NotEqual || operation == ExpressionType.LessThan
                || operation == ExpressionType.LessThanOrEqual || operation == ExpressionType.GreaterThan || operation == ExpressionType.GreaterThanOrEqual;
        }

        /// <summary>書くだけのための引数情報。</summary>
        private sealed class CodeParameter : ParameterInfo
        {
            /// <summary>
            /// Sets the fields that ParameterInfo's Name, ParameterType and Position read, so a
            /// parameter can be described without a real method.
            /// </summary>
            public CodeParameter(string name, Type type, int position)
            {
                NameImpl = name;
                ClassImpl = type;
                PositionImpl = position;
            }
        }
    }
}
