/*
 * Satisfies IScriptAtomPrinter without printing: both methods ignore their arguments and return an
 * already completed task.
 */
using PelteMex.AppManager;
using PelteMex.AseAtom;
using PelteMex.Atom;
using ProjectSys;
using System.Threading.Tasks;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasScriptAtomPrinter : IScriptAtomPrinter
    {
        public Task PrintAtom(IAppMngr appMngr, Atom atomToPrint, PrintType printType, bool landscape)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Awaiting either method finishes at once, so print requests complete without output.
        /// </summary>
        public Task PrintProject(AtomContext context, IAppMngr appMngr, MpsProject project, PrintType printType, bool landscape)
        {
            return Task.CompletedTask;
        }
    }
}
