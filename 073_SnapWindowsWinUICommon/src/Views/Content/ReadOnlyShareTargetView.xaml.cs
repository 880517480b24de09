/*
 * Hosts one read-only button inside a share-target view, as a GridAlignedButtonView placed on
 * RootCanvas. The constructor attaches a composition root visual, keeps the zoom handler and sets
 * the view model. HandleNewDataContext rebuilds a one-way binding from the view model's
 * ReadOnlyButtonViewModel to the property of the same name here. That property's setter tears down
 * any existing button view before it creates a replacement. Dispose releases the binding and the
 * button view.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class ReadOnlyShareTargetView : DataContextControl, IFrameView
{
	/// <summary>
	/// Its single entry pairs this view's ReadOnlyButtonViewModel with the view model's property of
	/// the same name, and HandleNewDataContext uses it to build the binding context.
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<ReadOnlyShareTargetView, ReadOnlyShareTargetViewModel> BindingDescription = new SimpleOneWayBindingDescription<ReadOnlyShareTargetView, ReadOnlyShareTargetViewModel>
	{
		{ (ReadOnlyShareTargetView v) => v.ReadOnlyButtonViewModel, (ReadOnlyShareTargetViewModel vm) => vm.ReadOnlyButtonViewModel }
	};

	private readonly Access.IAccessZoomHandler _accessZoomHandler;

	private readonly Microsoft.UI.Composition.ContainerVisual _rootVisual;

	private SimpleOneWayBindingContext<ReadOnlyShareTargetView, ReadOnlyShareTargetViewModel> _bindingContext;

	private GridItemViewWrapper _buttonViewWrapper;

	private BritezaRect _frame;

	public ReadOnlyShareTargetViewModel ViewModel => (ReadOnlyShareTargetViewModel)base.DataContextHandler.DataContext;

	public GridAlignedButtonViewModel ReadOnlyButtonViewModel
	{
		get
		{
			// Returns null when there is no wrapper, or when the wrapped view is not a
			// GridAlignedButtonView.
			return (_buttonViewWrapper?.View as GridAlignedButtonView)?.ViewModel;
		}
		set
		{
			// The old button is removed from the canvas and both the view and its wrapper are
			// disposed first, so at most one button is ever on RootCanvas; a null value leaves
			// none.
			if (_buttonViewWrapper != null)
			{
				RootCanvas.Children.Remove(_buttonViewWrapper.View);
				_buttonViewWrapper.View.DisposeIfDisposable();
				_buttonViewWrapper.Dispose();
				_buttonViewWrapper = null;
			}
			if (value != null)
			{
				// The new button view needs the root visual and zoom handler captured in the
				// constructor.
				GridAlignedButtonView gridAlignedButtonView = new GridAlignedButtonView(value, _rootVisual, _accessZoomHandler);
				_buttonViewWrapper = new GridItemViewWrapper(value, gridAlignedButtonView);
				RootCanvas.Children.Add(gridAlignedButtonView);
			}
		}
	}

	public BritezaRect Frame
	{
		get
		{
			return _frame;
		}
		set
		{
			_frame = value;
			this.SetFrame(_frame);
		}
	}

	public ReadOnlyShareTargetView(ReadOnlyShareTargetViewModel viewModel, Access.IAccessZoomHandler accessZoomHandler)
	{
		InitializeComponent();
		_rootVisual = VisualExtensions.AttachVisual(this);
		_accessZoomHandler = accessZoomHandler;
		// Set last, after _rootVisual and _accessZoomHandler are assigned, because the
		// ReadOnlyButtonViewModel setter uses both.
		base.DataContextHandler.DataContext = viewModel;
	}

	public override void HandleNewDataContext()
	{
		base.HandleNewDataContext();
		// The earlier binding is disposed before a new one is built, and no binding remains when
		// the data context becomes null.
		_bindingContext?.Dispose();
		_bindingContext = null;
		if (ViewModel != null)
		{
			_bindingContext = new SimpleOneWayBindingContext<ReadOnlyShareTargetView, ReadOnlyShareTargetViewModel>(this, ViewModel, BindingDescription);
		}
	}

	protected override void Dispose(bool disposing, bool unconventionalDispose = false)
	{
		if (disposing)
		{
			_bindingContext?.Dispose();
			_bindingContext = null;
			if (_buttonViewWrapper != null)
			{
				// The unconventionalDispose flag is passed on only to views that implement
				// IUnconventionalDisposable; any other view gets an ordinary dispose.
				if (_buttonViewWrapper.View is IUnconventionalDisposable unconventionalDisposable)
				{
					unconventionalDisposable.MaybeUnconventionalDispose(unconventionalDispose);
				}
				else
				{
					_buttonViewWrapper.View.DisposeIfDisposable();
				}
				_buttonViewWrapper.Dispose();
				_buttonViewWrapper = null;
			}
		}
		// Runs whether or not disposing is true.
		base.Dispose(disposing, unconventionalDispose);
	}
}
