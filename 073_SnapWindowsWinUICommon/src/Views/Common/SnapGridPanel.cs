using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Point = Windows.Foundation.Point;
using Size = Windows.Foundation.Size;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Snap Grid Panel
    /// </summary>
    public class SnapGridPanel : Panel, IScrollSnapPointsInfo
    {
        #region Dependency properties set to prompt immediate redraw  

        private static void OnVisualPropertyChanged(DependencyObject d,
                                                    DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on SnapGridPanel properties, so the cast to Panel
            // holds.
            UIElement element = (Panel)d;
            // Grid dimension and layout values change both the panel size and the snap interval,
            // so measure and arrange are both rerun.
            element.InvalidateMeasure();
            element.InvalidateArrange();
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The GridRowColumn dependency property
        /// </summary>
        public static readonly DependencyProperty GridDimensionProperty =
            DependencyProperty.Register(nameof(GridDimension), typeof(GridDimension), typeof(SnapGridPanel),
                new PropertyMetadata(new GridDimension(), OnVisualPropertyChanged));

        /// <summary>
        /// The GridLayoutValues dependency property.
        /// </summary>
        public static readonly DependencyProperty GridLayoutValuesProperty =
            DependencyProperty.Register(nameof(GridLayoutValues), typeof(IGridLayoutValues), typeof(SnapGridPanel),
                new PropertyMetadata(new GridLayoutValues(), OnVisualPropertyChanged));

        /// <summary>
        /// The DrawScreenBoundaries dependency property.
        /// </summary>
        public static readonly DependencyProperty DrawScreenBoundariesProperty =
            DependencyProperty.Register(nameof(DrawScreenBoundaries), typeof(bool), typeof(SnapGridPanel),
                new PropertyMetadata(false, OnVisualPropertyChanged));
        #endregion


        #region Public Events

        /// <summary>
        /// Event raised if the horizontal snap points change.
        /// </summary>
        public event EventHandler<object> HorizontalSnapPointsChanged;

        /// <summary>
        /// Event raised if the vertical snap points change.
        /// </summary>
        public event EventHandler<object> VerticalSnapPointsChanged;

        #endregion


        #region Public Properties

        /// <summary>
        /// Gets or sets the GridDimension.
        /// </summary>
        public GridDimension GridDimension
        {
            get => (GridDimension)GetValue(GridDimensionProperty);
            set => SetValue(GridDimensionProperty, value);
        }

        /// <summary>
        /// Gets or sets the GridLayoutValues.
        /// </summary>
        public IGridLayoutValues GridLayoutValues
        {
            get => (IGridLayoutValues)GetValue(GridLayoutValuesProperty);
            set => SetValue(GridLayoutValuesProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the screen boundaries are drawn.
        /// </summary>
        public bool DrawScreenBoundaries
        {
            get => (bool)GetValue(DrawScreenBoundariesProperty);
            set => SetValue(DrawScreenBoundariesProperty, value);
        }

        /// <inheritdoc/>
        public bool AreHorizontalSnapPointsRegular => true;

        /// <inheritdoc/>
        public bool AreVerticalSnapPointsRegular => true;

        #endregion


        #region Public Methods

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Zero or negative rows or columns give an empty panel. ArrangeOverride repeats these
            // guards so both passes agree.
            if (GridDimension.Rows <= 0 || GridDimension.Columns <= 0)
            {
                return new Size(0, 0);
            }

            #region Measure Children

            if (availableSize.Width <= 0 || availableSize.Height <= 0)
            {
                return new Size(0, 0);
            }

            if (Children.Count == 0)
            {
                return new Size(0, 0);
            }

            // Ignore the children, and use the grid dimension and nominal size to determine the actual size
            #endregion

            #region Resize to Fit

            // Now calculate overall size based on grid positions
            var size = default(Size);
            // Width is one full page of columns. Example: nominal width 100, margin 10 and 4
            // columns give (100 + 10) * 4 = 440.
            size.Width = (GridLayoutValues.NominalSize.Width + GridLayoutValues.Margin) * GridDimension.Columns;

            size.Height = Math.Ceiling((double)Children.Count / GridDimension.Columns) *
                          (GridLayoutValues.NominalSize.Height + GridLayoutValues.Margin);

            // Notify that there is a change in snap points
            VerticalSnapPointsChanged?.Invoke(this, null);
            // Snap intervals are derived from the same values on every measure, so scroll
            // listeners are told on every pass, even when nothing changed.
            HorizontalSnapPointsChanged?.Invoke(this, null);
            //
            // The autopilot always adjusts the y scroll by some multiple of the grid height.
            // This leads to partial scrolls (or needing to scroll down followed
            // by scroll up to see full screens).  So to fix this, we have to
            // adjust the number of rows in the grid so the height divides evenly
            // into the total height.
            //
            float gridHeight = (GridLayoutValues.NominalSize.Height +
                                GridLayoutValues.Margin) * GridDimension.Rows;

            // Rows are known to be positive here, but nominal height plus margin can still be 0,
            // and dividing by it would give a non-finite ratio.
            if (gridHeight != 0)
            {
                double fractionalNumScroll = size.Height / gridHeight;
                // The 1e-6 tolerance keeps floating error from adding a whole extra page when the
                // height is already a multiple.
                if (!((fractionalNumScroll) - (int)(fractionalNumScroll)).IsZero(1e-6))
                {
                    // A partial page is rounded up to a whole page. Example: pages of 330 and a
                    // height of 500 give 1.52, rounded to 2, so the height becomes 660.
                    fractionalNumScroll = Math.Ceiling(fractionalNumScroll);
                    size.Height = fractionalNumScroll * gridHeight;
                }
            }

            #endregion

            return size;
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (GridDimension.Rows <= 0 || GridDimension.Columns <= 0)
            {
                return new Size(0, 0);
            }

            if (finalSize.Width <= 0 || finalSize.Height <= 0)
            {
                return new Size(0, 0);
            }

            if (Children.Count == 0)
            {
                return new Size(0, 0);
            }

            return finalSize;
        }

        /// <inheritdoc/>
        public IReadOnlyList<float> GetIrregularSnapPoints(Orientation orientation,
                                                           SnapPointsAlignment alignment)
        {
            float offset;
            // The grid has one regular interval, so the irregular list holds just that value and
            // the offset is discarded.
            var result = GetRegularSnapPoints(orientation, alignment, out offset);
            return new[] { result };
        }

        /// <inheritdoc/>
        public float GetRegularSnapPoints(Orientation orientation, SnapPointsAlignment alignment,
                                          out float offset)
        {
            // Snap points start at the panel origin, and alignment does not affect the interval.
            offset = 0;
            if (orientation == Orientation.Horizontal)
            {
                // One snap interval is one full page of the grid, so scrolling moves a whole
                // screen at a time. With the numbers above this is 440.
                return (GridLayoutValues.NominalSize.Width + GridLayoutValues.Margin) * GridDimension.Columns;
            }

            return (GridLayoutValues.NominalSize.Height + GridLayoutValues.Margin) * GridDimension.Rows;
        }
        #endregion
    }
}
