/*
 * Code-behind that turns chooser view models pushed from its view model into popup menus. A static
 * one-way binding description feeds two view-model properties into the
 * LinkCreationChooserViewModel and ImportPagesSourceChooserViewModel setters, and
 * InitializeBindings builds the binding context from it. Each setter hides and drops its current
 * flyout and stores the new value. On a non-null value it builds a MenuFlyout of label/command
 * items and shows it at a named button. Closing a flyout runs that chooser's cancel command, and
 * Dispose hides both flyouts and releases the binding context.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq.Expressions;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
  public sealed partial class LinkParametersView
  {
    /// <summary>
    /// Left side is the view property written, right side the view-model property read; the import
    /// setter is fed from the _NewLink chooser. Built once in the static constructor and shared by
    /// every instance.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<LinkParametersView, LinkParametersViewModel> BindingDescription;

    /// <summary>
    /// Replaced on each InitializeBindings call and disposed there and in Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<LinkParametersView, LinkParametersViewModel>? _bindingContext;

    static LinkParametersView()
      => BindingDescription = new SimpleOneWayBindingDescription<LinkParametersView, LinkParametersViewModel>
      {
        {v => v.LinkCreationChooserViewModel, vm => vm.LinkCreationChooserViewModel},
        {v => v.ImportPagesSourceChooserViewModel, vm => vm.ImportPagesSourceChooserViewModel_NewLink}
      };

    public LinkParametersView() => InitializeComponent();

    /// <summary>
    /// A plain cast, so it is null when DataContext is unset and throws if DataContext holds
    /// another type.
    /// </summary>
    public LinkParametersViewModel ViewModel => (LinkParametersViewModel)DataContext;

    #region Files overlay

    private MenuFlyout? _linkCreationChooserView;
    private LinkCreationChooserViewModel? _linkCreationChooserViewModel;
    public LinkCreationChooserViewModel? LinkCreationChooserViewModel
    {
      get => _linkCreationChooserViewModel;
      set
      {
        // Stops a repeated push of the same instance from rebuilding and reshowing the menu.
        if (_linkCreationChooserViewModel == value)
          return;

        // hide the view
        _linkCreationChooserView?.Hide();
        _linkCreationChooserView = null;

        _linkCreationChooserViewModel = value;

        // It is possible that file chooser is hidden by setting to null.
        if (_linkCreationChooserViewModel is null)
          return;

        // A fresh flyout is built for every new chooser; the previous one is never reused.
        _linkCreationChooserView = new MenuFlyout();
        if (_linkCreationChooserView.Items is not null)
        {
          _linkCreationChooserView.Items.Add(new MenuFlyoutItem
          {
            Text = _linkCreationChooserViewModel.LinkToNewPageLabel,
            Command = _linkCreationChooserViewModel.LinkToNewPageCmd
          });
          _linkCreationChooserView.Items.Add(new MenuFlyoutItem
          {
            Text = _linkCreationChooserViewModel.LinkToExistingPageLabel,
            Command = _linkCreationChooserViewModel.LinkToExistingPageCmd
          });
          _linkCreationChooserView.Items.Add(new MenuFlyoutItem
          {
            Text = _linkCreationChooserViewModel.LinkToCopyOfExistingPageLabel,
            Command = _linkCreationChooserViewModel.LinkToCopyOfExistingPageCmd
          });
          // The submenu's items come from ViewModel.ImportPagesSourceChooserViewModel_EditLink,
          // not from the link chooser, so ViewModel must be set when this setter runs.
          var importSubmenu = new MenuFlyoutSubItem { Text = _linkCreationChooserViewModel.ImportAndLinkToPageLabel };
          importSubmenu.Items.Add(new MenuFlyoutItem
          {
            Text = ViewModel.ImportPagesSourceChooserViewModel_EditLink.MyTobiiPeltemexLabel,
            Command = ViewModel.ImportPagesSourceChooserViewModel_EditLink.MyTobiiPeltemexCommand
          });
          importSubmenu.Items.Add(new MenuFlyoutItem
          {
            Text = ViewModel.ImportPagesSourceChooserViewModel_EditLink.LocalLabel,
            Command = ViewModel.ImportPagesSourceChooserViewModel_EditLink.LocalCommand
          });
          _linkCreationChooserView.Items.Add(importSubmenu);
          _linkCreationChooserView.Items.Add(new MenuFlyoutSeparator());
          _linkCreationChooserView.Items.Add(new MenuFlyoutItem
          {
            Text = _linkCreationChooserViewModel.CancelLabel,
            Command = _linkCreationChooserViewModel.CancelCmd
          });
        }

        // The handler reads the field when it fires rather than a captured copy, so it cancels
        // whichever chooser is current at that moment, and it runs on every close of this flyout.
        _linkCreationChooserView.Closed += (sender, o) => { _linkCreationChooserViewModel?.CancelCmd?.Execute(null); };

        // show the page command chooser
        _linkCreationChooserView.ShowAt(EditLinkButton);
      }
    }

    /// <summary>
    /// Holds the open import-source menu so a later value or Dispose can hide it.
    /// </summary>
    private MenuFlyout? _importPackageSourceChooserView;
    private ImportPagesSourceChooserViewModel? _importPagesSourceChooserViewModel;
    public ImportPagesSourceChooserViewModel? ImportPagesSourceChooserViewModel
    {
      get => _importPagesSourceChooserViewModel;
      set
      {
        if (_importPagesSourceChooserViewModel == value)
          return;

        // hide the view
        _importPackageSourceChooserView?.Hide();
        _importPackageSourceChooserView = null;

        _importPagesSourceChooserViewModel = value;

        // It is possible that file chooser is hidden by setting to null.
        if (_importPagesSourceChooserViewModel is null)
          return;

        _importPackageSourceChooserView = new MenuFlyout();
        // Unlike the link menu, Items is used without a null check.
        _importPackageSourceChooserView.Items.Add(new MenuFlyoutItem
        {
          Text = _importPagesSourceChooserViewModel.MyTobiiPeltemexLabel,
          Command = _importPagesSourceChooserViewModel.MyTobiiPeltemexCommand
        });
        _importPackageSourceChooserView.Items.Add(new MenuFlyoutItem
        {
          Text = _importPagesSourceChooserViewModel.LocalLabel,
          Command = _importPagesSourceChooserViewModel.LocalCommand
        });
        _importPackageSourceChooserView.Items.Add(new MenuFlyoutSeparator());
        _importPackageSourceChooserView.Items.Add(new MenuFlyoutItem
        {
          Text = _importPagesSourceChooserViewModel.CancelLabel,
          Command = _importPagesSourceChooserViewModel.CancelCmd
        });

        // Same pattern as the link menu: every close runs the cancel command of the chooser
        // current at that time.
        _importPackageSourceChooserView.Closed +=
          (sender, o) => { _importPagesSourceChooserViewModel?.CancelCmd?.Execute(null); };

        // show the page command chooser
        _importPackageSourceChooserView.ShowAt(ImportAndLinkToPageButton);
      }
    }

    #endregion

    protected override void InitializeBindings()
    {
      // Disposing the old context first keeps repeated calls from leaving two contexts writing
      // into this view.
      _bindingContext?.Dispose();
      _bindingContext = null;
      _bindingContext = new SimpleOneWayBindingContext<LinkParametersView, LinkParametersViewModel>(this,
        ViewModel, BindingDescription, true);
    }

    /// <summary>
    /// Cleanup runs only for explicit disposal; with disposing false it goes straight to the base.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Flyouts are hidden before their references are dropped so no menu stays open over a
        // disposed view.
        _linkCreationChooserView?.Hide();
        _linkCreationChooserView = null;

        _importPackageSourceChooserView?.Hide();
        _importPackageSourceChooserView = null;

        // Of the two chooser view models, only the import one is handed to DisposeIfDisposable,
        // which disposes it only if it implements IDisposable.
        _importPagesSourceChooserViewModel?.DisposeIfDisposable();
        _importPagesSourceChooserViewModel = null;

        _bindingContext?.Dispose();
        _bindingContext = null;
      }

      // The base call comes after this class's own cleanup.
      base.Dispose(disposing);
    }
  }
}
