/*
 * Forwards scroll snap point queries to the items panel, with fixed fallbacks when the panel
 * offers none, and raises both change events after every measure pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Snap ItemsControl
    /// </summary>
    public class SnapItemsControl : ItemsControl, IScrollSnapPointsInfo
    {
        #region Private Properties

        /// <summary>
        /// Null when the panel is not yet created or does not implement the snap interface; every
        /// member below falls back in that case.
        /// </summary>
        private IScrollSnapPointsInfo PanelScrollSnapPointsInfo =>
            ItemsPanelRoot as IScrollSnapPointsInfo;

        #endregion


        #region Public Properties

        /// <inheritdoc />
        public bool AreHorizontalSnapPointsRegular => PanelScrollSnapPointsInfo?.AreHorizontalSnapPointsRegular ?? true;

        /// <inheritdoc />
        public bool AreVerticalSnapPointsRegular => PanelScrollSnapPointsInfo?.AreVerticalSnapPointsRegular ?? true;

        #endregion


        #region Public Events

        /// <inheritdoc />
        public event EventHandler<object> HorizontalSnapPointsChanged;

        /// <inheritdoc />
        public event EventHandler<object> VerticalSnapPointsChanged;

        #endregion


        #region Public Methods

        /// <inheritdoc />
        public IReadOnlyList<float> GetIrregularSnapPoints(Orientation orientation,
                                                           SnapPointsAlignment alignment)
        {
            // Yields null, not an empty list, when no snap-aware panel is present.
            return PanelScrollSnapPointsInfo?.GetIrregularSnapPoints(orientation, alignment);
        }

        /// <inheritdoc />
        public float GetRegularSnapPoints(Orientation orientation, SnapPointsAlignment alignment,
                                          out float offset)
        {
            // The out value must be set even if the call is skipped, so without a panel both
            // offset and spacing are 0.
            offset = 0;
            return PanelScrollSnapPointsInfo?.GetRegularSnapPoints(orientation, alignment, out offset) ?? 0;
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            // Events are raised after the base measure so listeners that query snap points read
            // values from the freshly measured panel.
            var size = base.MeasureOverride(availableSize);
            HorizontalSnapPointsChanged?.Invoke(this, null);
            VerticalSnapPointsChanged?.Invoke(this, null);
            return size;
        }

        #endregion
    }
}
