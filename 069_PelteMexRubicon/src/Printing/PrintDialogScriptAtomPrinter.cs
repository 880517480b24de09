/*
 * Adapts script print requests to an IAtomPrintService. A project is wrapped in a PagePrintManager
 * and a single atom in an AtomPrintManager. Either is then passed to the service with a title and
 * a page scaling mapped from the PrintType. PrintingModule registers this class as the
 * IScriptAtomPrinter.
 */
using System.IO;
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AseAtom;
using IAtomLookup = PelteMex.Rubicon.Atoms.IAtomLookup;

namespace PelteMex.Rubicon.Printing
{
    public class PrintDialogScriptAtomPrinter : IScriptAtomPrinter
    {
        private readonly IAtomPrintService _printService;
        private readonly IAtomLookup _atomLookup;
        private readonly AtomPrintDataGenerator _atomPrintDataGenerator;
        private readonly Rubicon.ITextMeasurementService _textMeasurementService;

        public PrintDialogScriptAtomPrinter(IAtomPrintService printService, IAtomLookup atomLookup, AtomPrintDataGenerator atomPrintDataGenerator, Rubicon.ITextMeasurementService textMeasurementService)
        {
            _printService = printService;
            _atomLookup = atomLookup;
            _atomPrintDataGenerator = atomPrintDataGenerator;
            _textMeasurementService = textMeasurementService;
        }

        public Task PrintProject(AtomContext context, IAppMngr appMngr, ProjectSys.MpsProject project, PrintType printType, bool landscape)
        {
            // Built the same way as in PdfScriptAtomPrinter: the DataManager is cast to MpsManager
            // and no OpenPageManager is given.
            var manager = new PagePrintManager(appMngr, context.MainWindow.MainWindowHost, (ProjectSys.MpsManager)project.DataManager, null, _textMeasurementService, _atomPrintDataGenerator);
            return _printService.PrintAsync(manager, GetProjectName(project), ConvertPrintTypeToPageScaling(printType), landscape);
        }

        public Task PrintAtom(IAppMngr appMngr, Atom.Atom atomToPrint, PrintType printType, bool landscape)
        {
            // Passes the atom's UniqueId and the lookup rather than the atom itself.
            var manager = new AtomPrintManager(atomToPrint.UniqueId, _atomLookup, _atomPrintDataGenerator);
            return _printService.PrintAsync(manager, GetPrintTitle(atomToPrint), ConvertPrintTypeToPageScaling(printType), landscape);
        }

        /// <summary>
        /// Prefers the atom's own name. An unnamed MainWindow with a current page takes the page's
        /// title; otherwise the root project name is used. Example: an unnamed main window showing
        /// a page named "Intro" gives "Intro".
        /// </summary>
        private static string GetPrintTitle(Atom.Atom atomToPrint)
        {
            if (!string.IsNullOrEmpty(atomToPrint.Name))
            {
                return atomToPrint.Name;
            }
            if (atomToPrint is MainWindow mainWindow && mainWindow.CurrentPage != null)
            {
                return GetPrintTitle(mainWindow.CurrentPage);
            }
            return GetProjectName(atomToPrint.MainWindow.MainWindowHost.ProjectManager.RootProject);
        }

        /// <summary>
        /// Only a ".bpf" extension, in any letter case, is removed: "Lesson.BPF" gives "Lesson"
        /// while "Lesson.txt" is kept whole; a null extension counts as no match.
        /// </summary>
        private static string GetProjectName(ProjectSys.MpsProject project)
        {
            // Note: We need to handle old projects
            if (Path.GetExtension(project.Name)?.Equals(".bpf", System.StringComparison.OrdinalIgnoreCase) == true)
            {
                return Path.GetFileNameWithoutExtension(project.Name);
            }
            return project.Name;
        }

        /// <summary>
        /// PrintType values not listed fall back to Actual scaling, as Size1 does.
        /// </summary>
        private PrintPageScaling ConvertPrintTypeToPageScaling(PrintType printType)
        {
            switch (printType)
            {
                case PrintType.Size1:
                    return PrintPageScaling.Actual;
                case PrintType.SIze2:
                    return PrintPageScaling.Fit;
                case PrintType.Center:
                    return PrintPageScaling.Center;
                default:
                    return PrintPageScaling.Actual;
            }
        }
    }
}
