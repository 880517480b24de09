/*
 * Dims this view with a translucent black fill that has rounded holes cut around certain controls
 * elsewhere in the window, so those controls stay visible. On each arrange pass, ArrangeOverride
 * finds the SnapView in the parent window and looks up the named edit, macro and quick-add
 * controls. It converts their bounds into this view's coordinates, pads them, mirrors them for
 * right-to-left layouts and stores them in _cutoutRects. It then invalidates the Win2D canvas,
 * whose Draw handler, OnDraw, reads that list to build the fill shape. Dispose unhooks that
 * handler.
 */
using System;
using System.Numerics;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.UI.Popups;
using Briteza.DataStructures;
using Snap.Core.ViewModels.VocabPlanner;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation.Collections;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner
{
  public sealed partial class VocabPlannerInfoOverlayView : IDataContextHandlerOwner, IDisposable
  {
    #region Constructors

    public VocabPlannerInfoOverlayView(VocabPlannerInfoOverlayViewModel viewModel)
    {
      InitializeComponent();
      DataContextHandler = new DataContextHandler(this, viewModel);
      // The handler is removed again in Dispose; it draws whatever ArrangeOverride last put in
      // _cutoutRects.
      BackgroundCanvas.Draw += OnDraw;
    }
    #endregion

    #region Public Methods
    public VocabPlannerInfoOverlayViewModel ViewModel => (VocabPlannerInfoOverlayViewModel)DataContext;
    public DataContextHandler DataContextHandler { get; }
    
    public void HandleNewDataContext()
    {
    }
    public void Dispose()
    {
      DataContextHandler?.Dispose();
      if (BackgroundCanvas != null)
      {
        BackgroundCanvas.Draw -= OnDraw;
      }
    }
    #endregion

    #region Methods
    
    /// <summary>
    /// Children are measured, but the whole available size is claimed so the overlay covers its
    /// full area.
    /// </summary>
    protected override global::Windows.Foundation.Size MeasureOverride(global::Windows.Foundation.Size availableSize)
    {
      RootGrid.Measure(availableSize);
      return availableSize;
    }

    protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
    {
      RootGrid.Arrange(new Rect(new Point(0, 0), finalSize));
      if (BackgroundCanvas != null)
      {
        BackgroundCanvas.Width = finalSize.Width;
        BackgroundCanvas.Height = finalSize.Height;
      }

      // The SnapView lookup is cached after it first succeeds. While it is not found, arrange
      // returns before the list is cleared and before invalidating, so the previous cutouts and
      // drawing stay.
      if (_snapView == null)
      {
        var parentWindow = this.GetParentWindow();
        _snapView = parentWindow.Content.FindChild<SnapView>();
      }
      if (_snapView == null)
      {
        return finalSize;
      }
      _cutoutRects.Clear();
      
      var editButtonRect = GetRect(this, _snapView, VocabPlannerSideBarView.VocabPlannerSideBarEditButtonName).ToBritezaRect();
      // An empty rect means the control was not found, and then no cutout is added for it.
      if (!editButtonRect.IsEmpty)
      {
        const float Padding = 2;
        const float TopPadding = 5;
        const float BottomPadding = 2;
        _cutoutRects.Add(editButtonRect.Inflate(Padding, TopPadding, 0, BottomPadding).ToWRect());
      }
      var showMacroButtonRect = GetRect(this, _snapView, VocabPlannerBottomBarView.VocabPlannerMacroShowButtonName);
      var maskMacroButtonRect = GetRect(this, _snapView, VocabPlannerBottomBarView.VocabPlannerMacroMaskButtonName);
      if (!showMacroButtonRect.IsEmpty && !maskMacroButtonRect.IsEmpty)
      {
        // One cutout spans both macro buttons, assuming the mask button is on the left. For
        // example, mask Left 100, Top 50 and show Right 180, Height 30 give Rect(95, 45, 90, 40):
        // 5 units of margin on each side.
        Rect macroButtonCutoutRect = new Rect(maskMacroButtonRect.Left - 5, maskMacroButtonRect.Top - 5,
          showMacroButtonRect.Right - maskMacroButtonRect.Left + 10, showMacroButtonRect.Height + 10);
        _cutoutRects.Add(macroButtonCutoutRect);    
      }

      // The cutout follows the quick-add state. When expanded, it spans from the search box to the
      // add button; otherwise it covers only the expand button.
      if (ViewModel.QuickAddIsExpanded)
      {
        var searchAndShowBoxRect = GetRect(this, _snapView, VocabPlannerBottomBarView.VocabPlannerSearchAndShowTextBoxName).ToBritezaRect();
        var quickAddAddButtonRect = GetRect(this, _snapView, VocabPlannerBottomBarView.VocabPlannerQuickAddAddButtonName).ToBritezaRect();
        if (!searchAndShowBoxRect.IsEmpty && !quickAddAddButtonRect.IsEmpty)
        {
          // Built the same way as the macro cutout, but the height comes from the search box.
          Rect quickAddCutoutRect = new Rect(searchAndShowBoxRect.Left - 5, searchAndShowBoxRect.Top - 5,
            quickAddAddButtonRect.Right - searchAndShowBoxRect.Left + 10, searchAndShowBoxRect.Height + 10);
          _cutoutRects.Add(quickAddCutoutRect);    
        }
      }
      else
      {
        var expendQuickAddButtonRect = GetRect(this, _snapView, VocabPlannerBottomBarView.VocabPlannerExpandQuickAddButtonName).ToBritezaRect();
        if (!expendQuickAddButtonRect.IsEmpty)
        {
          const float Padding = 5;
          const float BottomPadding = 5;
          _cutoutRects.Add(expendQuickAddButtonRect.Inflate(0, Padding, BottomPadding, Padding).ToWRect());
        }
      }

      if (FlowDirection == FlowDirection.RightToLeft)
      {
        Grid.SetColumn(RightSideEditInfoTextBlock, 0);
        RightSideEditInfoTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
        // ArrangeOverride runs many times, so the flag ensures the left and right margins are
        // swapped only once.
        if (!_textBlockGridMarginSwapped)
        {
          var textBlockGridMargin = TextBlockGrid.Margin;
          TextBlockGrid.Margin = new Thickness(textBlockGridMargin.Right, textBlockGridMargin.Top, textBlockGridMargin.Left,
            textBlockGridMargin.Bottom);
          _textBlockGridMarginSwapped = true;
        }
        // A NaN Width means no explicit width was set, so the rendered width is used.
        double snapViewWidth = _snapView.Width.IsNaN() ? _snapView.ActualWidth : _snapView.Width;
        for (int i = 0; i < _cutoutRects.Count; i++)
        {
          Rect cutoutRect = _cutoutRects[i];
          // Mirrors X across the SnapView width. With width 1000, a rect at X 100 and Width 90
          // moves to X 810.
          _cutoutRects[i] = new Rect(snapViewWidth - cutoutRect.X - cutoutRect.Width, cutoutRect.Y, cutoutRect.Width, cutoutRect.Height);
        }
      }
      // Triggers OnDraw, which then sees the rebuilt cutout list.
      BackgroundCanvas.Invalidate();
      return finalSize;
    }

    private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
    {
      // Starts from a rectangle covering the whole view and subtracts each cutout as a rounded
      // rectangle with a radius of 9, then fills what remains.
      CanvasGeometry outerGeometry = CanvasGeometry.CreateRectangle(sender.Device, 0, 0, (float)ActualWidth, (float)ActualHeight);
      foreach (Rect cutoutRect in _cutoutRects)
      {
        outerGeometry = outerGeometry.CombineWith(CanvasGeometry.CreateRoundedRectangle(sender.Device,
          cutoutRect, 9, 9), Matrix3x2.Identity, CanvasGeometryCombine.Exclude);
      }
      args.DrawingSession.FillGeometry(outerGeometry, _overlayColor);
    }
    
    /// <summary>
    /// Returns the named descendant's bounds in transformTo's coordinates. It uses the explicit
    /// Width and Height when set and the actual size otherwise. It returns Rect.Empty for a blank
    /// name or when no such child is found.
    /// </summary>
    private static Rect GetRect(UIElement transformTo, DependencyObject parentView , string cutoutObjectName)
    {
      if (string.IsNullOrWhiteSpace(cutoutObjectName))
      {
        return Rect.Empty;
      }
      var cutout = parentView.FindChild(cutoutObjectName);
      if (cutout != null)
      {
        return cutout.TransformToVisual(transformTo).TransformBounds(new Rect(0, 0,
          (cutout.Width.IsNaN() ? cutout.ActualWidth : cutout.Width),
          (cutout.Height.IsNaN() ? cutout.ActualHeight : cutout.Height)));
      }
      return Rect.Empty;
    }
    #endregion

    #region Member Variables

    private readonly System.Collections.Generic.List<Rect> _cutoutRects = new();
    /// <summary>
    /// An alpha of 220 out of 255 keeps the dimmed content faintly visible.
    /// </summary>
    private readonly Color _overlayColor = Color.FromArgb(220, 0, 0, 0); 
    private SnapView? _snapView;
    private bool _textBlockGridMarginSwapped;
    #endregion
  }
}
