/*
 * Prints a project or a single atom straight to a PDF file. Project printing builds a
 * PagePrintManager over the project's MpsManager and renders every page. Atom printing gets one
 * page of render data from AtomPrintDataGenerator. Both use the options from GeneratePrintOptions,
 * send the data to the PDF generator and write the bytes to a time-stamped file under the user
 * data pdf folder.
 */
using System;
using PelteMex.AppManager;
using PelteMex.AseAtom;
using PelteMex.Atom;
using System.IO;
using System.Threading.Tasks;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    public class PdfScriptAtomPrinter : IScriptAtomPrinter
    {
        /// <summary>
        /// Scale factor placed into every PagePrintOptions built here.
        /// </summary>
        private const float AtomPrintScale = 1f;
        private const bool PrintAsJpeg = true;

        private readonly IFilePathService _filePathService;
        private readonly ITextMeasurementService _textMeasurementService;
        private readonly IPdfGeneratorService _pdfGeneratorService;
        private readonly AtomPrintDataGenerator _printDataGenerator;

        public PdfScriptAtomPrinter(IFilePathService filePathService, ITextMeasurementService textMeasurementService, IPdfGeneratorService pdfGeneratorService, AtomPrintDataGenerator printDataGenerator)
        {
            _filePathService = filePathService;
            _textMeasurementService = textMeasurementService;
            _pdfGeneratorService = pdfGeneratorService;
            _printDataGenerator = printDataGenerator;
        }

        async Task IScriptAtomPrinter.PrintProject(AtomContext context, IAppMngr appMngr, ProjectSys.MpsProject project, PrintType printType, bool landscape)
        {
            var fileName = GetFileName(project.Name);

            // The project's DataManager must be an MpsManager or the cast throws
            // InvalidCastException; no OpenPageManager is supplied, and the host comes from the
            // context's main window.
            var manager = new PagePrintManager(appMngr, context.MainWindow.MainWindowHost, (ProjectSys.MpsManager)project.DataManager, null, _textMeasurementService, _printDataGenerator);
            // Rendering finishes synchronously here, before the PDF generation is awaited.
            var data = manager.PrintAllPages(GeneratePrintOptions());

            try
            {
                var output = await _pdfGeneratorService.GeneratePdfAsync(data, true);
                File.WriteAllBytes(fileName, output);
            }
            catch (Exception)
            {
                throw;
            }
        }

        async Task IScriptAtomPrinter.PrintAtom(IAppMngr appMngr, Atom.Atom atomToPrint, PrintType printType, bool landscape)
        {
            // The file is named after the root project of the atom's host, not after the atom.
            var fileName = GetFileName(atomToPrint.MainWindowHost.ProjectManager.RootProject.Name);

            var data = _printDataGenerator.GeneratePrintData("", atomToPrint, GeneratePrintOptions());

            try
            {
                // The single page is wrapped in an array for the generator.
                var output = await _pdfGeneratorService.GeneratePdfAsync(new[] { data }, true);
                File.WriteAllBytes(fileName, output);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private string GetFileName(string name)
        {
            var path = Path.Combine(_filePathService.UserDataPath, "pdf", Path.GetFileNameWithoutExtension(name) + " " + DateTime.Now.ToString("yyyy-MM-dd hh-mm-ss") + ".pdf");
            
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            return path;
        }

        /// <summary>
        /// Built fresh per call; PaperSize stays null, unlike PdfAtomPrintService, which sets a
        /// fixed size.
        /// </summary>
        private PagePrintOptions GeneratePrintOptions()
        {
            return new PagePrintOptions
            {
                PrintScale = AtomPrintScale,
                PaperSize = null,
                PrintPageScaling = PrintPageScaling.Actual,
                PageOrientation = PageOrientation.PerPage
            };
        }
    }
}
