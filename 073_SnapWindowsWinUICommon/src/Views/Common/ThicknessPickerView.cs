/*
 * A menu flyout of five pen-thickness items, each item running one command of the whiteboard
 * thickness picker view model. A one-way binding copies the view model's DoodleWidth into
 * PenWidth. Closing the flyout closes the view model with an Ok result. Both dispose paths detach
 * the Closed handler and the binding, but only Dispose also disposes and drops the view model.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Whiteboards;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed class ThicknessPickerView : MenuFlyout, IUnconventionalDisposable
{
    public WhiteboardThicknessPickerViewModel ViewModel { get; private set; }

    private static readonly SimpleOneWayBindingDescription<ThicknessPickerView, WhiteboardThicknessPickerViewModel>
        BindingDescription = new()
        {
            { v => v.PenWidth, vm => vm.DoodleWidth },
        };

    public float PenWidth { get; set; }

    public ThicknessPickerView(WhiteboardThicknessPickerViewModel viewModel)
    {
        ViewModel = viewModel;

        Items.Add(new MenuFlyoutItem
        {
            Command = ViewModel.ThickestCommand,
        });

        Items.Add(new MenuFlyoutItem
        {
            Command = ViewModel.ThickCommand,
        });

        Items.Add(new MenuFlyoutItem
        {
            Command = ViewModel.MediumCommand,
        });

        Items.Add(new MenuFlyoutItem
        {
            Command = ViewModel.ThinCommand,
        });

        Items.Add(new MenuFlyoutItem
        {
            Command = ViewModel.ThinnestCommand,
        });


        Closed += OnClosed;

        // Created last, once ViewModel is assigned; PenWidth follows DoodleWidth until this
        // context is disposed.
        _bindingContext = new(this, ViewModel, BindingDescription);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void UnconventionalDispose()
    {
        // Passing true for the second flag keeps ViewModel set and undisposed.
        Dispose(true, true);
    }

    /// <summary>
    /// When disposing is false nothing is released.
    /// </summary>
    private void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        if (!disposing) return;
        Closed -= OnClosed;
        _bindingContext?.Dispose();
        _bindingContext = null;
        if (!unconventionalDispose)
        {
            ViewModel?.DisposeIfDisposable();
            ViewModel = null;
        }
    }

    private void OnClosed(object? sender, object e)
    {
        // The null check covers a Closed event after the view model has been dropped.
        ViewModel?.Close(ModalResult.Ok);
    }

    private SimpleOneWayBindingContext<ThicknessPickerView, WhiteboardThicknessPickerViewModel>? _bindingContext;
}
