using System.Threading.Tasks;
using PelteMex.AseAtom;
using PelteMex.Atom;
using ProjectSys;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Prints what a script asks for: one atom, or every page of a project.
    /// </summary>
    public interface IScriptAtomPrinter
    {
        Task PrintAtom(IAppMngr appMngr, Atom.Atom atomToPrint, PrintType printType, bool landscape);
        Task PrintProject(AtomContext context, IAppMngr appMngr, MpsProject project, PrintType printType, bool landscape);
    }
}
