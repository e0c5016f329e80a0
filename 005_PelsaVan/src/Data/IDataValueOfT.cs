namespace PelsaVan.Data
{
    /// <summary>
    /// Named scalar value with a header.
    /// </summary>
    public interface IDataValue<T> : IDataHead
    {
        T Value { get; }
    }
}
