/*
 * Shows the view model's devices in a paged list and keeps each device button's accessibility
 * bounds in step with where it sits on screen. The view model asks for scrolling through events,
 * and the view answers by moving the list's inner scroll viewer one fixed page at a time. Bounds
 * are recomputed when a scroll settles and on the first layout pass after the device collection
 * changes. The same pass sets whether the scroll-up and scroll-down buttons show.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Content;
namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class AccessItDevicePickerView : AccessibleSnapDialog
{
    /// <summary>
    /// Distance of one scroll step, also taken as the visible list height when deciding whether
    /// more content lies below.
    /// </summary>
    private const double ListViewPageHeight = 252.0;

    /// <summary>
    /// Set by collection changes and cleared by the next layout pass, so bounds are recomputed
    /// once, after the list has laid out the changed items.
    /// </summary>
    private bool _deviceCollectionChangedSinceLastLayoutUpdate;
    private ScrollViewer? _deviceListScrollViewer;

    public AccessItDevicePickerView(AccessItDevicePickerViewModel viewModel) : base("SnapAccessibleContentDialogStyle")
    {
        this.InitializeComponent();
        DeviceListView.LayoutUpdated += OnDeviceListViewLayoutUpdated;

        DataContextHandler.DataContext = viewModel;
    }

    public AccessItDevicePickerViewModel ViewModel => (AccessItDevicePickerViewModel)DataContext;

    private ScrollViewer? DeviceListScrollViewer
    {
        get
        {
            if (_deviceListScrollViewer != null)
            {
                return _deviceListScrollViewer;
            }

            // The scroll viewer is searched for inside the list's visual tree; a null result is
            // not cached, so later calls search again. ViewChanged is attached only when the
            // viewer is first found.
            _deviceListScrollViewer = DeviceListView.FindChild<ScrollViewer>();
            if (_deviceListScrollViewer != null)
            {
                _deviceListScrollViewer.ViewChanged += OnScrollViewChanged;
            }

            return _deviceListScrollViewer;
        }
    }

    private bool CanScrollUp => DeviceListScrollViewer?.VerticalOffset > 0;

    /// <summary>
    /// Example: at offset 300 with extent 600, 300 + 252 = 552 &lt; 600, so down is allowed; at
    /// offset 348 the sum equals 600 and it is not.
    /// </summary>
    private bool CanScrollDown => DeviceListScrollViewer != null && DeviceListScrollViewer.VerticalOffset + ListViewPageHeight < DeviceListScrollViewer.ExtentHeight;

    protected override void InitializeBindings()
    {
        base.InitializeBindings();

        // These subscriptions are removed again in Dispose.
        ViewModel.ScrollUpRequested += OnScrollUpRequested;
        ViewModel.ScrollDownRequested += OnScrollDownRequested;
        ViewModel.Devices.CollectionChanged += OnDeviceCollectionChanged;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DeviceListView.LayoutUpdated -= OnDeviceListViewLayoutUpdated;
            if (ViewModel != null)
            {
                ViewModel.ScrollUpRequested -= OnScrollUpRequested;
                ViewModel.ScrollDownRequested -= OnScrollDownRequested;
                ViewModel.Devices.CollectionChanged -= OnDeviceCollectionChanged;
            }

            if (DeviceListScrollViewer != null)
            {
                DeviceListScrollViewer.ViewChanged -= OnScrollViewChanged;
            }
        }

        base.Dispose(disposing);
    }

    protected override void NotifyPageUiStateChangeBegin()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
    }

    protected override void NotifyPageUiStateChangeEnd()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
    }

    protected override void OnUpdateAccessibilityBounds()
    {
        base.OnUpdateAccessibilityBounds();

        if (DeviceListScrollViewer == null || ViewModel == null)
        {
            return;
        }

        // Items without a realized container or button are skipped and keep their previous bounds.
        foreach (var deviceInfo in DeviceListView.Items.Cast<AccessItDeviceInfo>())
        {
            var listViewItem = DeviceListView.ContainerFromItem(deviceInfo) as FrameworkElement;
            // ReSharper disable once InvertIf
            if (listViewItem?.FindChild<AccessibleButton>() is { } listViewItemButton)
            {
                var rectRelativeToListView = listViewItemButton.ToElementRect(DeviceListView);
                // A button stays accessible only if the viewport rectangle contains its rectangle,
                // so partly scrolled-out items are disabled.
                listViewItemButton.ViewModel.DisableAccessibility = !IsOnScreen(rectRelativeToListView);
                deviceInfo.AccessibilityBounds = listViewItemButton.ToApplicationRect().ToBritezaAccessRect();
            }
        }

        // ScrollUp Button
        if (ScrollUpButton != null && ViewModel.ScrollUpButtonData != null)
        {
            ViewModel.ScrollUpButtonData.AccessibilityBounds = ScrollUpButton.ToApplicationRect().ToBritezaAccessRect();
            // The view model flag and the button's visibility come from the same check, so they
            // cannot disagree.
            ViewModel.CanScrollUp = CanScrollUp;
            ScrollUpButton.Visibility = CanScrollUp ? Visibility.Visible : Visibility.Collapsed;
        }

        // ScrollDown Button
        // ReSharper disable once InvertIf
        if (ScrollDownButton != null && ViewModel.ScrollDownButtonData != null)
        {
            ViewModel.ScrollDownButtonData.AccessibilityBounds = ScrollDownButton.ToApplicationRect().ToBritezaAccessRect();
            ViewModel.CanScrollDown = CanScrollDown;
            ScrollDownButton.Visibility = CanScrollDown ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private bool IsOnScreen(BritezaRect buttonRectRelativeToScrollView)
    {
        // The viewport is placed at the origin because the button rectangle is measured relative
        // to the list.
        var scrollViewerRect = new BritezaRect(0f, 0f, (float)DeviceListScrollViewer!.ViewportWidth, (float)DeviceListScrollViewer!.ViewportHeight);
        return scrollViewerRect.Contains(buttonRectRelativeToScrollView);
    }

    private void OnScrollDownRequested(object? sender, EventArgs e)
    {
        if (DeviceListScrollViewer == null)
        {
            return;
        }

        var preferredNewVerticalOffset = DeviceListScrollViewer.VerticalOffset + ListViewPageHeight;
        // Example: offset 200, extent 600 gives a preferred 452 but a maximum of 348, so the view
        // stops at 348; an extent under one page clamps the maximum to 0.
        var maxVerticalOffset = DeviceListScrollViewer.ExtentHeight - ListViewPageHeight;
        if (maxVerticalOffset < 0)
        {
            maxVerticalOffset = 0;
        }

        DeviceListScrollViewer.ChangeView(0, Math.Min(preferredNewVerticalOffset, maxVerticalOffset), null);
    }

    private void OnScrollUpRequested(object? sender, EventArgs e)
    {
        if (DeviceListScrollViewer == null)
        {
            return;
        }

        var preferredNewVerticalOffset = DeviceListScrollViewer.VerticalOffset - ListViewPageHeight;
        // Example: from offset 100 the preferred value is -152, so the view scrolls to 0.
        DeviceListScrollViewer.ChangeView(0, Math.Max(0, preferredNewVerticalOffset), null);
    }

    private void OnScrollViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        // Intermediate views during a scroll animation are ignored; bounds are recomputed only
        // once the view settles.
        if (!e.IsIntermediate)
        {
            UpdateAccessibilityBounds();
        }
    }

    private void OnDeviceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        _deviceCollectionChangedSinceLastLayoutUpdate = true;
    }

    private void OnDeviceListViewLayoutUpdated(object? sender, object e)
    {
        if (_deviceCollectionChangedSinceLastLayoutUpdate)
        {
            _deviceCollectionChangedSinceLastLayoutUpdate = false;
            UpdateAccessibilityBounds();
        }
    }
}
