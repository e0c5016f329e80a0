/*
 * Console contract with a settable output writer and a settable input reader, plus a ResetIO
 * member.
 */
using System.IO;
using PelsaVan.Text;
using PelsaVan.IO;

namespace PelsaVan
{
    public interface IConsole
    {
        TextWriter Out { get; set; }
        TextReader In { get; set; }

        void ResetIO();
    }
}
