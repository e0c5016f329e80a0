/*
 * Pairs a minimisation method with its result, where the result is itself a model function that
 * also reports the cost at the minimum and at zero, plus a standard error for each parameter
 * index.
 */
namespace PelsaVan.Analysis.Estimation
{
    public interface IMinimizationResult<T> : IModelFunction<T>
    {
        T CostMin { get; }
        T CostZero { get; }

        T StandardError(int i, bool quick = false);
    }

    public interface IMinimizationMethod<T>
    {
        IMinimizationResult<T> Result { get; }

        IMinimizationMethod<T> Copy();

        bool UpdateResult();
    }
}
