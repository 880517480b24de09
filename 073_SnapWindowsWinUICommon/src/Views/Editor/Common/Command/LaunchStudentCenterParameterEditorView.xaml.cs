/*
 * Hosts a child editor built from this page's view model inside EditorContainer. When bindings are
 * initialized, it removes and disposes any earlier child before building a new one, so a rebind
 * does not stack children. The child is released again on dispose.
 */
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public sealed partial class LaunchStudentCenterParameterEditorView : EditorPage
{
    private LaunchStudentCenterEditorView _launchStudentCenterEditorView;

    public LaunchStudentCenterParameterEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The cast yields null when DataContext is null, and throws if DataContext holds another type.
    /// </summary>
    public LaunchStudentCenterParameterEditorViewModel ViewModel =>
        (LaunchStudentCenterParameterEditorViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _launchStudentCenterEditorView?.UnconventionalDispose();
            _launchStudentCenterEditorView = null;
        }

        base.Dispose(disposing);
    }

    protected override void InitializeBindings()
    {
        if (_launchStudentCenterEditorView != null)
        {
            EditorContainer.Children.Remove(_launchStudentCenterEditorView);
            _launchStudentCenterEditorView?.UnconventionalDispose();
            _launchStudentCenterEditorView = null;
        }

        // With no view model, the container is left without a child.
        if (ViewModel is null)
        {
            return;
        }

        _launchStudentCenterEditorView = new LaunchStudentCenterEditorView(ViewModel);
        EditorContainer.Children.Add(_launchStudentCenterEditorView);
    }
}
