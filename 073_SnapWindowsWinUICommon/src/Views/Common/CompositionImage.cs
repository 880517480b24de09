/*
 * Hosts an ImageVisual under a XAML element and hands layout to it: measure and arrange are
 * forwarded to the visual, which can ask for a new measure through the InvalidateMeasure callback
 * it receives. The Image value lives in a dependency property and is pushed to the visual whenever
 * one exists, including right after it is created.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Shows an IBritezaImage through an ImageVisual attached as this element's child composition
    /// visual. That visual exists only between Loading and Unloaded.
    /// </summary>
    public sealed class CompositionImage : FrameworkElement
    {
        public CompositionImage()
        {
            FlowDirection = FlowDirection.LeftToRight;

            Loading += OnLoading;
            Unloaded += OnUnloaded;
        }

        public static readonly DependencyProperty ImageProperty =
            DependencyPropertyHelper.CreateDependencyProperty<CompositionImage>(nameof(Image), null,
                (image, args) => image?.OnImageChanged(args.OldValue as IBritezaImage, args.NewValue as IBritezaImage));

        public IBritezaImage Image
        {
            get => GetValue(ImageProperty) as IBritezaImage;
            set => SetValue(ImageProperty, value);
        }

        private ImageVisual _imageVisual;

        protected override global::Windows.Foundation.Size MeasureOverride(
            global::Windows.Foundation.Size availableSize)
        {
            // With no visual the element measures as 0 by 0; Width and Height are passed along so
            // explicit sizes reach the visual.
            return _imageVisual?.Measure(availableSize, new global::Windows.Foundation.Size(Width, Height)) ?? new global::Windows.Foundation.Size(0f, 0f);
        }

        protected override global::Windows.Foundation.Size ArrangeOverride(
            global::Windows.Foundation.Size finalSize)
        {
            _imageVisual?.Arrange(new global::Windows.Foundation.Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        private void OnLoading(FrameworkElement sender, object args)
        {
            // A visual left from an earlier load is disposed before a new one is created.
            _imageVisual?.Dispose();
            _imageVisual = new ImageVisual(this.GetComposition(), InvalidateMeasure);
            _imageVisual.Image = Image;

            ElementCompositionPreview.SetElementChildVisual(this, _imageVisual.Visual);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded can arrive after the element has been loaded again; then the visual belongs
            // to the new load and is kept.
            if (IsLoaded)
                return;
            _imageVisual?.Dispose();
            _imageVisual = null;
        }

        private void OnImageChanged(IBritezaImage oldValue, IBritezaImage newValue)
        {
            // Before Loading, a new image is held only in the property and is applied when the
            // visual is created.
            if (_imageVisual != null)
                _imageVisual.Image = newValue;
        }
    }
}
