using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.Numerics
{
    public static class Formulation
    {
        //For hiding Object class's functions.
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            // Declaring this with "new" hides the inherited static object.Equals from calls
            // through Formulation. The attribute hides it from editor completion, and the
            // behaviour stays that of object.Equals.
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            // This hides object.ReferenceEquals in the same way, keeping its behaviour.
            return object.ReferenceEquals(objA, objB);
        }


        #region Explicit Type Version

        public static LambdaFormula<T, TD> FromLambdaExpression<T, TD>(Expression<TD> ex) where TD : class
        {
            Checker.ArgumentNotNull(ex);
            // The lambda's return type must equal T exactly. A lambda returning int is refused for
            // T = long, with no conversion.
            Checker.ArgumentTrue(ex.ReturnType == typeof(T));
            return new LambdaFormula<T, TD>(ex);
        }

        public static Formula<TD> FromLambdaExpression<TD>(Expression<TD> ex) where TD : class
        {
            Checker.ArgumentNotNull(ex);
            // This lambda is never run here. Its call names the generic method to invoke, and the
            // object type arguments and null argument only let it compile. The real type arguments
            // and argument are passed to InvokeStaticMethod.
            Expression<Func<Formula>> caller =
                () => Formulation.FromLambdaExpression<object, object>(null);

            // The order (return type, delegate type) must match the type parameters <T, TD> of the
            // target overload. It is what lets the check ReturnType == typeof(T) pass there.
            var typeArgs = TypeInference.Array(ex.ReturnType, typeof(TD));

            return (Formula<TD>)caller.InvokeStaticMethod<Formula>(typeArgs, ex);
        }

        public static Formula FromLambdaExpression(LambdaExpression ex)
        {
            Expression<Func<Formula>> caller =
                () => Formulation.FromLambdaExpression<object, object>(null);

            var typeArgs = TypeInference.Array(ex.ReturnType, ex.Type);

            return caller.InvokeStaticMethod<Formula>(typeArgs, ex);
        }

        public static Formula<T> FromExpression<T>(Expression ex)
        {
            Checker.ArgumentNotNull(ex);
            // The node's static type must equal T exactly. A narrower or wider node is refused
            // rather than converted.
            Checker.ArgumentTrue(ex.Type == typeof(T));

            // Each case keeps the result typed as Formula<T>. For a lambda, the check above makes
            // T the delegate type itself, so the Formula<TD> built for it is already a Formula<T>
            // and the "as" cast matches. Any other node, including member access, calls, constants
            // and operators, is wrapped as a NumberFormula.
            return ex.Cash().TypeSwitch<Expression, Formula<T>>(null)
                .Case<ParameterExpression>(cast => new ParameterFormula<T>(cast))
                .Case<LambdaExpression>(cast => Formulation.FromLambdaExpression(cast) as Formula<T>)
                .Default(() => new NumberFormula<T>(ex));
        }

        public static Formula FromExpression(Expression ex)
        {
            Checker.ArgumentNotNull(ex);

            // The only type argument is the node's own Type, so the check ex.Type == typeof(T) in
            // the generic overload always holds for this path.
            Expression<Func<Formula>> caller =
                () => Formulation.FromExpression<object>(null);

            return caller.InvokeStaticMethod<Formula>(ex.Type, ex);
        }

        /// <summary>
        /// Returns Formula which represents a constant value.
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="value">The constant value.</param>
        /// <returns>Constant Formula.</returns>
        public static NumberFormula<T> Value<T>(T value)
        {
            // Passing typeof(T) keeps the constant's static type as T even for null or a derived
            // value. For example, Value<object>("x") is typed object, not string.
            return new NumberFormula<T>(Expression.Constant(value, typeof(T)));
        }

        /// <summary>
        /// Returns Formula which represents a variable.
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="name">The name of variable.</param>
        /// <returns>Variable Formula.</returns>
        public static ParameterFormula<T> Parameter<T>(string name)
        {
            // Each call makes a new ParameterExpression. Two parameters with the same name are
            // still different variables in a tree.
            return new ParameterFormula<T>(Expression.Parameter(typeof(T), name));
        }

        /// <summary>
        /// Returns Formula which represents an expression with no parameters except contents in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The expression.</param>
        /// <returns>Formula.</returns>
        public static Formula<TResult> Formula<TResult>(Expression<Func<TResult>> ex)
        {
            // Only the body is kept. A lambda with no parameters needs no substitution.
            return FromExpression<TResult>(ex.Body);
        }

        /// <summary>
        /// Returns Formula which represents an expression with one parameter in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The expression.</param>
        /// <param name="p1">The formula of 1st parameter in the expression.</param>
        /// <returns>Formula.</returns>
        public static Formula<TResult> Formula<T1, TResult>(Expression<Func<T1, TResult>> ex, ref ParameterFormula<T1> p1)
        {
            // If the caller passes null, the lambda's own parameter becomes the formula and is
            // handed back through ref. If the caller passes an existing formula, the lambda's
            // parameter is replaced by it. This lets several formulas share one variable, for
            // example one x used by both f(x) and g(x).
            p1 = p1 ?? new ParameterFormula<T1>(ex.Parameters[0]);
            return FromExpression<TResult>(
                ex.Body.Replace(ex.Parameters[0], p1.Expression)
            );
        }

        /// <summary>
        /// Returns Formula which represents an expression with two parameters in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The expression.</param>
        /// <param name="p1">The formula of 1st parameter in the expression.</param>
        /// <param name="p2">The formula of 2st parameter in the expression.</param>
        /// <returns>Formula.</returns>
        public static Formula<TResult> Formula<T1, T2, TResult>(Expression<Func<T1, T2, TResult>> ex, ref ParameterFormula<T1> p1, ref ParameterFormula<T2> p2)
        {
            // Each slot is filled on its own, so a caller may supply p1 and leave p2 null, or the
            // other way round.
            p1 = p1 ?? new ParameterFormula<T1>(ex.Parameters[0]);
            p2 = p2 ?? new ParameterFormula<T2>(ex.Parameters[1]);
            // Each Replace targets a distinct ParameterExpression of the lambda, so the order of
            // the chained calls does not change the resulting body.
            return FromExpression<TResult>(
                ex.Body.Replace(ex.Parameters[0], p1.Expression)
                .Replace(ex.Parameters[1], p2.Expression)
            );
        }

        /// <summary>
        /// Returns Formula which represents an expression with three parameters in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The expression.</param>
        /// <param name="p1">The formula of 1st parameter in the expression.</param>
        /// <param name="p2">The formula of 2st parameter in the expression.</param>
        /// <param name="p3">The formula of 3st parameter in the expression.</param>
        /// <returns>Formula.</returns>
        public static Formula<TResult> Formula<T1, T2, T3, TResult>(Expression<Func<T1, T2, T3, TResult>> ex, ref ParameterFormula<T1> p1, ref ParameterFormula<T2> p2, ref ParameterFormula<T3> p3)
        {
            // This follows the same per-slot rule as the two-parameter form. Parameters[0..2]
            // always exist because the delegate type fixes exactly three inputs.
            p1 = p1 ?? new ParameterFormula<T1>(ex.Parameters[0]);
            p2 = p2 ?? new ParameterFormula<T2>(ex.Parameters[1]);
            p3 = p3 ?? new ParameterFormula<T3>(ex.Parameters[2]);
            return FromExpression<TResult>(
                ex.Body.Replace(ex.Parameters[0], p1.Expression)
                .Replace(ex.Parameters[1], p2.Expression)
                .Replace(ex.Parameters[2], p3.Expression)
            );
        }

        /// <summary>
        /// Returns Formula which represents a recursive-lambda expression with no parameters in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="recursiveDefinition">
        /// The recursive definition.
        /// NOTE: Only One Lambda that has no parameter can call self.
        /// (Such As: 
        /// Formulation.RecursiveLambda{int}(self => () => IF(Item(array, Value(0)) % self() == 0, self(), Product(array)))(false)
        /// Can Call Only "Item(array, Value(0)) % self()".
        /// )
        /// tailCall True Is Sometimes Buggy.
        /// </param>
        /// <param name="tailCall">A flag that determines whether to optimize the recursion to a loop if tail call is applicable.</param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<TResult>> RecursiveLambda<TResult>(Expression<Func<Func<TResult>, Expression<Func<TResult>>>> recursiveDefinition, bool tailCall = false)
        {
            // The tailCall flag is passed on unchanged to the LambdaFormula, which decides how it
            // is applied.
            return new LambdaFormula<TResult, Func<TResult>>(recursiveDefinition, tailCall);
        }

        /// <summary>
        /// Returns Formula which represents a recursive-lambda expression with one parameter in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="recursiveDefinition">
        /// The recursive definition.
        /// NOTE: Only One Lambda can call self.
        /// (Such As: 
        /// Formulation.RecursiveLambda{int}(self => () => IF(Item(array, Value(0)) % self() == 0, self(), Product(array)))(false)
        /// Can Call Only "Item(array, Value(0)) % self()".
        /// )
        /// tailCall True Sometimes Buggy.
        /// </param>
        /// <param name="tailCall">A flag that determines whether to optimize the recursion to a loop if tail call is applicable.</param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<T1, TResult>> RecursiveLambda<T1, TResult>(Expression<Func<Func<T1, TResult>, Expression<Func<T1, TResult>>>> recursiveDefinition, bool tailCall = false)
        {
            // This one-input form builds the same way as the no-input version, with the delegate
            // type Func<T1, TResult>.
            return new LambdaFormula<TResult, Func<T1, TResult>>(recursiveDefinition, tailCall);
        }

        /// <summary>
        /// Returns Formula which represents a recursive-lambda expression with two parameters in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="recursiveDefinition">The recursive definition.</param>
        /// <param name="tailCall">A flag that determines whether to optimize the recursion to a loop if tail call is applicable.</param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<T1, T2, TResult>> RecursiveLambda<T1, T2, TResult>(Expression<Func<Func<T1, T2, TResult>, Expression<Func<T1, T2, TResult>>>> recursiveDefinition, bool tailCall = false)
        {
            // This two-input form also keeps the whole recursive definition and the tailCall flag.
            return new LambdaFormula<TResult, Func<T1, T2, TResult>>(recursiveDefinition, tailCall);
        }

        /// <summary>
        /// Returns Formula which represents a recursive-lambda expression with three parameters in body.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="recursiveDefinition">
        /// The recursive definition.
        /// </param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<T1, T2, T3, TResult>> RecursiveLambda<T1, T2, T3, TResult>(Expression<Func<Func<T1, T2, T3, TResult>, Expression<Func<T1, T2, T3, TResult>>>> recursiveDefinition, bool tailCall = false)
        {
            // This three-input form has the same shape, with the delegate type Func<T1, T2, T3,
            // TResult>.
            return new LambdaFormula<TResult, Func<T1, T2, T3, TResult>>(recursiveDefinition, tailCall);
        }

        /// <summary>
        /// Returns Formula which represents a lambda expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The lambda expression.</param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<TResult>> Lambda<TResult>(Expression<Func<TResult>> ex)
        {
            // The lambda is kept as written, so its own parameters stay the inputs of the formula.
            return new LambdaFormula<TResult, Func<TResult>>(ex);
        }

        /// <summary>
        /// Returns Formula which represents a lambda expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The lambda expression.</param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<T1, TResult>> Lambda<T1, TResult>(Expression<Func<T1, TResult>> ex)
        {
            return new LambdaFormula<TResult, Func<T1, TResult>>(ex);
        }

        /// <summary>
        /// Returns Formula which represents a 2-parameter lambda expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The lambda expression.</param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<T1, T2, TResult>> Lambda<T1, T2, TResult>(Expression<Func<T1, T2, TResult>> ex)
        {
            return new LambdaFormula<TResult, Func<T1, T2, TResult>>(ex);
        }

        /// <summary>
        /// Returns Formula which represents a 3-parameter lambda expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The lambda expression.</param>
        /// <returns>Formula.</returns>
        public static LambdaFormula<TResult, Func<T1, T2, T3, TResult>> Lambda<T1, T2, T3, TResult>(Expression<Func<T1, T2, T3, TResult>> ex)
        {
            return new LambdaFormula<TResult, Func<T1, T2, T3, TResult>>(ex);
        }

        /// <summary>
        /// Returns Formula which represents the a method call.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The method.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Call<TResult>(Func<TResult> ex)
        {
            // Expression.Call with only a MethodInfo accepts static methods only, and the
            // delegate's Target is dropped. A delegate whose Method is an instance method, such as
            // a lambda that captures locals, is rejected with an ArgumentException.
            return new NumberFormula<TResult>(Expression.Call(ex.Method));
        }

        /// <summary>
        /// Returns Formula which represents the a method call.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The method.</param>
        /// <param name="p1">Formula of 1st parameter.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Call<T1, TResult>(Func<T1, TResult> ex, Formula<T1> p1)
        {
            // The argument formulas must have the parameter types of ex.Method, which T1
            // guarantees. Only the method is kept, not the delegate instance.
            return new NumberFormula<TResult>(Expression.Call(ex.Method, p1.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the a method call.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The method.</param>
        /// <param name="p1">Formula of 1st parameter.</param>
        /// <param name="p2">Formula of 2st parameter.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Call<T1, T2, TResult>(Func<T1, T2, TResult> ex, Formula<T1> p1, Formula<T2> p2)
        {
            return new NumberFormula<TResult>(Expression.Call(ex.Method, p1.Expression, p2.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the a method call.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="ex">The method.</param>
        /// <param name="p1">Formula of 1st parameter.</param>
        /// <param name="p2">Formula of 2st parameter.</param>
        /// <param name="p3">Formula of 3st parameter.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Call<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> ex, Formula<T1> p1, Formula<T2> p2, Formula<T3> p3)
        {
            return new NumberFormula<TResult>(Expression.Call(ex.Method, p1.Expression, p2.Expression, p3.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the Invokation of the expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="formula">The method.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Invoke<TResult>(this Formula<Func<TResult>> formula)
        {
            // The formula's expression must produce the delegate itself, and the argument formulas
            // must match its inputs in number and type.
            return new NumberFormula<TResult>(Expression.Invoke(formula.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the Invokation of the expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="formula">The method.</param>
        /// <param name="p1">Formula of 1st parameter in the expression.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Invoke<T1, TResult>(this Formula<Func<T1, TResult>> formula, Formula<T1> p1)
        {
            return new NumberFormula<TResult>(Expression.Invoke(formula.Expression, p1.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the Invokation of the expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="formula">The method.</param>
        /// <param name="p1">Formula of 1st parameter in the expression.</param>
        /// <param name="p2">Formula of 2st parameter in the expression.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Invoke<T1, T2, TResult>(this Formula<Func<T1, T2, TResult>> formula, Formula<T1> p1, Formula<T2> p2)
        {
            return new NumberFormula<TResult>(Expression.Invoke(formula.Expression, p1.Expression, p2.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the Invokation of the expression.
        /// </summary>
        /// <typeparam name="TResult">The type of expression result.</typeparam>
        /// <param name="formula">The method.</param>
        /// <param name="p1">Formula of 1st parameter in the expression.</param>
        /// <param name="p2">Formula of 2st parameter in the expression.</param>
        /// <param name="p3">Formula of 3st parameter in the expression.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<TResult> Invoke<T1, T2, T3, TResult>(this Formula<Func<T1, T2, T3, TResult>> formula, Formula<T1> p1, Formula<T2> p2, Formula<T3> p3)
        {
            return new NumberFormula<TResult>(Expression.Invoke(formula.Expression, p1.Expression, p2.Expression, p3.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the indexing of a Array (or List).
        /// Use Only when you know exact indexing, or use like expr[expr].
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="array">The array (or List).</param>
        /// <param name="index">The index of result expression.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<T> Item<T>(this Formula<T[]> array, Formula<int> index)
        {
            // One index is used for T[]. An index out of range fails only when the formula is
            // evaluated, not when it is built.
            return new NumberFormula<T>(Expression.ArrayIndex(array.Expression, index.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the indexing of a Array.
        /// Use Only when you know exact indexing, or use like expr[expr, expr].
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="array">The array.</param>
        /// <param name="i">The 1st index of result expression.</param>
        /// <param name="j">The 2st index of result expression.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<T> Item<T>(this Formula<T[,]> array, Formula<int> i, Formula<int> j)
        {
            // Two indices address a rank-2 array. An index out of range likewise fails at
            // evaluation.
            return new NumberFormula<T>(Expression.ArrayIndex(array.Expression, i.Expression, j.Expression));
        }

        /// <summary>
        /// Returns Formula which represents the sum of items.
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="items">The items.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<T> Sum<T>(this Formula<IEnumerable<T>> items)
        {
            // The method group must bind to a static Enumerable2.Sum<T> for the Call overload
            // above to accept it. The items are summed when the formula is evaluated, not here.
            return Call<IEnumerable<T>, T>(Enumerable2.Sum<T>, items);
        }

        /// <summary>
        /// Returns Formula which represents the product of items.
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="items">The items.</param>
        /// <returns>Formula.</returns>
        public static NumberFormula<T> Product<T>(this Formula<IEnumerable<T>> items)
        {
            // Product follows the same rule as Sum: a static method over the items, run when the
            // formula is evaluated.
            return Call<IEnumerable<T>, T>(PelsaVan.Enumerable2.Product<T>, items);
        }

        /// <summary>
        /// Returns "check ? <paramref name="true"/> : <paramref name="false"/>".
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="check">The check.</param>
        /// <param name="true">The true-formula.</param>
        /// <param name="false">The false-formula.</param>
        /// <returns>Formula.</returns>
        public static Formula<T> IF<T>(this Formula<bool> check, Formula<T> @true, Formula<T> @false)
        {
            // Expression.Condition needs both branches to have the same type, and the shared T
            // ensures this. When the result is evaluated, only the chosen branch runs. This lets a
            // recursive branch sit beside a base case without both being evaluated.
            return new NumberFormula<T>(Expression.Condition(check.Expression, @true.Expression, @false.Expression));
        }

        /// <summary>
        /// Determines whether the <paramref name="formula"/> is null or not.
        /// </summary>
        /// <typeparam name="T">The type of expression result.</typeparam>
        /// <param name="formula">The formula.</param>
        /// <returns>bool.</returns>
        public static bool IsNull<T>(this Formula<T> formula)
        {
            // The cast to object forces a reference comparison, so no == operator defined on the
            // formula types takes part. As an extension method, this also works when formula is
            // null.
            return null == (object)formula;
        }

        #endregion Explicit Type Version
    }
}
