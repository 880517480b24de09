/*
 * Implements IAtomPrintService by rendering every page of the given print manager at scale 1 on a
 * fixed paper size. It converts the render data to PDF bytes and writes them to a time-stamped
 * file under the user data pdf folder; a null title names the file "output".
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    public class PdfAtomPrintService : IAtomPrintService
    {
        private readonly IPdfGeneratorService _pdfGeneratorService;
        private readonly IFilePathService _filePathService;

        public PdfAtomPrintService(IPdfGeneratorService pdfGeneratorService, IFilePathService filePathService)
        {
            _pdfGeneratorService = pdfGeneratorService;
            _filePathService = filePathService;
        }

        public async Task PrintAsync(IAtomPrintManager printManager, string title, PrintPageScaling printPageScaling, bool landscape)
        {
            // The same paper size is used for every job; landscape only sets PageOrientation.
            var funnyPagesize = new PrintSize
            {
                Width = 816 * 1,
                Height = 1056 * 1
            };

            var data = printManager.PrintAllPages(new PagePrintOptions
            {
                PaperSize = funnyPagesize,
                PageOrientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait,
                PrintPageScaling = printPageScaling,
                PrintScale = 1f
            });

            var output = await _pdfGeneratorService.GeneratePdfAsync(data, false);

            File.WriteAllBytes(GetFileName(title ?? "output"), output);
        }

        /// <summary>
        /// Strips any extension from name and appends the local time, so "Report.bpf" becomes
        /// "Report yyyy-MM-dd hh-mm-ss.pdf" under UserDataPath/pdf; that folder is created if
        /// missing.
        /// </summary>
        private string GetFileName(string name)
        {
            var path = Path.Combine(_filePathService.UserDataPath, "pdf", Path.GetFileNameWithoutExtension(name) + " " + DateTime.Now.ToString("yyyy-MM-dd hh-mm-ss") + ".pdf");

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            return path;
        }
    }
}
