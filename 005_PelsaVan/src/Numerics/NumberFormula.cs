/*
 * Concrete Formula<T> for any tree whose root is neither a parameter nor a lambda.
 */
using System.Linq.Expressions;

namespace PelsaVan.Numerics
{
    public class NumberFormula<T> : Formula<T>
    {
        internal NumberFormula(Expression ex)
            : base(ex)
        {
            (!(ex is ParameterExpression) && !(ex is LambdaExpression)).ArgumentTrue(1);
        }
    }
}
