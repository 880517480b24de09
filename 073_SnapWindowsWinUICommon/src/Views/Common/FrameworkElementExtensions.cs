using System;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public static class FrameworkElementExtensions
    {
        public static ICompositionFactory GetComposition(this FrameworkElement element)
        {
            XamlRoot xamlRoot = element.XamlRoot;
            // XamlRoot is null until the element is in a live visual tree, so no composition can
            // be found yet.
            if (xamlRoot == null)
            {
                return null;
            }
            ICompositionRoot compositionRoot = xamlRoot.Content.FindChild<ICompositionRoot>();
            return compositionRoot?.Composition;
        }

        public static Window GetParentWindow(this FrameworkElement element)
        {
            XamlRoot xamlRoot = element.XamlRoot;
            if (xamlRoot == null)
            {
                return null;
            }
            IWindowRoot compositionRoot = xamlRoot.Content.FindChild<IWindowRoot>();
            return compositionRoot?.Window;
        }

        public static Briteza.DataStructures.BritezaRect ToApplicationRect(this FrameworkElement element)
        {
            // A null element, or one not yet attached to a XamlRoot, gives an empty rect rather
            // than throwing.
            return element?.XamlRoot == null
                ? Briteza.DataStructures.BritezaRect.Empty
                : element.ToElementRect(element.XamlRoot.Content);
        }

        public static Briteza.DataStructures.BritezaRect ToApplicationRect(this FrameworkElement element, Briteza.DataStructures.BritezaRect rect)
        {
            return element?.XamlRoot == null
                ? Briteza.DataStructures.BritezaRect.Empty
                : element.ToElementRect(rect, element.XamlRoot.Content);
        }

        /// <summary>
        /// Transforms element bounds based on geometry transforms to target element coordinate space.
        /// </summary>
        public static Briteza.DataStructures.BritezaRect ToElementRect(this FrameworkElement element, UIElement targetElement)
        {
            if (element == null || targetElement == null)
            {
                return Briteza.DataStructures.BritezaRect.Empty;
            }

            // Width is NaN when unset, so it counts as 0. Taking the larger of the laid-out and
            // explicit sizes covers an element that has not been measured yet. For example, Width
            // 120 with ActualWidth 0 gives 120.
            Briteza.DataStructures.BritezaSize boundsSize = new global::Windows.Foundation.Size(
                Math.Max(element.ActualWidth, double.IsNaN(element.Width) ? 0 : element.Width),
                Math.Max(element.ActualHeight, double.IsNaN(element.Height) ? 0 : element.Height)).ToBritezaSize();

            return element.ToElementRect(new Briteza.DataStructures.BritezaRect(
                0,
                0,
                boundsSize.Width,
                boundsSize.Height), targetElement);
        }

        /// <summary>
        /// Transforms element bounds based on geometry transforms to target element coordinate space.
        /// </summary>
        /// <param name="rect">Element bounds inside element coordinates (independant width and height).</param>
        public static Briteza.DataStructures.BritezaRect ToElementRect(this UIElement parentElement, Briteza.DataStructures.BritezaRect rect, UIElement targetElement)
        {
            if (parentElement == null || targetElement == null)
            {
                return Briteza.DataStructures.BritezaRect.Empty;
            }
            
            // Fixed issue where doulbe width or height was set with a negative value causing Rects inf + nan issues
            float width = rect.Width > 0 ? rect.Width : 0;
            float height = rect.Height > 0 ? rect.Height : 0;

            return parentElement
                .TransformToVisual(targetElement)
                .TransformBounds(new global::Windows.Foundation.Rect(
                    rect.Left,
                    rect.Top,
                    width,
                    height)).ToBritezaRect();
        }

        /// <summary>
        /// Transforms element bounds inside scroll viewer based on geometry transforms to target element coordinate space.
        /// </summary>
        /// <param name="rectInScrollView">Element bounds inside element coordinates (independant width and height).</param>
        public static Briteza.DataStructures.BritezaRect ToElementRect(this ScrollViewer parentScrollView, Briteza.DataStructures.BritezaRect rectInScrollView, UIElement targetElement)
        {
            if (parentScrollView == null || targetElement == null)
            {
                return Briteza.DataStructures.BritezaRect.Empty;
            }

            // Fixed issue where doulbe width or height was set with a negative value causing Rects inf + nan issues
            float width = rectInScrollView.Width > 0 ? rectInScrollView.Width : 0;
            float height = rectInScrollView.Height > 0 ? rectInScrollView.Height : 0;

            // TransformBounds will convert the result of it to coordinates relative to the top-left corner of the visual tree in which the element resides.
            // Source: Microsoft documentation
            // Key point - it will NOT take into account the scroll Offset of the scroll view so now we need to slightly modify it input rect instead
            var sourceRectInsideScrollViewRelativeToTopLeftCorner = new global::Windows.Foundation.Rect(
                rectInScrollView.Left - parentScrollView.HorizontalOffset,
                rectInScrollView.Top - parentScrollView.VerticalOffset,
                width,
                height);

            return parentScrollView
                .TransformToVisual(targetElement)
                .TransformBounds(sourceRectInsideScrollViewRelativeToTopLeftCorner).ToBritezaRect();
        }

        /// <summary>
        /// There is no null check, so the element must already be in a live tree with a XamlRoot.
        /// This is the inverse of ToApplicationRect.
        /// </summary>
        public static global::Windows.Foundation.Rect FromApplicationRect(this FrameworkElement element, Briteza.DataStructures.BritezaRect rect)
        {
            return element
                .XamlRoot
                .Content
                .TransformToVisual(element)
                .TransformBounds(rect.ToWRect());
        }

        public static Briteza.DataStructures.BritezaRect GetFrame(this FrameworkElement frameworkElement)
        {
            // An unset Canvas.Left or Canvas.Top reads as 0.
            double l = Canvas.GetLeft(frameworkElement);
            double t = Canvas.GetTop(frameworkElement);
            // Size comes from ActualWidth and ActualHeight, while SetFrame writes Width and
            // Height. A frame read straight after SetFrame can therefore show the old size until
            // layout runs.
            return new Briteza.DataStructures.BritezaRect((float) l, (float) t, (float) frameworkElement.ActualWidth,
                (float) frameworkElement.ActualHeight);
        }

        public static void SetFrame(this FrameworkElement frameworkElement, Briteza.DataStructures.BritezaRect newFrame)
        {
            Canvas.SetLeft(frameworkElement, newFrame.Left);
            Canvas.SetTop(frameworkElement, newFrame.Top);
            frameworkElement.Width = newFrame.Width;
            frameworkElement.Height = newFrame.Height;
        }

        public static global::Windows.UI.Color? GetBackgroundColor(this FrameworkElement element)
        {
            Microsoft.UI.Xaml.Media.SolidColorBrush backgroundBrush = null;
            if (element is Control)
            {
                var control = (Control)element;
                // Only a SolidColorBrush gives a colour. Gradient or image brushes return null,
                // and the caller then searches ancestors.
                if (control.Background != null && control.Background is Microsoft.UI.Xaml.Media.SolidColorBrush)
                {
                    backgroundBrush = (Microsoft.UI.Xaml.Media.SolidColorBrush)control.Background;
                }
            }
            else if (element is Panel)
            {
                var panel = (Panel)element;
                if (panel.Background != null && panel.Background is Microsoft.UI.Xaml.Media.SolidColorBrush)
                {
                    backgroundBrush = (Microsoft.UI.Xaml.Media.SolidColorBrush)panel.Background;
                }
            }
            if (backgroundBrush == null)
            {
                return null;
            }

            return backgroundBrush.Color;
        }

        public static global::Windows.UI.Color FindNonTransparentBackgroundColor(this FrameworkElement element)
        {
            var copenOkeColor = global::Windows.UI.Color.FromArgb(255, 0, 0, 0);
            if (element == null)
            {
                return copenOkeColor;
            }
            var backgroundColor = element.GetBackgroundColor();
            if (backgroundColor != null)
            {
                // Only alpha 0 counts as transparent. Any alpha above 0, even 1, is accepted as
                // the background.
                if (backgroundColor.Value.A > 0)
                {
                    return backgroundColor.Value;
                }
            }
            // Each ancestor repeats the same check. A null ancestor ends the walk with the opaque
            // black fallback, so an opaque black ancestor and no coloured ancestor at all give the
            // same result.
            var parentColor = element.FindAncestor<FrameworkElement>().FindNonTransparentBackgroundColor();
            if (parentColor != copenOkeColor)
            {
                return parentColor;
            }
            return copenOkeColor;
        }

        /// <summary>
        /// Renders the FrameworkElement into a BitmapImage at an arbitrary DPI.
        /// We need this so that we can use such a BitmapSource with CompositionDrawingSurface.
        /// As CurrentRenderScaleInDegrees is not supported in UWP, we use the two argument CreateAsync.
        /// Check for null result.
        /// </summary>
        /// <param name="frameworkElement">The element to render.</param>
        /// <returns>A BitmapImage, or null, if the render fails.</returns>
        public static async Task<BitmapImage> RenderToBitmapImageAsync(this FrameworkElement frameworkElement)
        {
            // Measure and layout run first so the render reflects pending size or content changes.
            frameworkElement.InvalidateMeasure();
            frameworkElement.UpdateLayout();

            var renderTarget = new RenderTargetBitmap();

            // await will capture checkbox content as it stands when it is called.
            await renderTarget.RenderAsync(frameworkElement);

            // A collapsed, zero-sized or not yet rendered element yields a zero-sized target, and
            // encoding zero pixels is not attempted.
            if (renderTarget.PixelWidth == 0 || renderTarget.PixelHeight == 0)
            {
                // There's nothing to snapshot.
                return null;
            }

            IBuffer buffer = await renderTarget.GetPixelsAsync();
            using (var inMemoryRandomAccessStream = new InMemoryRandomAccessStream())
            {
                BitmapEncoder bitmapEncoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, inMemoryRandomAccessStream);

                // PixelWidth and PixelHeight are physical pixels, so the DPI is scaled to keep the
                // logical size. For example, RasterizationScale 1.5 gives 144 DPI.
                float renderDpi = 96 * (float)frameworkElement.XamlRoot.RasterizationScale;
                // Bgra8 with premultiplied alpha matches the pixel layout that RenderTargetBitmap
                // returns from GetPixelsAsync.
                bitmapEncoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint) renderTarget.PixelWidth, (uint) renderTarget.PixelHeight, renderDpi, renderDpi, buffer.ToArray());

                await bitmapEncoder.FlushAsync();
                // After FlushAsync the stream position is at the end, and SetSource reads from the
                // current position, so it has to be rewound first.
                inMemoryRandomAccessStream.Seek(0);
                var image = new BitmapImage();
                image.SetSource(inMemoryRandomAccessStream);
                return image;
            }
        }

        public static FlowDirection ToFlowDirection(this UserInterfaceLayoutDirection layoutDirection)
        {
            switch (layoutDirection)
            {
                // Any value other than Rtl maps to left to right.
                case UserInterfaceLayoutDirection.RightToLeft:
                    return FlowDirection.RightToLeft;
                default:
                    return FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Checks if the element is visible on the window before setting focus, to prevent crash.
        /// Also consider calling this method with Dispatcher.RunOnForegroundThread to ensure any potential layout changes are complete before setting the focus.
        /// </summary>
        /// <param name="element">UI element to focus</param>
        /// <param name="focusState">The focus state of the element</param>
        public static void SafeFocus(this UIElement element, FocusState focusState)
        {
            if (IsElementVisibleOnWindow(element))
            {
                element.Focus(focusState);
            }
        }

        public static bool IsElementVisibleOnWindow(UIElement element)
        {
            // An element outside a live tree is treated as not visible, so SafeFocus does not
            // focus it.
            if (element == null || element.XamlRoot == null)
            {
                return false;
            }

            var (elementBounds, windowBounds) = ExtractVisibilityData(element);
            return SnapExtensions.DoElementsIntersect(windowBounds, elementBounds, element.ActualSize.ToBritezaSize());
        }


        internal static (Briteza.DataStructures.BritezaRect, Briteza.DataStructures.BritezaRect) ExtractVisibilityData(UIElement element)
        {
            // Determine element bounds relative to window
            var windowZeroRelativeBounds = element
                .TransformToVisual(null)
                .TransformBounds(new global::Windows.Foundation.Rect(0, 0, element.ActualSize.X, element.ActualSize.Y));

            Briteza.DataStructures.BritezaRect elementBounds = new Briteza.DataStructures.BritezaRect((float)windowZeroRelativeBounds.Left, (float)windowZeroRelativeBounds.Top, (float)windowZeroRelativeBounds.Width, (float)windowZeroRelativeBounds.Height);

            // Determine window bounds
            global::Windows.Foundation.Size windowSize = element.XamlRoot.Size;
            Briteza.DataStructures.BritezaRect windowBounds = new Briteza.DataStructures.BritezaRect(0, 0, (float)windowSize.Width, (float)windowSize.Height);

            return (elementBounds, windowBounds);
        }
    }
}
