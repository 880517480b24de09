using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Turns rendered print pages into the bytes of a PDF document. The script printers pass true
    /// as the second argument, the PDF print service false.
    /// </summary>
    public interface IPdfGeneratorService
    {
        Task<byte[]> GeneratePdfAsync(IEnumerable<PrintPageRenderData> pages, bool fromScript);
    }
}
