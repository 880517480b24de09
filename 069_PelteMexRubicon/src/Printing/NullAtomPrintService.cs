/*
 * Print service that does nothing and completes at once, ignoring every argument.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing
{
    public class NullAtomPrintService : IAtomPrintService
    {
        public Task PrintAsync(IAtomPrintManager printManager, string title, PrintPageScaling printPageScaling, bool landscape)
        {
            return Task.CompletedTask;
        }
    }
}
