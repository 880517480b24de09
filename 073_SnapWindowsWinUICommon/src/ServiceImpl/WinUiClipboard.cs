/*
 * Copies plain text and/or HTML to the Windows clipboard as a single data package, and reads plain
 * text back only when the clipboard offers that format.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.Services;
using Windows.ApplicationModel.DataTransfer;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiClipboard : IClipboard
{
    public void CopyText(string plainText = null, string htmlText = null)
    {
        // With nothing to copy, the clipboard is left as it is rather than cleared.
        if (string.IsNullOrEmpty(plainText) && string.IsNullOrEmpty(htmlText))
        {
            return;
        }
        DataPackage package = new DataPackage();
        if (!string.IsNullOrEmpty(plainText))
        {
            package.SetText(plainText);
        }            
        if (!string.IsNullOrEmpty(htmlText))
        {
            // The HTML fragment is wrapped in the clipboard HTML format header before it goes into
            // the package.
            htmlText = HtmlFormatHelper.CreateHtmlFormat(htmlText);
            package.SetHtmlFormat(htmlText);                
        }
        global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
    }

    public Task<string> GetTextAsync()
    {
        DataPackageView content = global::Windows.ApplicationModel.DataTransfer.Clipboard.GetContent();
        if (content.Contains(StandardDataFormats.Text))
        {
            return content.GetTextAsync().AsTask();
        }
        // Null, not an empty string, means the clipboard has no text format.
        return Task.FromResult<string>(null);            
    }
}
