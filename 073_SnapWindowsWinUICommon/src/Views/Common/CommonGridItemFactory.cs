/*
 * Maps a grid item view model to a new view by testing its runtime type. A button item gets a
 * GridAlignedButtonView built with the parent visual and zoom handler. Single-page and scrollable
 * page items get page views that receive the optional factory delegate.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Access;
using System;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public static class CommonGridItemFactory
    {
        /// <summary>
        /// The zoom handler and parent visual reach only the button view, while the delegate is
        /// handed unchanged to either page view as CreateGridItemViewDelegate.
        /// </summary>
        public static FrameworkElement FactoryGridItemView(IGridItem gridItem, ContainerVisual parentVisual, IAccessZoomHandler? accessZoomHandler, Func<IGridItem, ContainerVisual, IAccessZoomHandler?, FrameworkElement>? factoryGridItemViewDelegate = null)
        {
            if (gridItem is GridAlignedButtonViewModel gridAlignedButtonViewModel)
            {
                return new GridAlignedButtonView(gridAlignedButtonViewModel, parentVisual, accessZoomHandler);
            }
            if (gridItem is SinglePageGridViewModel singlePageGridViewModel)
            {
                return new SinglePageGridView()
                {
                    CreateGridItemViewDelegate = factoryGridItemViewDelegate,
                    ViewModel = singlePageGridViewModel
                };
            }
            if (gridItem is ScrollableGridPageViewModel scrollableGridPageViewModel)
            {
                return new ScrollableGridPageView()
                {
                    CreateGridItemViewDelegate = factoryGridItemViewDelegate,
                    ViewModel = scrollableGridPageViewModel
                };
            }
            // A null item or any other item type falls through every type test and yields null, so
            // callers must check the result.
            return null;
        }
    }
}
