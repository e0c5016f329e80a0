using PelsaVan;
using PelsaVan.IO;

using PelsaVan.Linq.Expressions;
using PelsaVan.Text;
using PelsaVan.Data;

namespace PelsaVan.IO
{
}
