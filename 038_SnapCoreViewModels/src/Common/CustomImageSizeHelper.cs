/*
 * Computes pixel sizes for custom images. CalcMaxSize turns a display size into a size bound,
 * snapped up to 128-pixel steps between 256 and 2048, or for whiteboards the display size with
 * only the 256 floor. GetTargetSize measures the on-screen grid cell of a selection of elements,
 * using the layout of the SnapViewModel resolved from the IoC provider.
 */
using Snap.Core.Ioc;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Content;


namespace Snap.Core.ViewModels.Common
{
    public static class CustomImageSizeHelper
    {
        /// <summary>
        /// The constants are compile-time values, so these fields can use them though they are
        /// declared below.
        /// </summary>
        public static readonly BritezaSize MaxCustomImageSize = new BritezaSize(MAX_IMAGE_WIDTH, MAX_IMAGE_HEIGHT);
        public static readonly BritezaSize MinCustomImageSize = new BritezaSize(MIN_IMAGE_WIDTH, MIN_IMAGE_HEIGHT);

        private const int MAX_IMAGE_WIDTH = 2048;
        private const int MAX_IMAGE_HEIGHT = 2048;
        private const int MIN_IMAGE_WIDTH = 256;
        private const int MIN_IMAGE_HEIGHT = 256;

        public static BritezaSize CalcMaxSize(BritezaSize displaySize, bool isWhiteboard = false)
        {
            //Setting default maximum size and minimum width & height to 256
            int imageWidth = MIN_IMAGE_WIDTH, imageHeight = MIN_IMAGE_HEIGHT;

            int multiplyBy = 128;
            // (2048 − 256) / 128 = 14 steps between minimum and maximum.
            int divideBy = (MAX_IMAGE_WIDTH - MIN_IMAGE_WIDTH) / multiplyBy;
            double tempsteps = 0;
            if (!isWhiteboard)
            {
                /*If the layout display resolution is greater than 256 and less than 2048,calculating steps using Floor
                value by subtracting the layout display resolution by 2048 and dividing it by 128*/
                if (displaySize.Width < MAX_IMAGE_WIDTH && displaySize.Width > MIN_IMAGE_WIDTH)
                {
                    // A width in (256, 2048) ends up rounded up to the next multiple of 128. Width
                    // 1000: (2048 − 1000) / 128 = 8.1875, floored to 8, so 14 − 8 = 6 steps and
                    // 256 + 6 × 128 = 1024. Width 1920 gives 13 steps and stays 1920.
                    tempsteps = divideBy - Math.Floor((double)((MAX_IMAGE_WIDTH - displaySize.Width) / multiplyBy));

                    imageWidth = imageWidth + ((int)tempsteps * multiplyBy);
                }
                else if (displaySize.Width >= MAX_IMAGE_WIDTH)  //Setting imageWidth to 2048 if the Layout size is at least 2048
                {
                    imageWidth = MAX_IMAGE_WIDTH;
                }

                // Height is rounded the same way on its own, so a 1000 × 600 display gives 1024 ×
                // 640; sizes at or below 256 match no branch and keep 256.
                if (displaySize.Height < MAX_IMAGE_HEIGHT && displaySize.Height > MIN_IMAGE_HEIGHT)
                {
                    tempsteps = divideBy - Math.Floor((double)((MAX_IMAGE_HEIGHT - displaySize.Height) / multiplyBy));

                    imageHeight = imageHeight + ((int)tempsteps * multiplyBy);
                }
                else if (displaySize.Height >= MAX_IMAGE_HEIGHT) //Setting imageHeight to 2048 if the Layout size is at least 2048
                {
                    imageHeight = MAX_IMAGE_HEIGHT;
                }
            }
            else
            {
                // Whiteboards truncate the display size to whole pixels and raise it to at least
                // 256, with no 2048 cap.
                imageWidth = Math.Max((int)displaySize.Width, MIN_IMAGE_WIDTH);
                imageHeight = Math.Max((int)displaySize.Height, MIN_IMAGE_HEIGHT);
            }


            return new BritezaSize(imageWidth, imageHeight);


        }

        public static BritezaSize GetTargetSize(IEnumerable<ElementPlacement> selections)
        {
            var snapLayout = CoreIoc.Provider.Resolve<Content.SnapViewModel>().SnapLayout;

            var rect = snapLayout.PagesViewRect;
            var targetGridRect = rect.Size;

            BritezaSize layoutSize = targetGridRect;
            // The layout size is the pages view plus the right editor bar's width and the editor's
            // height.
            var layoutresolution = new BritezaSize(layoutSize.Width + snapLayout.RightEditorBarRect.Width, layoutSize.Height + snapLayout.EditorRect.Height);
       
            

            // If any selected element sits on a ToolBar page, the toolbar size
            // replaces the layout size for the whole selection.
            if (selections.Any(b => b.PageLayout.Page.PageType == PageType.ToolBar))
            {
                var toolbarrect = snapLayout.ToolBarRect;
                layoutresolution = new BritezaSize(toolbarrect.Size.Width, toolbarrect.Size.Height);

            }

            // With several selections only the placement with the largest grid-span area is
            // measured; the strict comparison lets the first of equal areas win.
            if (selections.Count() > 1)
            {
                var sizeTemp = 0;
                ElementPlacement placementTemp = null;
                foreach (var placement in selections)
                {
                    if (placement.GridSpan.Area > sizeTemp)
                    {
                        sizeTemp = placement.GridSpan.Area;
                        placementTemp = placement;
                    }
                }

                var mtemp = GridLayoutHelper.GetGridLayoutValues(layoutresolution, placementTemp.PageLayout.PageLayoutSetting.GridDimension.Rows, placementTemp.PageLayout.PageLayoutSetting.GridDimension.Columns, snapLayout.MarginFactor, Content.SnapLayout.OUTER_MARGIN_FACTOR);
                var buttonRect = GridLayoutHelper.GetRectForGridPositionOnSingleScreen(placementTemp.GridRect, mtemp);
                return buttonRect.Size;
            }
            else if (selections.Any())
            {
                // The loop returns on its first pass, so the single selected element is measured;
                // an empty selection falls through to (-1, -1).
                foreach (ElementPlacement placementTemp in selections)
                {
                    var m = GridLayoutHelper.GetGridLayoutValues(layoutresolution, placementTemp.PageLayout.PageLayoutSetting.GridDimension.Rows, placementTemp.PageLayout.PageLayoutSetting.GridDimension.Columns, snapLayout.MarginFactor, Content.SnapLayout.OUTER_MARGIN_FACTOR);
                    var buttonRect = GridLayoutHelper.GetRectForGridPositionOnSingleScreen(placementTemp.GridRect, m);
                    return buttonRect.Size;
                }
            }

            return new BritezaSize(-1, -1);
        }
    }
}
