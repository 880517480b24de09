/*
 * Code-behind for a resource dictionary of voice download styles: the constructor loads the XAML
 * markup from its ms-appx location as a nested component. The _contentLoaded flag lets the markup
 * load only once. Connect only sets that flag, and GetBindingConnector returns null, so no
 * elements or bindings are wired up here.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public sealed class VoiceDownloadStyles : ResourceDictionary, IComponentConnector
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2503")]
    private bool _contentLoaded;

    public VoiceDownloadStyles()
    {
        InitializeComponent();
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void InitializeComponent()
    {
        if (_contentLoaded)
            return;

        _contentLoaded = true;

        global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Snap.Windows.WinUI.Common/Views/Editor/UserSettings/VoiceDownload/VoiceDownloadStyles.xaml");
        global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void Connect(int connectionId, object target)
    {
        _contentLoaded = true;
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
    {
        return null;
    }
}
