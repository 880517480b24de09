/*
 * Draws a scan-group editing overlay over a page using composition visuals and forwards
 * primary-pointer input to its view model. One container, set as the element's child visual,
 * stacks three shape visuals: group indicators at the bottom, translucent rectangles for the
 * current group's grid positions above them, and a ring that follows the pointer on top. The view
 * model decides what to do with a press, move or release, whether to select a group, start one,
 * add a position or end it. This view only redraws. Static one-way bindings push the view model's
 * CurrentGroup into CurrentGroup and that group's Color into CurrentGroupColor, and both setters
 * rebuild visuals.
 */
using System;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Windows.Foundation;
using Windows.UI;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor;

public sealed class ScanGroupEditorPageOverlayView : Grid, IDisposable, IDataContextHandlerOwner
{
	/// <summary>
	/// Maps ScanGroup.Color onto CurrentGroupColor; built once in the static constructor and shared
	/// by all instances.
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<ScanGroupEditorPageOverlayView, ScanGroup>
		CurrentScanGroupBindingDescription;


	/// <summary>
	/// Maps the view model's CurrentGroup onto this view's CurrentGroup, so selection changes in
	/// the view model reach the setter below.
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<ScanGroupEditorPageOverlayView,
		ScanGroupEditorPageOverlayViewModel> ViewModelBindingDescription;


	private readonly ICompositionFactory _composition;

	private readonly ContainerVisual _rootVisual;

	/// <summary>
	/// Delays clearing the pointer ring after the pointer leaves the element.
	/// </summary>
	private UITimer _clearInputShapeTimer;

	private ScanGroup _currentGroup;

	private BritezaColor _currentGroupColor;

	private SimpleOneWayBindingContext<ScanGroupEditorPageOverlayView, ScanGroup> _currentScanGroupBinding;


	/// <summary>
	/// Each shape's Comment holds its GridPosition's string form, which RemoveOverlay and
	/// ClearSelectedOverlays use as the lookup key.
	/// </summary>
	private ShapeVisual _groupSelectedOverlayShapeVisual;

	private ShapeVisual _groupShapeVisual;

	/// <summary>
	/// The ring currently shown; replaced on every distinct move and disposed in EndDrawing.
	/// </summary>
	private CompositionSpriteShape _inputShape;

	private ShapeVisual _inputVisual;

	/// <summary>
	/// Cleared on exit and set by any later move; the exit timer reads it to keep the ring if the
	/// pointer came back.
	/// </summary>
	private bool _pointerMoved;

	/// <summary>
	/// True from a primary press made while a group is current until drawing ends; release, move,
	/// exit and cancel ignore the pointer otherwise.
	/// </summary>
	private bool _pointerPressed;


	/// <summary>
	/// Last handled position; a move reporting the same point is skipped.
	/// </summary>
	private Point _prevPointerMovePoint;


	private SimpleOneWayBindingContext<ScanGroupEditorPageOverlayView, ScanGroupEditorPageOverlayViewModel>
		_viewModelBindingContext;

	public ScanGroupEditorPageOverlayView(ScanGroupEditorPageOverlayViewModel viewModel,
		ICompositionFactory composition)
	{
		Background = new SolidColorBrush(ScanGroupEditorColors.PageOverlayColor.ToWColor());
		PointerPressed += OnPointerPressed;
		PointerReleased += OnPointerReleased;
		PointerMoved += OnPointerMoved;
		PointerExited += OnPointerExited;
		PointerCanceled += OnPointerCanceled;
		SizeChanged += OnSizeChanged;
		var elementVisual = ElementCompositionPreview.GetElementVisual(this);
		_rootVisual = elementVisual.Compositor.CreateContainerVisual();
		ElementCompositionPreview.SetElementChildVisual(this, _rootVisual);
		_composition = composition;

		// Insertion order with InsertAtTop fixes the stacking: group indicators lowest, then
		// selected overlays, then the input ring on top.
		_groupShapeVisual = _composition.Compositor.CreateShapeVisual();
		_rootVisual.Children.InsertAtTop(_groupShapeVisual);

		_groupSelectedOverlayShapeVisual = _composition.Compositor.CreateShapeVisual();
		_rootVisual.Children.InsertAtTop(_groupSelectedOverlayShapeVisual);

		_inputVisual = _composition.Compositor.CreateShapeVisual();
		_rootVisual.Children.InsertAtTop(_inputVisual);

		var mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
		_clearInputShapeTimer = new UITimer(mainThreadDispatcher);

		DataContextHandler = new DataContextHandler(this, viewModel);

		// Lets the view model drive a press or release with its own point, bypassing pointer
		// events. ViewModel casts DataContext, so these lines rely on it holding the view model by
		// now.
		ViewModel.OnPointerPressedHelper = OnPointerPressedHelper;
		ViewModel.OnPointerReleasedHelper = OnPointerReleasedHelper;
	}

	public ScanGroupEditorPageOverlayViewModel ViewModel => (ScanGroupEditorPageOverlayViewModel)DataContext;

	public ScanGroup CurrentGroup
	{
		get => _currentGroup;
		// Unhooks the old group's collection handler and color binding, clears its overlays and
		// redraws the indicators, then hooks the new group and draws its overlays. Assigning null
		// leaves the overlay layer empty.
		set
		{
			if (_currentGroup != null)
			{
				_currentGroup.GridPositions.CollectionChanged -= OnCurrentGroupGridPositionsChanged;
				_currentScanGroupBinding?.Dispose();
				_currentScanGroupBinding = null;

				ClearSelectedOverlays();
				RenderScanGroups();
			}

			_currentGroup = value;

			if (_currentGroup == null) return;

			_currentGroup.GridPositions.CollectionChanged += OnCurrentGroupGridPositionsChanged;
			_currentScanGroupBinding = new SimpleOneWayBindingContext<ScanGroupEditorPageOverlayView, ScanGroup>(this,
				_currentGroup,
				CurrentScanGroupBindingDescription, true);

			InitializeSelectedOverlays();
		}
	}

	public BritezaColor CurrentGroupColor
	{
		get => _currentGroupColor;
		// Drawing reads CurrentGroup.Color, not this field; the setter serves as a trigger that
		// clears both layers and redraws them.
		set
		{
			_currentGroupColor = value;
			ClearAll();
			InitializeVisuals();
		}
	}

	public DataContextHandler DataContextHandler { get; }

	public void HandleNewDataContext()
	{
		// Disposes the old binding first so updates from a previous view model stop before the new
		// one is bound.
		_viewModelBindingContext?.Dispose();
		_viewModelBindingContext = null;

		_viewModelBindingContext = new SimpleOneWayBindingContext<ScanGroupEditorPageOverlayView,
			ScanGroupEditorPageOverlayViewModel>(this, ViewModel,
			ViewModelBindingDescription, true);
	}

	#region Disposable

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		// Handlers and bindings are detached before visuals go, and overlays are cleared while
		// their shape visual still exists.
		if (!disposing) return;

		_viewModelBindingContext?.Dispose();
		_viewModelBindingContext = null;

		PointerPressed -= OnPointerPressed;
		PointerReleased -= OnPointerReleased;
		PointerMoved -= OnPointerMoved;
		PointerExited -= OnPointerExited;
		PointerCanceled -= OnPointerCanceled;
		SizeChanged -= OnSizeChanged;
		if (_currentGroup != null) _currentGroup.GridPositions.CollectionChanged -= OnCurrentGroupGridPositionsChanged;

		_currentScanGroupBinding?.Dispose();
		_currentScanGroupBinding = null;

		ClearSelectedOverlays();

		_rootVisual.Children.Remove(_inputVisual);
		_inputVisual?.Dispose();
		_inputVisual = null;

		_rootVisual.Children.Remove(_groupSelectedOverlayShapeVisual);
		_groupSelectedOverlayShapeVisual?.Dispose();
		_groupSelectedOverlayShapeVisual = null;

		_rootVisual.Children.Remove(_groupShapeVisual);
		_groupShapeVisual?.Dispose();
		_groupShapeVisual = null;

		_clearInputShapeTimer?.Dispose();
		_clearInputShapeTimer = null;

		DataContextHandler?.Dispose();
	}

	#endregion

	private void OnCurrentGroupGridPositionsChanged(object sender,
		System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		// Add and Remove touch only the changed overlays, then redraw indicators. Reset and every
		// other action, such as Replace or Move, rebuild both layers.
		switch (e.Action)
		{
			case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				foreach (GridPosition gridPosition in e.NewItems) AddSelectedOverlay(gridPosition, CurrentGroup.Color);

				RenderScanGroups();
				break;
			case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
				foreach (GridPosition gridPosition in e.OldItems) RemoveOverlay(gridPosition);

				RenderScanGroups();
				break;
			case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
			default:
				InitializeVisuals();

				break;
		}
	}

	private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
	{
		if (!IsPrimaryPointer(e)) return;
		_pointerPressed = true;
		var point = e.GetCurrentPoint(this);
		var pt = new BritezaPoint((float)point.Position.X, (float)point.Position.Y);
		OnPointerPressedHelper(pt);
		e.Handled = true;
	}

	private void OnPointerPressedHelper(BritezaPoint britezaPt)
	{
		// With no current group a press only tries to select one, and _pointerPressed is reset so
		// the rest of the gesture is ignored.
		if (CurrentGroup == null)
		{
			ViewModel.MaybeSelectGroupAtPoint(britezaPt);
			_pointerPressed = false;
			return;
		}

		ViewModel.MaybeStartScanGroupAtPoint(britezaPt);

		_inputVisual.Shapes.Clear();
		CreateInputShape(britezaPt);
		_inputVisual.Shapes.Add(_inputShape);
	}

	private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
	{
		// A release without a tracked press does nothing, and the event is left unhandled.
		if (!_pointerPressed || !IsPrimaryPointer(e)) return;
		OnPointerReleasedHelper();
		e.Handled = true;
	}

	private void OnPointerReleasedHelper()
	{
		EndDrawing();
		ViewModel.EndScanGroup();
	}

	private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
	{
		if (!_pointerPressed || !IsPrimaryPointer(e)) return;
		// A move with nothing in contact, such as a mouse whose button came up elsewhere, clears
		// the ring without ending the scan group.
		if (!e.Pointer.IsInContact)
		{
			EndDrawing();
			return;
		}

		var pt1 = e.GetCurrentPoint(this).Position;
		if (pt1 != _prevPointerMovePoint)
		{
			var point = e.GetCurrentPoint(this);
			var pt = new BritezaPoint((float)point.Position.X, (float)point.Position.Y);
			ViewModel.MaybeAddToScanGroupAtPoint(pt);

			_prevPointerMovePoint = pt1;

			// The ring is rebuilt at the new centre rather than moved.
			_inputVisual.Shapes.Remove(_inputShape);
			CreateInputShape(pt);
			_inputVisual.Shapes.Add(_inputShape);
			_pointerMoved = true;
		}

		e.Handled = true;
	}

	private void OnPointerExited(object sender, PointerRoutedEventArgs e)
	{
		if (!_pointerPressed || !IsPrimaryPointer(e)) return;
		// Reduces to "in contact, or a mouse". An uncontacted touch or pen exit only marks the
		// event handled. The group ends at once, but the ring stays until the 1500 timer fires.
		// _pointerPressed stays true, so moves after re-entering keep adding points and set
		// _pointerMoved, which stops the timer from clearing the ring.
		if (e.Pointer.IsInContact ||
			!e.Pointer.IsInContact && e.Pointer.PointerDeviceType == PointerDeviceType.Mouse)
		{
			_pointerMoved = false;
			_clearInputShapeTimer.Start(1500, () =>
			{
				if (!_pointerMoved) EndDrawing();
			});

			ViewModel.EndScanGroup();
		}

		e.Handled = true;
	}

	private void OnPointerCanceled(object sender, PointerRoutedEventArgs e)
	{
		if (!_pointerPressed || !IsPrimaryPointer(e)) return;
		EndDrawing();
		ViewModel.EndScanGroup();
		e.Handled = true;
	}

	private bool IsPrimaryPointer(PointerRoutedEventArgs e)
	{
		return e.GetCurrentPoint(this).Properties.IsPrimary;
	}

	private void EndDrawing()
	{
		// Makes the stroke transparent before clearing and disposing; works when no ring exists.
		_pointerPressed = false;
		if (_inputShape != null)
			_inputShape.StrokeBrush = _composition.Compositor.CreateColorBrush(Microsoft.UI.Colors.Transparent);
		_inputVisual.Shapes.Clear();
		_inputShape?.Dispose();
		_inputShape = null;
	}

	private void CreateInputShape(BritezaPoint centerPoint)
	{
		// Radius 35 gives a 70-unit ring around the point, stroked 3 wide in the current group's
		// color, so CurrentGroup must be non-null here.
		var ellipseGeometry = _composition.Compositor.CreateEllipseGeometry();
		ellipseGeometry.Center = new System.Numerics.Vector2(centerPoint.X, centerPoint.Y);
		ellipseGeometry.Radius = new System.Numerics.Vector2(35, 35);

		_inputShape = _composition.Compositor.CreateSpriteShape(ellipseGeometry);
		_inputShape.StrokeBrush = _composition.Compositor.CreateColorBrush(CurrentGroup.Color.ToWColor());
		_inputShape.StrokeThickness = 3;
	}

	private void InitializeVisuals()
	{
		RenderScanGroups();
		InitializeSelectedOverlays();
	}

	private void InitializeSelectedOverlays()
	{
		// Always clears first, so calling it twice never duplicates overlays.
		ClearSelectedOverlays();

		if (CurrentGroup == null) return;
		foreach (var gridPosition in CurrentGroup.GridPositions) AddSelectedOverlay(gridPosition, CurrentGroup.Color);
	}

	private void ClearAll()
	{
		ClearGroupVisuals();
		ClearSelectedOverlays();
	}

	private void ClearGroupVisuals()
	{
		_groupShapeVisual.Shapes.Clear();
	}

	private void ClearSelectedOverlays()
	{
		// Rebuilds each key from the shape's Comment and snapshots with ToList, since
		// RemoveOverlay changes the Shapes collection being read.
		foreach (var gridPosition in _groupSelectedOverlayShapeVisual.Shapes
			.Select(overlayShape => new GridPosition(overlayShape.Comment))
			.ToList())
			RemoveOverlay(gridPosition);
	}

	private void AddSelectedOverlay(GridPosition gridPosition, BritezaColor color)
	{
		// Bounds come from the view model, scaled by the element's current ActualHeight, so
		// overlays drawn before a resize are stale.
		var bounds = ViewModel.SelectedOverlayBoundsForGridPosition(gridPosition, (float)ActualHeight);

		var rectGeometry = _composition.Compositor.CreateRectangleGeometry();
		rectGeometry.Size = new System.Numerics.Vector2(bounds.Width, bounds.Height);
		rectGeometry.Offset = new System.Numerics.Vector2(bounds.Left, bounds.Top);

		var shape = _composition.Compositor.CreateSpriteShape(rectGeometry);
		// Alpha 125 of 255 makes the fill roughly half transparent over the group's RGB.
		shape.FillBrush = _composition.Compositor.CreateColorBrush(Color.FromArgb(125, (byte)color.R, (byte)color.G, (byte)color.B));
		shape.Comment = gridPosition.ToString();
		_groupSelectedOverlayShapeVisual.Shapes.Add(shape);
	}

	private void RemoveOverlay(GridPosition gridPosition)
	{
		// Finds the first shape whose Comment matches; if none matches nothing happens, and any
		// later duplicates stay.
		CompositionSpriteShape spriteShape = null;
		var index = 0;
		foreach (var shape in _groupSelectedOverlayShapeVisual.Shapes)
		{
			if (shape.Comment == gridPosition.ToString())
			{
				spriteShape = shape as CompositionSpriteShape;
				break;
			}

			index++;
		}

		if (spriteShape == null) return;

		var shape1 = _groupSelectedOverlayShapeVisual.Shapes[index];

		shape1.Scale = new System.Numerics.Vector2(0f, 0f);
		_groupSelectedOverlayShapeVisual.Shapes.RemoveAt(index);
		shape1.Dispose();
	}

	private void RenderScanGroups()
	{
		// Clears and redraws every group's indicators, using the view model's grid dimension and
		// the element's actual size.
		_groupShapeVisual.Shapes.Clear();

		ScanGroupVisualizationHelper.RenderScanGroups(ViewModel.ScanGroups,
			(bounds, color) =>
			{
				ScanGroupVisualizationViewHelper.RenderBackground(_groupShapeVisual, _composition.Compositor, bounds,
					color);
			},
			(lineList, lineWidth) =>
			{
				ScanGroupVisualizationViewHelper.RenderLines(_groupShapeVisual, _composition.Compositor, lineList,
					lineWidth);
			}, ViewModel.SnapLayout.GridPageGridDimension, new BritezaSize((float)ActualWidth, (float)ActualHeight), 1,
			ScanGroupVisualizationType.Indicator, true);
	}

	private void OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		// All three visuals are sized to the new size, then both layers are rebuilt because their
		// geometry depends on the size.
		var size = new System.Numerics.Vector2((float)e.NewSize.Width, (float)e.NewSize.Height);
		_groupShapeVisual.Size = size;
		_groupSelectedOverlayShapeVisual.Size = size;
		_inputVisual.Size = size;

		ClearAll();
		InitializeVisuals();
	}

	static ScanGroupEditorPageOverlayView()
	{
		var scanGroupBindingDescription = new SimpleOneWayBindingDescription<ScanGroupEditorPageOverlayView, ScanGroup>();
		scanGroupBindingDescription.Add(v => v.CurrentGroupColor, m => m.Color);
		CurrentScanGroupBindingDescription = scanGroupBindingDescription;

		var viewModelBindingDescription =
			new SimpleOneWayBindingDescription<ScanGroupEditorPageOverlayView, ScanGroupEditorPageOverlayViewModel>();
		viewModelBindingDescription.Add(v => v.CurrentGroup, vm => vm.CurrentGroup);
		ViewModelBindingDescription = viewModelBindingDescription;
	}
}
