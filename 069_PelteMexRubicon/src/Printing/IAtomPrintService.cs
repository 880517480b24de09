using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Prints what a print manager offers (to a printer, a PDF, or nowhere).
    /// </summary>
    public interface IAtomPrintService
    {
        Task PrintAsync(IAtomPrintManager printManager, string title, PrintPageScaling printPageScaling, bool landscape);
    }
}
