using System.ComponentModel;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor.Common;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using MvvmCross.Base;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

public sealed partial class ButtonEditorLinkView : EditorPage
{
    /// <summary>
    /// A binding description that maps the Link creation view model on the view
    /// with the ViewModel of the CustomPageButton
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ButtonEditorLinkView, ButtonEditorLinkViewModel> BindingDescription =
        new()
        {
            {
                v => v.LinkCreationChooserViewModel,
                vm => vm.LinkCreationChooserViewModel
            },
            {
                v => v.ImportPagesSourceChooserViewModel,
                vm => vm.ImportPagesSourceChooserViewModel_NewLink
            }
        };

    private SimpleOneWayBindingContext<ButtonEditorLinkView, ButtonEditorLinkViewModel> _bindingContext;

    public ButtonEditorLinkView()=> InitializeComponent();

    public ButtonEditorLinkViewModel ViewModel
    {
        get
        {
            // A DataContext of another type throws InvalidCastException here. A null DataContext
            // yields null.
            return (ButtonEditorLinkViewModel)DataContext;
        }
    }

    protected override void InitializeBindings()
    {
        // If bindings are initialized again, the previous context is disposed first so only one
        // binding writes the chooser properties.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext<ButtonEditorLinkView, ButtonEditorLinkViewModel>(
            this, ViewModel, BindingDescription, true);
    }

    #region Link Creation

    /// <summary>
    /// A Menu Flyout with the options to create a link.
    /// </summary>
    private MenuFlyout _linkCreationChooserView;

    private LinkCreationChooserViewModel _linkCreationChooserViewModel;

    /// <summary>
    /// The LinkCreationChooserViewModel that controls the link creation options.
    /// </summary>
    public LinkCreationChooserViewModel LinkCreationChooserViewModel
    {
        get => _linkCreationChooserViewModel;
        set
        {
            // Bail out early if nothing changed
            if (_linkCreationChooserViewModel == value)
            {
                return;
            }

            // Hide any open flyout
            _linkCreationChooserView?.Hide();
            _linkCreationChooserView = null;

            _linkCreationChooserViewModel = value;

            // A null view model leaves no menu. The flyout hidden above is not replaced.
            if (_linkCreationChooserViewModel == null)
            {
                return;
            }

            // The menu is rebuilt for each new view model. Labels are read once here and are not
            // refreshed while the menu stays open.
            _linkCreationChooserView = new MenuFlyout();
            _linkCreationChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _linkCreationChooserViewModel.LinkToNewPageLabel,
                    Command = _linkCreationChooserViewModel.LinkToNewPageCmd
                }
            );
            _linkCreationChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _linkCreationChooserViewModel.LinkToExistingPageLabel,
                    Command = _linkCreationChooserViewModel.LinkToExistingPageCmd
                }
            );
            _linkCreationChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _linkCreationChooserViewModel.LinkToCopyOfExistingPageLabel,
                    Command = _linkCreationChooserViewModel.LinkToCopyOfExistingPageCmd
                }
            );
            var importAndLinkToPageMenuItem = new MenuFlyoutSubItem
            {
                Text = _linkCreationChooserViewModel.ImportAndLinkToPageLabel
            };
            // These sub-items take their labels and commands from the page view model's EditLink
            // chooser, not from the link creation chooser, so ViewModel must already be set when
            // this setter runs.
            importAndLinkToPageMenuItem.Items.Add(
                new MenuFlyoutItem
                {
                    Text = ViewModel.ImportPagesSourceChooserViewModel_EditLink.MyTobiiPeltemexLabel,
                    Command = ViewModel.ImportPagesSourceChooserViewModel_EditLink.MyTobiiPeltemexCommand
                }
            );
            importAndLinkToPageMenuItem.Items.Add(
                new MenuFlyoutItem
                {
                    Text = ViewModel.ImportPagesSourceChooserViewModel_EditLink.LocalLabel,
                    Command = ViewModel.ImportPagesSourceChooserViewModel_EditLink.LocalCommand
                }
            );
            _linkCreationChooserView.Items.Add(importAndLinkToPageMenuItem);
            _linkCreationChooserView.Items.Add(new MenuFlyoutSeparator());
            _linkCreationChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _linkCreationChooserViewModel.CancelLabel,
                    Command = _linkCreationChooserViewModel.CancelCmd
                }
            );

            // Execute the cancel command, when the flyout gets closed in anyway
            // e.g. in an accessibility workflow when pressing ESC or CTRL + W for which the
            // commands are unknown to the application
            _linkCreationChooserView.Closed += (sender, o) =>
            {
                // Picking an item also closes the flyout, so CancelCmd runs after any chosen
                // option as well and must tolerate following another command. The field is read
                // when the flyout closes, so a flyout hidden during a replacement acts on the
                // newer view model, or on nothing once the field is null.
                _linkCreationChooserViewModel?.CancelCmd?.Execute(null);
            };

            // Show the Link Creation Options
            _linkCreationChooserView.ShowAt(EditLinkButton);
        }
    }

    /// <summary>
    /// A Menu Flyout with the options to choose the package from.
    /// </summary>
    private MenuFlyout _importPackageSourceChooserView;

    private ImportPagesSourceChooserViewModel _importPagesSourceChooserViewModel;

    /// <summary>
    /// The ImportPagesSourceChooserViewModel_NewLink that controls the options to import the template page to link to.
    /// </summary>
    public ImportPagesSourceChooserViewModel ImportPagesSourceChooserViewModel
    {
        get => _importPagesSourceChooserViewModel;
        set
        {
            // Bail out early if nothing changed
            if (_importPagesSourceChooserViewModel == value)
            {
                return;
            }

            // Hide any open flyout
            _importPackageSourceChooserView?.Hide();
            _importPackageSourceChooserView = null;

            _importPagesSourceChooserViewModel = value;

            if (_importPagesSourceChooserViewModel == null)
            {
                return;
            }
            // This flyout is shown at ImportAndLinkToPageButton, which sits in the panel that is
            // visible only while CanAddLink is true.
            _importPackageSourceChooserView = new MenuFlyout();
            _importPackageSourceChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _importPagesSourceChooserViewModel.MyTobiiPeltemexLabel,
                    Command = _importPagesSourceChooserViewModel.MyTobiiPeltemexCommand
                }
            );
            _importPackageSourceChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _importPagesSourceChooserViewModel.LocalLabel,
                    Command = _importPagesSourceChooserViewModel.LocalCommand
                }
            );
            _importPackageSourceChooserView.Items.Add(new MenuFlyoutSeparator());
            _importPackageSourceChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _importPagesSourceChooserViewModel.CancelLabel,
                    Command = _importPagesSourceChooserViewModel.CancelCmd
                }
            );

            // Execute the cancel command, when the flyout gets closed in anyway
            // e.g. in an accessibility workflow when pressing ESC or CTRL + W for which the
            // commands are unknown to the application
            _importPackageSourceChooserView.Closed += (sender, o) =>
            {
                // Picking a source also closes the flyout, so CancelCmd runs after a chosen source
                // too.
                _importPagesSourceChooserViewModel?.CancelCmd?.Execute(null);
            };

            // Show the ImportAndLinkToPage Options
            _importPackageSourceChooserView.ShowAt(ImportAndLinkToPageButton);
        }
    }

    #endregion Link Creation

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Each flyout is hidden before its view model is disposed. Fields are cleared directly
            // instead of through the setters, so no new flyout is built during teardown.
            _linkCreationChooserView?.Hide();
            _linkCreationChooserView = null;
            // The view disposes the chooser view models it was handed, so they cannot be reused
            // after this view is disposed.
            _linkCreationChooserViewModel?.DisposeIfDisposable();
            _linkCreationChooserViewModel = null;

            _importPackageSourceChooserView?.Hide();
            _importPackageSourceChooserView = null;
            _importPagesSourceChooserViewModel?.DisposeIfDisposable();
            _importPagesSourceChooserViewModel = null;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }


        base.Dispose(disposing);
    }
}
