namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// A model parameter that also holds its current value.
    /// </summary>
    public interface IModelParameterValue<T> : IModelParameter, IIOValue<T>
    {
    }
}
