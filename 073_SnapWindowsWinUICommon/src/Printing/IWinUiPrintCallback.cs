/*
 * Contract for a printable source: it names the print task, sets options, counts pages for a page
 * size, supplies each page's UIElement by index, and receives progress and state updates.
 */
using System.Threading.Tasks;
using Snap.Core.Common;
using Windows.Foundation;
using Windows.Graphics.Printing;
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Printing
{
    public interface IWinUiPrintCallback
    {
        string GetPrintTaskName();

        void InitializePrintOptions(PrintTaskOptions printOptions);

        Task<uint> GetPrintPageCountAsync(Size printPageSize);

        Task<UIElement> GetPrintPageAsync(uint pageIndex, Rect printableArea);

        void OnPrintProgress(uint pagesPrinted, uint totalPagesToPrint);

        void OnPrintingStateChanged(PrintingState state);
    }
}
