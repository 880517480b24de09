/*
 * Shows a set of grid items as child views on one canvas and keeps a dictionary from each item to
 * the wrapper around its created view. A one-way binding pushes the view model's GridItems into
 * the GridItems property. That property removes the views of the old collection, builds views for
 * the new one and subscribes to its change events, so later adds, removes, replaces and resets are
 * mirrored on the canvas. Around every change the view model is first told the page is loading,
 * and told it is visible only after a low-priority dispatcher pass has refreshed each item's
 * accessibility bounds. Zoom requests from item views go to the nearest SnapView ancestor, with
 * the item frame converted into that ancestor's coordinates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.DataStructures;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
/// Generic grid view for showing IGridItem's on a single page.
/// </summary>
public partial class SinglePageGridView : DataContextControl, IAccessZoomHandler, IFrameView
{
    /// <summary>
    /// Holds one wrapper per grid item, so AddGridItem can skip items it already tracks and removal
    /// can find the view to take off the canvas.
    /// </summary>
    private readonly Dictionary<IGridItem, GridItemViewWrapper> _gridItemsDictionary;
    /// <summary>
    /// Attached in the constructor, handed to every item view factory, and sized and clipped
    /// whenever Frame is set.
    /// </summary>
    private readonly ContainerVisual _rootVisual;
    private SnapView _snapView;

	/// <summary>
	/// The only binding is the view model's GridItems flowing one way into this control's GridItems
	/// property.
	/// </summary>
	readonly static SimpleOneWayBindingDescription<SinglePageGridView, SinglePageGridViewModel>
	BindingDescription = new ()
	{
		{ v => v.GridItems, vm => vm.GridItems },
	};

	SimpleOneWayBindingContext<SinglePageGridView, SinglePageGridViewModel> _bindingContext;

    public SinglePageGridView()
    {
        InitializeComponent();
        SizeChanged += OnSizeChanged;
        _gridItemsDictionary = new Dictionary<IGridItem, GridItemViewWrapper>();

        _rootVisual = this.AttachVisual();
        FlowDirection = FlowDirection.LeftToRight;
    }    

	public SinglePageGridViewModel ViewModel
	{
		get => (SinglePageGridViewModel) DataContextHandler.DataContext;
		set => DataContextHandler.DataContext = value;
	}

    /// <summary>
    /// When set, this factory fully replaces CommonGridItemFactory in CreateGridItemView.
    /// </summary>
    public Func<IGridItem, ContainerVisual, IAccessZoomHandler, FrameworkElement> CreateGridItemViewDelegate { get; set; }
    
    public ReadOnlyObservableCollection<IGridItem> GridItems
    {
        get => _gridItemCollection;
        set
        {
            ViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
            // Unsubscribes before removing the old views, so the old collection can no longer add
            // or remove views on this control.
            if (_gridItemCollection != null)
            {
                ((INotifyCollectionChanged) _gridItemCollection).CollectionChanged -= OnGridItemsCollectionChanged;
                RemoveGridItems(_gridItemCollection);
            }

            _gridItemCollection = value;
            if (value != null)
            {
                AddGridItems(_gridItemCollection);
                ((INotifyCollectionChanged) _gridItemCollection).CollectionChanged += OnGridItemsCollectionChanged;
            }

            // The bounds refresh is queued at low priority instead of running inline, and Visible
            // is reported only after that pass has run.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                UpdateChildrenAccessibilityBounds();
                ViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
            });
        }
    }

    /// <summary>
    /// A found ancestor is cached. A null result is not kept, so the tree is searched again on the
    /// next access.
    /// </summary>
    private SnapView SnapView => _snapView ??= this.FindAncestor<SnapView>();

    public bool CanAccessZoom(Visual visual)
    {
        if (SnapView == null) return false;
        var frame = visual.GetFrame();
        // The visual's frame is converted from this control's coordinates into SnapView's before
        // SnapView decides.
        return SnapView.CanAccessZoom(visual, this.ToElementRect(frame, SnapView));
    }

    public void StartZoom(Visual visual, Color? color)
    {
        if (SnapView == null) return;
        // Remembered so that a collection change can cancel a zoom that is still running.
        _currentZoomVisual = visual;
        var frame = visual.GetFrame();
        SnapView.StartAccessZoom(visual, this.ToElementRect(frame, SnapView), color);
    }
    
    public void CancelZoom(Visual visual)
    {
        // A null visual skips the SnapView call, but the stored zoom visual is still cleared.
        if (visual != null) SnapView?.CancelAccessZoom(visual);
        _currentZoomVisual = null;
    }

    private Visual _currentZoomVisual;
    private BritezaRect _frame;

    public BritezaRect Frame
    {
        get => _frame;
        set
        {
            _frame = value;
            this.SetFrame(value);
            _rootVisual.Size = new System.Numerics.Vector2(_frame.Width, _frame.Height);
            // An inset clip with no insets clips to the visual's own size, so content outside the
            // new frame is hidden.
            _rootVisual.Clip = _rootVisual.Compositor.CreateInsetClip();
        }
    }
    
    public override void HandleNewDataContext()
    {
        // The old binding is disposed before the new one is made, so only the current view model
        // feeds GridItems.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new (this, ViewModel, BindingDescription);
    }

    protected override void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        if (disposing)
        {
            SizeChanged -= OnSizeChanged;
            if (_gridItemCollection != null) ((INotifyCollectionChanged) _gridItemCollection).CollectionChanged -= OnGridItemsCollectionChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;

            // Each item view takes the unconventional dispose path if it supports it and is
            // otherwise disposed normally. Its wrapper is disposed after it.
            foreach (var kvp in _gridItemsDictionary)
            {
                if (kvp.Value.View is IUnconventionalDisposable unconventionalDisposable)
                {
                    unconventionalDisposable.MaybeUnconventionalDispose(unconventionalDispose);
                }
                else
                {
                    kvp.Value.View.DisposeIfDisposable();
                }
                kvp.Value.Dispose();
            }
            _gridItemsDictionary.Clear();
        }
        base.Dispose(disposing, unconventionalDispose);
    }
    
    protected virtual FrameworkElement CreateGridItemView(IGridItem gridItem)
    {
        // The factory call receives CreateGridItemViewDelegate, which is always null on this
        // branch.
        return CreateGridItemViewDelegate != null 
            ? CreateGridItemViewDelegate(gridItem, _rootVisual, this) 
            : CommonGridItemFactory.FactoryGridItemView(gridItem, _rootVisual, this, CreateGridItemViewDelegate);
    }
    
    protected virtual void OnGridItemViewRemoved(IGridItem gridItem, FrameworkElement view)
    {
        view.DisposeIfDisposable();
    }

    protected virtual void UpdateChildrenAccessibilityBounds()
    {
        foreach (var kvp in _gridItemsDictionary)
        {
            UpdateAccessibilityBounds(kvp.Value);
        }
    }

    private void UpdateAccessibilityBounds(GridItemViewWrapper gridItemWrapper)
    {
        if (gridItemWrapper.GridItem is AccessibilitySelectableViewModel accessibilitySelectable)
        {
            // Only items that are AccessibilitySelectableViewModel get bounds. The value is the
            // view's rectangle in application space, converted to an access rect.
            accessibilitySelectable.AccessibilityBounds = gridItemWrapper.View.ToApplicationRect().ToBritezaAccessRect();
        }
    }
    
    private void RemoveGridItems(IEnumerable<IGridItem> gridItems)
    {
        // The list copy is needed because RemoveGridItem removes dictionary entries. On Reset the
        // argument is the dictionary's own Keys, and enumerating it directly while removing would
        // throw.
        foreach (var gridItem in gridItems.ToList())
        {
            RemoveGridItem(gridItem);
        }
    }

    private void RemoveGridItem(IGridItem gridItem)
    {
        if (_gridItemsDictionary.TryGetValue(gridItem, out var gridItemViewWrapper))
        {
            RootCanvas.Children.Remove(gridItemViewWrapper.View);
            OnGridItemViewRemoved(gridItem, gridItemViewWrapper.View);
            gridItemViewWrapper.Dispose();
            _gridItemsDictionary.Remove(gridItem);
        }
    }

    private void AddGridItems(IEnumerable<IGridItem> gridItems)
    {
        foreach (var gridItem in gridItems)
        {
            AddGridItem(gridItem);
        }
    }
    
    private void AddGridItem(IGridItem gridItem)
    {
        // An item that is already tracked is ignored. If the factory returns null, the item gets
        // no view and is not tracked.
        if (_gridItemsDictionary.ContainsKey(gridItem)) return;
        var view = CreateGridItemView(gridItem);
        if (view == null) return;
        var wrapper = new GridItemViewWrapper(gridItem, view);
        _gridItemsDictionary[gridItem] = wrapper;
        RootCanvas.Children.Add(view);
        
        UpdateAccessibilityBounds(wrapper);
    }

    private void OnGridItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
        // Any zoom in progress is cancelled first, because its visual may belong to an item that
        // is about to be removed.
        CancelZoom(_currentZoomVisual);
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    var gridItem = (IGridItem) e.NewItems[i];
                    AddGridItem(gridItem);
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                for (var i = 0; i < e.OldItems.Count; i++)
                {
                    var gridItem = (IGridItem) e.OldItems[i];
                    RemoveGridItem(gridItem);
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset removes every tracked view and adds none back from the collection.
                RemoveGridItems(_gridItemsDictionary.Keys);
                break;
            case NotifyCollectionChangedAction.Replace:
                // Replace removes the old views before adding the new ones, so an item that is
                // both removed and re-added gets a fresh view.
                RemoveGridItems(e.OldItems.Cast<IGridItem>());
                AddGridItems(e.NewItems.Cast<IGridItem>());
                break;
        }

        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            UpdateChildrenAccessibilityBounds();
            ViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
        });
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Resizing moves the children on screen, so their bounds are recomputed right away rather
        // than through the dispatcher.
        UpdateChildrenAccessibilityBounds();
    }

    /// <summary>
    /// Null until the binding first sets GridItems. Both the setter and Dispose check it before
    /// touching the collection events.
    /// </summary>
    private ReadOnlyObservableCollection<IGridItem> _gridItemCollection;
}
