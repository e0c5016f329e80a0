/*
 * Pairs a typed lambda tree with its compiled delegate, where T is the lambda's return type and TD
 * the delegate type. The delegate is compiled lazily the first time Function is read, or is
 * supplied already built by the recursive-definition constructor.
 */
using System;
using System.Linq.Expressions;
using PelsaVan.Linq.Expressions;

namespace PelsaVan.Numerics
{
    public class LambdaFormula<T, TD> : Formula<TD>
        where TD : class
    {
        private bool _compiled;
        private readonly Expression<TD> _ex;

        /// <summary>
        /// Runs once for each closed generic type and rejects a TD that is not a delegate type.
        /// </summary>
        static LambdaFormula()
        {
            typeof(TD).IsSubclassOf(typeof(Delegate)).ArgumentTrue(1);
        }

        public new LambdaExpression Expression { get { return _ex; } }

        /// <summary>
        /// Holds the compiled delegate once Function has run, or the delegate the recursive
        /// constructor received.
        /// </summary>
        private TD _delegate = null;

        internal LambdaFormula(Expression<TD> ex)
            : base(ex)
        {
            ex.ArgumentNotNull(1);
            (ex.ReturnType == typeof(T)).ArgumentTrue(1);
            (ex.Type == typeof(TD)).ArgumentTrue(1);
            _ex = ex;
        }

        /// <summary>
        /// RecursiveTuple supplies the delegate, the tree and a parameter; the private constructor
        /// below stores the delegate and marks it as compiled.
        /// </summary>
        internal LambdaFormula(Expression<Func<TD, Expression<TD>>> recursiveDefinition, bool tailCall)
            : this(recursiveDefinition.RecursiveTuple(tailCall))
        {
        }

        private LambdaFormula(Tuple<TD, Expression<TD>, ParameterExpression> tuple)
            : base(tuple.Item2)
        {
            _delegate = tuple.Item1;
            _compiled = true;
            _ex = tuple.Item2;
        }

        public TD Function
        {
            get
            {
                // _compiled is set even when compiling fails, so a failure is remembered as null
                // and is not retried.
                if (!_compiled)
                {
                    try
                    {
                        _delegate = _ex.Compile();
                    }
                    catch (Exception)
                    {
                        _delegate = null;
                    }
                    _compiled = true;
                }
                return _delegate;
            }
        }

        public Delegate Delegate
        {
            get
            {
                return (Delegate)Function.ReturnAs<object>();
            }
        }

        public Formula<T> Body
        {
            get
            {
                return Formulation.FromExpression<T>(Expression.Body);
            }
        }
    }
}
