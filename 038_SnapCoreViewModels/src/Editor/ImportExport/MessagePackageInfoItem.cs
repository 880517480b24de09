/*
 * A package list item that carries only text from a localization key, plus a flag telling the view
 * whether to show a spinner beside it.
 */
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class MessagePackageInfoItem : PackageInfoItem
    {
        public MessagePackageInfoItem(string displayTextKey, bool showSpinner, IPackageInfoItemCallback callback)
            : base(displayTextKey, callback)
        {
            ShowSpinner = showSpinner;
        }

        public bool ShowSpinner { get; }
    }
}
