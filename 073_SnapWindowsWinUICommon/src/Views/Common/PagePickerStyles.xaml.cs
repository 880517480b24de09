/*
 * Code-behind for page picker styles; the constructor only loads the dictionary's XAML.
 */
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class PagePickerStyles : ResourceDictionary
{
    /// <summary>
    /// Constructor
    /// </summary>
    public PagePickerStyles()
    {
        InitializeComponent();

    }
}
