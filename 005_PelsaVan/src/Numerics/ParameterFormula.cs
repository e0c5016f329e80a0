/*
 * Wraps a single ParameterExpression of type T, kept in its own typed field so that Expression
 * returns a ParameterExpression. A string converts implicitly to a parameter of that name through
 * Formulation.Parameter.
 */
using System.Linq.Expressions;

namespace PelsaVan.Numerics
{
    public class ParameterFormula<T> : Formula<T>
    {
        public new ParameterExpression Expression { get { return _ex; } }
        private readonly ParameterExpression _ex;

        internal ParameterFormula(ParameterExpression ex)
            : base(ex)
        {
            ex.ArgumentNotNull(1);
            (ex.Type == typeof(T)).ArgumentTrue(1);
            _ex = ex;
        }

        public static implicit operator ParameterFormula<T>(string name)
        {
            return Formulation.Parameter<T>(name);
        }
    }
}
