/*
 * Drives a page for mouse movement parameters that has two parts: a list whose items open
 * sub-editors, and a direction picker drawn with Composition as a dashed circle with a crosshair,
 * a filled indicator dot and a dashed line from the circle's center to the dot. The view model
 * computes every frame and metric from the container size, and this view turns those numbers into
 * geometry and hit tests. Visuals are built on the first UpdateVisuals call, which needs the
 * composition factory obtained in the container's Loaded handler. Pressing on the circle or dot
 * captures the pointer and turns off list scrolling, and each pressed or moved position is sent to
 * the view model in graph-local coordinates. Releasing the pointer or losing capture turns list
 * scrolling back on.
 */
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Common.Command.AccessIt;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Linq;
using System.Numerics;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt;

public sealed partial class SendMouseMovementParametersView : ParentEditorPage
{
	/// <summary>
	/// Backs ListViewScrollMode, which starts as Auto and is set to Disabled only while a drag on
	/// the direction picker holds pointer capture.
	/// </summary>
	public static readonly DependencyProperty ListViewScrollModeProperty = DependencyPropertyHelper.CreateDependencyProperty<SendMouseMovementParametersView>(nameof(ListViewScrollMode), ScrollMode.Auto, null);

	/// <summary>
	/// Recreated on each InitializeBindings call, so at most one context is alive at a time.
	/// </summary>
	private SimpleOneWayBindingContext<SendMouseMovementParametersView, SendMouseMovementParametersViewModel>? _bindingContext;

	private ICompositionFactory? _composition;

	/// <summary>
	/// Kept so PointerPressed can hit-test the circle outline shape in graph-local coordinates.
	/// </summary>
	private CanvasGeometry? _graphGeometry;

	private GeometricShapeVisual<CompositionPathGeometry>? _graphVisual;

	/// <summary>
	/// Kept so PointerPressed can hit-test the dot in indicator-local coordinates.
	/// </summary>
	private CanvasGeometry? _indicatorGeometry;

	private GeometricPathVisual? _indicatorVisual;

	private GeometricShapeVisual<CompositionLineGeometry>? _lineVisual;

	private ContainerVisual? _rootVisual;

	/// <summary>
	/// Shared by all instances and filled once in the static constructor.
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<SendMouseMovementParametersView, SendMouseMovementParametersViewModel> BindingDescription;

	public SendMouseMovementParametersViewModel ViewModel => (SendMouseMovementParametersViewModel)base.DataContext;

	public ScrollMode ListViewScrollMode
	{
		get
		{
			return (ScrollMode)GetValue(ListViewScrollModeProperty);
		}
		set
		{
			SetValue(ListViewScrollModeProperty, value);
		}
	}

	static SendMouseMovementParametersView()
	{
		BindingDescription = new SimpleOneWayBindingDescription<SendMouseMovementParametersView, SendMouseMovementParametersViewModel>();
		// Pushes the view model's SubEditorViewModel into the view's property of the same name.
		BindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
	}

	public SendMouseMovementParametersView()
	{
		InitializeComponent();
		MainListView.SelectionChanged += MainListView_SelectionChanged;
		MouseDirectionContainer.Loaded += MouseDirectionContainer_Loaded;
		MouseDirectionContainer.PointerPressed += MouseDirectionContainer_PointerPressed;
		MouseDirectionContainer.PointerMoved += MouseDirectionContainer_PointerMoved;
		MouseDirectionContainer.PointerReleased += MouseDirectionContainer_PointerReleased;
		MouseDirectionContainer.PointerCaptureLost += MouseDirectionContainer_PointerCaptureLost;
	}

	protected override void Dispose(bool disposing)
	{
		MainListView.SelectionChanged -= MainListView_SelectionChanged;
		MouseDirectionContainer.Loaded -= MouseDirectionContainer_Loaded;
		// SizeChanged is subscribed only in the Loaded handler, so it is removed here even though
		// the constructor never adds it.
		MouseDirectionContainer.SizeChanged -= MouseDirectionContainer_SizeChanged;
		MouseDirectionContainer.PointerPressed -= MouseDirectionContainer_PointerPressed;
		MouseDirectionContainer.PointerMoved -= MouseDirectionContainer_PointerMoved;
		MouseDirectionContainer.PointerReleased -= MouseDirectionContainer_PointerReleased;
		_bindingContext?.Dispose();
		_bindingContext = null;
		_graphVisual?.Dispose();
		_graphVisual = null;
		_indicatorVisual?.Dispose();
		_indicatorVisual = null;
		_lineVisual?.Dispose();
		_lineVisual = null;
		// The child visual is detached from the element before the root visual is disposed.
		ElementCompositionPreview.SetElementChildVisual(MouseDirectionContainer, null);
		_rootVisual?.Dispose();
		_rootVisual = null;
		base.Dispose(disposing);
	}

	protected override void InitializeBindings()
	{
		// Any earlier context is disposed before a new one is created, so a DataContext change
		// does not leave two bindings feeding this view.
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<SendMouseMovementParametersView, SendMouseMovementParametersViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
	}

	/// <summary>
	/// List items act as buttons: the Tag of the added item names the sub-editor to open.
	/// </summary>
	private void MainListView_SelectionChanged(object sender, SelectionChangedEventArgs args)
	{
		ListViewItem listViewItem = args.AddedItems?.FirstOrDefault() as ListViewItem;
		if (listViewItem != null)
		{
			if (listViewItem.Tag != null)
			{
				ViewModel.ShowSubEditor((SendMouseMovementParametersSubEditor)listViewItem.Tag);
			}
			// Deselecting at once lets the same item be tapped again. The SelectionChanged that
			// follows has no added item, so it does nothing.
			listViewItem.IsSelected = false;
		}
	}

	private void MouseDirectionContainer_Loaded(object sender, RoutedEventArgs e)
	{
		_composition = this.GetComposition();
		// SizeChanged is wired only after the composition factory exists, because UpdateVisuals
		// reads it when it builds visuals.
		MouseDirectionContainer.SizeChanged += MouseDirectionContainer_SizeChanged;
		UpdateVisuals();
	}

	private void MouseDirectionContainer_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		UpdateVisuals();
	}

	private void UpdateVisuals()
	{
		// The visual tree is built only once; later calls only refresh the frames.
		if (_rootVisual == null)
		{
			_rootVisual = MouseDirectionContainer.AttachVisual();
			// The circle outline's geometry is rebuilt in UpdateGraphGeometry whenever this
			// visual's FrameChanged event is raised.
			_graphVisual = new GeometricShapeVisual<CompositionPathGeometry>(_composition.Compositor, (Compositor factory) => factory.CreatePathGeometry());
			_graphVisual.FrameChanged += UpdateGraphGeometry;
			CompositionLineGeometry verticalLineGeometry = _composition.Compositor.CreateLineGeometry();
			CompositionLineGeometry horizontalLineGeometry = _composition.Compositor.CreateLineGeometry();
			CompositionSpriteShape verticalLineShape = _composition.Compositor.CreateSpriteShape(verticalLineGeometry);
			CompositionSpriteShape horizontalLineShape = _composition.Compositor.CreateSpriteShape(horizontalLineGeometry);
			// UpdateGraphGeometry later reads these two shapes by index 1 and 2, which requires
			// exactly one shape to come before them in the collection.
			_graphVisual.Visual.Shapes.Add(verticalLineShape);
			_graphVisual.Visual.Shapes.Add(horizontalLineShape);
			_graphVisual.Shape.StrokeStartCap = CompositionStrokeCap.Square;
			_graphVisual.Shape.StrokeDashCap = CompositionStrokeCap.Square;
			_graphVisual.Shape.StrokeEndCap = CompositionStrokeCap.Square;
			// A dash array of 4 then 8 draws 4-unit dashes with 8-unit gaps, and the square caps
			// extend each dash.
			_graphVisual.Shape.StrokeDashArray.Add(4f);
			_graphVisual.Shape.StrokeDashArray.Add(8f);
			_graphVisual.Shape.StrokeThickness = ViewModel.GraphStrokeW;
			_graphVisual.Shape.StrokeBrush = _composition.Compositor.CreateColorBrush(ViewModel.GraphStrokeColor.ToWColor());
			verticalLineShape.StrokeThickness = ViewModel.GraphStrokeW;
			verticalLineShape.StrokeBrush = _composition.Compositor.CreateColorBrush(ViewModel.GraphStrokeColor.ToWColor());
			horizontalLineShape.StrokeThickness = ViewModel.GraphStrokeW;
			horizontalLineShape.StrokeBrush = _composition.Compositor.CreateColorBrush(ViewModel.GraphStrokeColor.ToWColor());
			_indicatorVisual = new GeometricPathVisual(_composition.Compositor, CreateIndicatorPath);
			_indicatorVisual.Shape.FillBrush = _composition.Compositor.CreateColorBrush(ViewModel.GraphIndicatorColor.ToWColor());
			_lineVisual = new GeometricShapeVisual<CompositionLineGeometry>(_composition.Compositor, (Compositor factory) => factory.CreateLineGeometry());
			_lineVisual.Shape.StrokeStartCap = CompositionStrokeCap.Square;
			_lineVisual.Shape.StrokeDashCap = CompositionStrokeCap.Square;
			_lineVisual.Shape.StrokeEndCap = CompositionStrokeCap.Square;
			_lineVisual.Shape.StrokeDashArray.Add(4f);
			_lineVisual.Shape.StrokeDashArray.Add(8f);
			_lineVisual.Shape.StrokeThickness = ViewModel.GraphStrokeW;
			_lineVisual.Shape.StrokeBrush = _composition.Compositor.CreateColorBrush(ViewModel.GraphStrokeColor.ToWColor());
			_lineVisual.FrameChanged += UpdateLineGeometry;
			// Each InsertAtTop places its visual above the previous ones, so the line is at the
			// bottom, the circle is above it, and the indicator dot is on top.
			_rootVisual.Children.InsertAtTop(_lineVisual.Visual);
			_rootVisual.Children.InsertAtTop(_graphVisual.Visual);
			_rootVisual.Children.InsertAtTop(_indicatorVisual.Visual);
		}
		float width = (float)MouseDirectionContainer.ActualWidth;
		float height = (float)MouseDirectionContainer.ActualHeight;
		// The view model turns the container's actual size into the container, graph and indicator
		// frames that are used below.
		ViewModel.UpdateFrames(width, height);
		_rootVisual.SetFrame(ViewModel.ContainerFrame);
		_graphVisual.Frame = ViewModel.GraphFrame;
		_indicatorVisual.Frame = ViewModel.IndicatorFrame;
		// The line shares the graph frame, so its endpoints are in the same coordinate space as
		// GraphMetrics.
		_lineVisual.Frame = ViewModel.GraphFrame;
	}

	private CompositionPath CreateIndicatorPath()
	{
		// The circle is centered in the indicator's own frame, and its radius is half the larger
		// side. For a 12 by 8 frame this gives center (6, 4) and radius 6.
		float x = ViewModel.IndicatorFrame.Size.Width / 2f;
		float y = ViewModel.IndicatorFrame.Size.Height / 2f;
		float radius = Math.Max(ViewModel.IndicatorFrame.Width, ViewModel.IndicatorFrame.Height) / 2f;
		_indicatorGeometry = CanvasGeometry.CreateCircle(_composition.CanvasDevice, x, y, radius);
		return new CompositionPath(_indicatorGeometry);
	}

	private void UpdateLineGeometry(object sender, EventArgs args)
	{
		UpdateLineGeometry();
	}

	private void UpdateLineGeometry()
	{
		float centerX = ViewModel.GraphMetrics.CenterX;
		float centerY = ViewModel.GraphMetrics.CenterY;
		// The indicator's center is converted to graph coordinates by adding its frame offset to
		// half its size. For example, Left 30 and Width 10 give 35.
		float indicatorCenterX = ViewModel.IndicatorFrame.Left + ViewModel.IndicatorFrame.Width / 2f;
		float indicatorCenterY = ViewModel.IndicatorFrame.Top + ViewModel.IndicatorFrame.Height / 2f;
		// The line is shown only when the indicator's center differs from the graph center on both
		// axes. A center of (50, 50) with the indicator at (50, 80) hides it.
		bool isVisible = centerX != indicatorCenterX && centerY != indicatorCenterY;
		_lineVisual.Visual.IsVisible = isVisible;
		if (isVisible)
		{
			_lineVisual.Geometry.Start = new Vector2(centerX, centerY);
			_lineVisual.Geometry.End = new Vector2(indicatorCenterX, indicatorCenterY);
		}
	}

	private void UpdateGraphGeometry(object sender, EventArgs args)
	{
		// The circle is rebuilt from the current GraphMetrics and stored for later hit tests.
		_graphGeometry = CanvasGeometry.CreateCircle(_composition.CanvasDevice, ViewModel.GraphMetrics.CenterX, ViewModel.GraphMetrics.CenterY, ViewModel.GraphMetrics.Radius);
		_graphVisual.Geometry.Path = new CompositionPath(_graphGeometry);
		// Index 1 is the vertical line and index 2 is the horizontal line, in the order
		// UpdateVisuals added them.
		CompositionSpriteShape verticalLineShape = _graphVisual.Visual.Shapes[1] as CompositionSpriteShape;
		CompositionSpriteShape horizontalLineShape = _graphVisual.Visual.Shapes[2] as CompositionSpriteShape;
		CompositionLineGeometry verticalLineGeometry = verticalLineShape.Geometry as CompositionLineGeometry;
		CompositionLineGeometry horizontalLineGeometry = horizontalLineShape.Geometry as CompositionLineGeometry;
		float centerY = ViewModel.GraphMetrics.CenterY;
		float centerX = ViewModel.GraphMetrics.CenterX;
		float radius = ViewModel.GraphMetrics.Radius;
		// The crosshair spans the full diameter. With center (50, 50) and radius 40, the vertical
		// line runs from (50, 10) to (50, 90) and the horizontal line runs from (10, 50) to (90,
		// 50).
		float top = centerY - radius;
		float left = centerX - radius;
		float right = centerX + radius;
		float bottom = centerY + radius;
		verticalLineGeometry.Start = new Vector2(centerX, top);
		verticalLineGeometry.End = new Vector2(centerX, bottom);
		horizontalLineGeometry.Start = new Vector2(left, centerY);
		horizontalLineGeometry.End = new Vector2(right, centerY);
	}

	private void MouseDirectionContainer_PointerPressed(object sender, PointerRoutedEventArgs args)
	{
		Point position = args.GetCurrentPoint(MouseDirectionContainer).Position;
		float x = (float)position.X;
		float y = (float)position.Y;
		// The pointer position is converted once per frame. With graph Left 20 and Top 10, a press
		// at (70, 60) becomes the graph point (50, 50).
		Vector2 graphPoint = new Vector2(x - _graphVisual.Frame.Left, y - _graphVisual.Frame.Top);
		Vector2 indicatorPoint = new Vector2(x - _indicatorVisual.Frame.Left, y - _indicatorVisual.Frame.Top);
		// A drag starts only when the press lands inside the circle or inside the dot, so presses
		// elsewhere in the container are ignored.
		if (_graphGeometry.FillContainsPoint(graphPoint) || _indicatorGeometry.FillContainsPoint(indicatorPoint))
		{
			// List scrolling is turned off before the pointer is captured, so the drag is not
			// taken over by the scrolling list.
			ListViewScrollMode = ScrollMode.Disabled;
			MouseDirectionContainer.CapturePointer(args.Pointer);
			OnGraphHit(graphPoint.X, graphPoint.Y);
		}
	}

	private void MouseDirectionContainer_PointerMoved(object sender, PointerRoutedEventArgs args)
	{
		// Moves count only while this container holds capture, and they are not hit-tested, so a
		// drag that leaves the circle still updates the direction.
		if (MouseDirectionContainer.PointerCaptures?.Count > 0)
		{
			Point position = args.GetCurrentPoint(MouseDirectionContainer).Position;
			float x = (float)position.X;
			float y = (float)position.Y;
			Vector2 graphPoint = new Vector2(x - _graphVisual.Frame.Left, y - _graphVisual.Frame.Top);
			OnGraphHit(graphPoint.X, graphPoint.Y);
		}
	}

	private void MouseDirectionContainer_PointerReleased(object sender, PointerRoutedEventArgs args)
	{
		// Scrolling is turned back on even if no capture was taken.
		ListViewScrollMode = ScrollMode.Auto;
		if (MouseDirectionContainer.PointerCaptures?.Count > 0)
		{
			MouseDirectionContainer.ReleasePointerCaptures();
		}
	}

	private void MouseDirectionContainer_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
	{
		// This covers drags that end without a release, for example when the system takes the
		// pointer away.
		ListViewScrollMode = ScrollMode.Auto;
	}

	private void OnGraphHit(float x, float y)
	{
		// The view model takes the graph-local point and recomputes IndicatorFrame, and then the
		// dot and the line are moved to match it.
		ViewModel.OnGraphHit(new Briteza.DataStructures.BritezaPoint(x, y));
		_indicatorVisual.Frame = ViewModel.IndicatorFrame;
		UpdateLineGeometry();
	}

}
