/*
 * Turns reflected methods and properties into typed delegates. ToDelegate first asks
 * Delegate.CreateDelegate for a direct binding. When the signatures don't line up, it falls back
 * to the private ToDynamicDelegate, which builds a lambda expression tree that converts each
 * argument and the return value, then compiles it. Method arguments are filled from delegate
 * parameters first, then bound values, then parameter defaults. The property helpers run their
 * getter and setter through the same path, with the instance as the first delegate argument.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan.Reflection;

namespace PelsaVan
{
    /// <summary>
    /// メソッドとプロパティの情報からデリゲートを作成します。
    /// </summary>
    public static class ExpressionForDelegates
    {
        /// <summary>メソッドを指定の型のデリゲートにします。型が合わなければ引数と戻り値を変換します。</summary>
        /// <typeparam name="TDelegate">デリゲートの型。</typeparam>
        /// <param name="method">メソッド。</param>
        /// <param name="target">インスタンス メソッドの対象、または静的メソッドの第 1 引数に結び付ける値。</param>
        /// <param name="boundArgs">デリゲートの引数の後に続けて渡す値。</param>
        public static TDelegate ToDelegate<TDelegate>(this MethodInfo method, object target = null, params object[] boundArgs)
            where TDelegate : class
        {
            Checker.ArgumentNotNull(method);
            // A direct binding is only tried without bound values, because CreateDelegate cannot
            // append extra arguments.
            if (boundArgs == null || boundArgs.Length == 0)
            {
                // With throwOnBindFailure set to false, a mismatched signature gives null instead
                // of an exception, and that null lets the compiled fallback run. A static method
                // with a target uses the target overload, which binds the target to the method's
                // first parameter.
                var result = method.IsStatic && target == null
                    ? Delegate.CreateDelegate(typeof(TDelegate), method, false)
                    : Delegate.CreateDelegate(typeof(TDelegate), target, method, false);
                if (result != null) return result as TDelegate;
            }
            // Reached when bound values are given or no direct binding fits; the target becomes a
            // constant baked into the compiled lambda.
            return ToDynamicDelegate<TDelegate>(method, target == null ? null : Expression.Constant(target), boundArgs);
        }

        /// <summary>対象に結び付けたプロパティの読み取りを作成します。</summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="property">プロパティ。</param>
        /// <param name="target">対象。静的プロパティなら null。</param>
        public static PropertyDelegate<T> ToDelegate<T>(this PropertyInfo property, object target)
        {
            Checker.ArgumentNotNull(property);
            return new PropertyDelegate<T>(property, target);
        }

        /// <summary>
        /// 引数と戻り値を変換して、メソッドを指定の型のデリゲートにします。インスタンス メソッドでは
        /// デリゲートの第 1 引数が対象です。残りの引数はメソッドの引数に順に渡し、足りない引数は
        /// <paramref name="boundArgs"/>、それでも足りなければ既定値で補います。
        /// </summary>
        /// <exception cref="ArgumentException">引数が足りないか、多すぎます。</exception>
        public static TDelegate ToDynamicDelegate<TDelegate>(this MethodInfo method, params object[] boundArgs)
            where TDelegate : class
        {
            return ToDynamicDelegate<TDelegate>(method, null, boundArgs);
        }

        private static TDelegate ToDynamicDelegate<TDelegate>(MethodInfo method, Expression target, object[] boundArgs)
            where TDelegate : class
        {
            Checker.ArgumentNotNull(method);
            var invoke = typeof(TDelegate).GetMethod("Invoke");
            var lambdaParameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var queue = new System.Collections.Generic.Queue<Expression>(lambdaParameters);
            Expression instance = null;
            if (!method.IsStatic)
            {
                // An instance method needs either the target or at least one delegate parameter to
                // call on.
                if (target == null && queue.Count == 0) throw new ArgumentException(method.Name);
                instance = Convert(target ?? queue.Dequeue(), method.DeclaringType);
            }
            else if (target != null)
            {
                // 静的メソッドでは、対象を第 1 引数に渡す。
                queue = new System.Collections.Generic.Queue<Expression>(new[] { target }.Concat(lambdaParameters));
            }
            var bound = new System.Collections.Generic.Queue<object>(boundArgs ?? new object[0]);
            var arguments = method.GetParameters().Select(p =>
            {
                var type = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                // Example: static Convert.ToInt32(string, int) as Func<string, object> with
                // boundArgs {16}. The string comes from the queue and 16 from bound. The int
                // result is boxed to object by the return conversion.
                if (queue.Count > 0) return Convert(queue.Dequeue(), type);
                if (bound.Count > 0) return Expression.Constant(bound.Dequeue(), type);
                // DBNull.Value and Missing.Value both mark an absent default and become null.
                if (p.HasDefault()) return (Expression)Expression.Constant(p.DefaultValue == DBNull.Value || p.DefaultValue == Missing.Value ? null : p.DefaultValue, type);
                throw new ArgumentException(method.Name);
            }).ToArray();
            if (queue.Count > 0) throw new ArgumentException(method.Name);
            Expression body = Expression.Call(instance, method, arguments);
            // A void delegate discards the method's result; otherwise the result is converted to
            // the delegate's return type.
            body = invoke.ReturnType == typeof(void) ? body : Convert(body, invoke.ReturnType);
            return Expression.Lambda<TDelegate>(body, lambdaParameters).Compile();
        }

        /// <summary>プロパティの読み書きを、インスタンスを object で受けるデリゲートにします。</summary>
        public static DynamicProperty<object> ToDynamicDelegate(this PropertyInfo property)
        {
            return property.ToDynamicDelegateClass<object>();
        }

        /// <summary>プロパティの読み書きを、インスタンスを引数に取るデリゲートにします。インデクサー、静的なプロパティや読み取れないプロパティは null です。</summary>
        /// <typeparam name="T">インスタンスの型。</typeparam>
        public static DynamicProperty<T> ToDynamicDelegateClass<T>(this PropertyInfo property)
        {
            Checker.ArgumentNotNull(property);
            var getter = property.GetGetMethod();
            // Only public, non-static, non-indexed properties with a getter are handled; the
            // others give null rather than an exception.
            if (getter == null || getter.IsStatic || property.GetIndexParameters().Length > 0) return null;
            var setter = property.GetSetMethod();
            return new DynamicProperty<T>(property,
                getter.ToDynamicDelegate<Func<T, object>>(),
                setter == null ? null : setter.ToDynamicDelegate<Action<T, object>>());
        }

        private static Expression Convert(Expression expression, Type type)
        {
            if (expression.Type == type) return expression;
            // A void body asked for a value becomes a block that runs the call and then yields
            // that type's default, so a void method can back a delegate with a return value.
            if (expression.Type == typeof(void)) return Expression.Block(expression, Expression.Default(type));
            return Expression.Convert(expression, type);
        }
    }
}
