/*
 * Finds methods and properties from lambda templates, calls generic methods with new type
 * arguments, and defines classes and enums in one lazily created, run-only dynamic assembly.
 * GetMethodCore unwraps the lambda body for both lookup and invocation. Invoke closes the generic
 * method and evaluates the template's arguments when none are passed. Both defining methods hold a
 * lock on typeof(ModuleInfo), which also covers the lazy Module creation and UniqueName's check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// 実行中のモジュールの情報、式からのメンバー情報の取得、および動的な型の定義を提供します。
    /// </summary>
    public static class ModuleInfo
    {
        /// <summary>動的に定義する型を収めるアセンブリの構成名。</summary>
        internal const string TemporaryAssemblyConfiguration = "TEMPORARY ASSEMBLY";

        /// <summary>
        /// Null until Module first runs; afterwards every dynamic type shares this one module.
        /// </summary>
        private static ModuleBuilder __module;

        /// <summary>現在のスレッドがシングルスレッド アパートメントかどうかを取得します。</summary>
        public static bool IsSTAThread { get { return Thread.CurrentThread.GetApartmentState() == ApartmentState.STA; } }

        /// <summary>式の本体で呼び出すメソッドの情報を返します。</summary>
        public static MethodInfo GetMethod<T>(Expression<Func<T>> call)
        {
            return GetMethodCore(call);
        }

        /// <summary>式の本体で参照するプロパティの情報を返します。</summary>
        public static PropertyInfo GetProperty<T>(Expression<Func<T>> property)
        {
            Checker.ArgumentNotNull(property);
            // Conversion nodes are stripped next, because a value-type property in a lambda typed
            // object arrives wrapped in Convert, as in () => (object)list.Count.
            var body = property.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked) body = ((UnaryExpression)body).Operand;
            var member = body as MemberExpression;
            // A field access or a method call fails here.
            Checker.ArgumentTrue(member != null && member.Member is PropertyInfo);
            return (PropertyInfo)member.Member;
        }

        /// <summary>
        /// Shared by GetMethod and the Invoke methods. Once conversions are stripped, the body must
        /// be a method call.
        /// </summary>
        private static MethodInfo GetMethodCore(LambdaExpression call)
        {
            Checker.ArgumentNotNull(call);
            var body = call.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked) body = ((UnaryExpression)body).Operand;
            var method = body as MethodCallExpression;
            Checker.ArgumentTrue(method != null);
            return method.Method;
        }

        /// <summary>式の本体で呼び出すジェネリックな静的メソッドを、型引数を替えて呼び出します。</summary>
        /// <param name="call">呼び出しの見本。</param>
        /// <param name="typeArgument">新しい型引数。</param>
        /// <param name="args">引数。省くと見本の引数を評価した値。</param>
        public static TResult InvokeStaticMethod<TResult>(this Expression<Func<TResult>> call, Type typeArgument, params object[] args)
        {
            return InvokeStaticMethod(call, new[] { typeArgument }, args);
        }

        /// <summary>式の本体で呼び出すジェネリックな静的メソッドを、型引数を替えて呼び出します。</summary>
        public static TResult InvokeStaticMethod<TResult>(this Expression<Func<TResult>> call, Type[] typeArguments, params object[] args)
        {
            var method = GetMethodCore(call);
            Checker.ArgumentTrue(method.IsStatic);
            // The target is null for a static method. The new method's result must cast to
            // TResult, so a template typed object accepts any return type.
            return (TResult)Invoke(method, null, typeArguments, args, call);
        }

        /// <summary>式の本体で呼び出すジェネリックなインスタンス メソッドを、型引数を替えて呼び出します。</summary>
        /// <param name="call">呼び出しの見本。インスタンスは見本の式を評価した値です。</param>
        /// <param name="typeArgument">新しい型引数。</param>
        /// <param name="args">引数。省くと見本の引数を評価した値。</param>
        public static TResult InvokeInstanceMethod<TResult>(Expression<Func<TResult>> call, Type typeArgument, params object[] args)
        {
            var method = GetMethodCore(call);
            Checker.ArgumentTrue(!method.IsStatic);
            var body = call.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked) body = ((UnaryExpression)body).Operand;
            // The instance expression is compiled and run on every call, so any side effects it
            // has repeat each time.
            var target = Evaluate(((MethodCallExpression)body).Object);
            return (TResult)Invoke(method, target, new[] { typeArgument }, args, call);
        }

        private static object Invoke(MethodInfo method, object target, Type[] typeArguments, object[] args, LambdaExpression call)
        {
            // Only the method's own type arguments change. A non-generic method ignores
            // typeArguments, and the declaring type stays as in the template.
            if (method.IsGenericMethod) method = method.GetGenericMethodDefinition().MakeGenericMethod(typeArguments);
            // An empty args array cannot be told apart from an omitted one, so both evaluate the
            // template's argument expressions when the method takes parameters.
            if ((args == null || args.Length == 0) && method.GetParameters().Length > 0)
            {
                var body = call.Body;
                while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked) body = ((UnaryExpression)body).Operand;
                args = ((MethodCallExpression)body).Arguments.Select(Evaluate).ToArray();
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwrapping gives callers the invoked method's own exception instead of the
                // reflection wrapper.
                throw ex.InnerException;
            }
        }

        private static object Evaluate(Expression expression)
        {
            var constant = expression as ConstantExpression;
            // Constants are read directly; anything else is boxed via Convert, compiled into a
            // lambda and run.
            if (constant != null) return constant.Value;
            return Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
        }

        private static ModuleBuilder Module
        {
            get
            {
                if (__module == null)
                {
                    // The N-format GUID makes the assembly name unique.
                    var name = new AssemblyName("PelsaVan.Dynamic." + Guid.NewGuid().ToString("N"));
                    // Run access keeps the assembly in memory only; it is never saved.
                    var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
                    // This configuration tag is what Extensions.IsUnknown tests.
                    assembly.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyConfigurationAttribute).GetConstructor(new[] { typeof(string) }), new object[] { TemporaryAssemblyConfiguration }));
                    __module = assembly.DefineDynamicModule(name.Name);
                }
                return __module;
            }
        }

        private static string UniqueName(string ns, string name)
        {
            var fullName = string.IsNullOrEmpty(ns) ? name : ns + "." + name;
            var result = fullName;
            // Appends 1, 2, and so on while the module already holds the name: with A.B taken,
            // A.B1 is tried next.
            for (var i = 1; Module.GetType(result) != null; i++) result = fullName + i;
            return result;
        }

        /// <summary>動的アセンブリに公開クラスを定義します。定義はまだ完了していません。</summary>
        /// <param name="ns">名前空間。</param>
        /// <param name="name">型名。同名の型があれば番号を付けます。</param>
        /// <param name="bases">基底の型とインターフェース。型引数がひとつのジェネリック型の定義は、定義する型自身で閉じます。</param>
        public static Type DefineType(string ns, string name, params Type[] bases)
        {
            Checker.ArgumentNotNull(name);
            // The lock keeps the name check and the definition together, so two threads cannot
            // pick the same free name.
            lock (typeof(ModuleInfo))
            {
                var builder = Module.DefineType(UniqueName(ns, name), TypeAttributes.Public | TypeAttributes.Class);
                foreach (var type in bases ?? Type.EmptyTypes)
                {
                    // A one-parameter generic definition is closed over the new type itself, so
                    // Base<> becomes Base<NewType>.
                    var closed = type.IsGenericTypeDefinition && type.GetGenericArguments().Length == 1 ? type.MakeGenericType(builder) : type;
                    // Interfaces accumulate. Any other type becomes the parent, and a later one
                    // replaces an earlier one.
                    if (type.IsInterface) builder.AddInterfaceImplementation(closed);
                    else builder.SetParent(closed);
                }
                // The returned builder is unfinished; Extensions.DefineConstructor completes it.
                return builder;
            }
        }

        /// <summary>動的アセンブリに列挙型を定義します。</summary>
        /// <typeparam name="TUnderlying">基になる整数型。</typeparam>
        /// <param name="ns">名前空間。</param>
        /// <param name="name">型名。</param>
        /// <param name="owner">入れ子にする型でなく、名前の衝突を避けるための所有者。名前に前置します。null 可。</param>
        /// <param name="members">値と名前。</param>
        /// <param name="flags">フラグ列挙型とする場合は <c>true</c>。</param>
        /// <param name="attributes">型の属性。</param>
        public static Type DefineEnum<TUnderlying>(string ns, string name, Type owner, IEnumerable<KeyValuePair<int, string>> members, bool flags, TypeAttributes attributes)
        {
            Checker.ArgumentNotNull(name);
            Checker.ArgumentNotNull(members);
            lock (typeof(ModuleInfo))
            {
                // The owner's name is only prefixed, so owner Order with State gives OrderState.
                // Only the visibility bits of attributes are kept.
                var builder = Module.DefineEnum(UniqueName(ns, owner == null ? name : owner.Name + name), attributes & TypeAttributes.VisibilityMask, typeof(TUnderlying));
                if (flags) builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(FlagsAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
                foreach (var member in members)
                {
                    // Convert.ChangeType throws OverflowException when a key does not fit
                    // TUnderlying, such as 300 for byte.
                    builder.DefineLiteral(member.Value, Convert.ChangeType(member.Key, typeof(TUnderlying)));
                }
                return builder.CreateType();
            }
        }
    }
}
