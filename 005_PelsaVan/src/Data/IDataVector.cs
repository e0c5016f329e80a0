using System.Collections;

namespace PelsaVan.Data
{
    /// <summary>
    /// Named data vector whose element type is known only at run time.
    /// </summary>
    public interface IDataVector : IDataHead, ComponentModel.IKeyCollection<int>, IEnumerable
    {
    }
}
