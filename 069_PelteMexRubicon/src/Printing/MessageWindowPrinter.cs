/*
 * Starts printing a message window by wrapping it in a MessageWindowPrintManager and handing that
 * to the print service at actual size, with landscape read from the MsgWndPrintLandscape setting
 * (false when unset). The returned task is the print service's own, so completion and failure come
 * from it.
 */
using System.Threading.Tasks;
using AtlasCore.Refactor.AppManager;
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    public class MessageWindowPrinter : IMessageWindowPrinter
    {
        private readonly IAtomPrintService _atomPrintService;
        private readonly ITextMeasurementService _textMeasurementService;

        public MessageWindowPrinter(IAtomPrintService atomPrintService, ITextMeasurementService textMeasurementService)
        {
            _atomPrintService = atomPrintService;
            _textMeasurementService = textMeasurementService;
        }

        public Task Print(MessageWindow messageWindow)
        {
            var printManager = new MessageWindowPrintManager(messageWindow, _textMeasurementService);
            var landscape = LWDataManager.Settings.GetBoolean("MsgWndPrintLandscape", false);
            return _atomPrintService.PrintAsync(printManager, messageWindow.Name, PrintPageScaling.Actual, landscape);
        }
    }
}
