namespace PelsaVan.Data
{
    /// <summary>
    /// Named data vector of elements of type T.
    /// </summary>
    public interface IDataVector<out T> : IDataVector, IVector<T>
    {
    }
}
