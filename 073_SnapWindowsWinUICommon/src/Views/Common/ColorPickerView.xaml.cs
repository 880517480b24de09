namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// The color picker view.
    /// </summary>
    public sealed partial class ColorPickerView : Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {
        /// <summary>
        /// Copies vm.Value into SelectedColor in one direction only.
        /// </summary>
        private static readonly Snap.Core.Common.SimpleOneWayBindingDescription<ColorPickerView, Snap.Core.ViewModels.Common.ColorPickerViewModel> _bindingDescription = new()
        {
            { v => v.SelectedColor, vm => vm.Value },
        };
        private Snap.Core.Common.SimpleOneWayBindingContext<ColorPickerView, Snap.Core.ViewModels.Common.ColorPickerViewModel>? _bindingContext = null;
        private Snap.Core.Common.BritezaColor? _selectedColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorPickerView"/> class.
        /// </summary>
        public ColorPickerView()
        {
            InitializeComponent();

            CustomColorsGridView.ItemClick += OnGridViewItemClick;
            StandardColorsGridView.ItemClick += OnGridViewItemClick;
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public new Snap.Core.ViewModels.Common.ColorPickerViewModel ViewModel => (Snap.Core.ViewModels.Common.ColorPickerViewModel)base.DataContext;

        /// <summary>
        /// Gets or sets the view model color.
        /// </summary>
        public Snap.Core.Common.BritezaColor? SelectedColor
        {
            get => _selectedColor;
            // The old item must be looked up before _selectedColor is replaced, because
            // FindItemByColor searches for the current field value. Swapping the order would leave
            // the previous swatch highlighted.
            set
            {
                // un-highlight the old color (if found)
                HighlightItem(FindItemByColor(_selectedColor), highlight: false);

                // update the color
                _selectedColor = value;

                // highlight the new color (if found)
                HighlightItem(FindItemByColor(_selectedColor), highlight: true);
            }
        }

        ///<inheritdoc />
        protected override void OnLoaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // Swatch containers may not exist yet when the binding first sets SelectedColor, so
            // the highlight is applied again once the page is loaded.
            HighlightItem(FindItemByColor(SelectedColor), highlight: true);
        }

        ///<inheritdoc />
        protected override void InitializeBindings()
        {
            // Any previous binding context is disposed before a new one is created.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new Snap.Core.Common.SimpleOneWayBindingContext<ColorPickerView, Snap.Core.ViewModels.Common.ColorPickerViewModel>(
                this,
                ViewModel,
                _bindingDescription,
                updateImmediately: true);

            StandardColorsGridView.ContainerContentChanging += OnContainerContentChanging;
            CustomColorsGridView.ContainerContentChanging += OnContainerContentChanging;
        }

        ///<inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CustomColorsGridView.ItemClick -= OnGridViewItemClick;
                StandardColorsGridView.ItemClick -= OnGridViewItemClick;

                StandardColorsGridView.ContainerContentChanging -= OnContainerContentChanging;
                CustomColorsGridView.ContainerContentChanging -= OnContainerContentChanging;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void OnGridViewItemClick(object sender, global::Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
        {
            if (e.ClickedItem is not Snap.Core.Common.BritezaColor color)
            {
                return;
            }

            // SelectedColor is not set directly here. The one-way binding pushes the new vm.Value
            // back into SelectedColor, which moves the highlight.
            ViewModel.Value = color;
        }

        private void OnContainerContentChanging(global::Microsoft.UI.Xaml.Controls.ListViewBase sender, global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            global::Microsoft.UI.Xaml.Controls.GridViewItem? gridItem = args.ItemContainer as global::Microsoft.UI.Xaml.Controls.GridViewItem;

            // highlight the color if it is the selected one
            bool highlight = args.Item is Snap.Core.Common.BritezaColor color
                && SelectedColor is not null
                && color.ARGB == SelectedColor.ARGB;

            HighlightItem(gridItem, highlight);;
        }

        private void HighlightItem(global::Microsoft.UI.Xaml.Controls.GridViewItem? gridItem, bool highlight)
        {
            // the HighlightElement is the inner ellipse of a color item
            // when that element is visible the color is selected
            if (gridItem?.FindChild("HighlightElement") is global::Microsoft.UI.Xaml.Shapes.Ellipse highlightElem)
            {
                highlightElem.Visibility = highlight ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns null when the color is null, when either grid has no Items, or when the matching
        /// container is not realized. Colors match by ARGB, not by reference. Custom colors are
        /// searched first, so a color present in both grids yields only the custom container. Every
        /// item is cast to BritezaColor.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.GridViewItem? FindItemByColor(Snap.Core.Common.BritezaColor? color)
        {
            if (CustomColorsGridView.Items is null || StandardColorsGridView.Items is null || color is null)
            {
                return null;
            }

            int i = 0;
            foreach (object obj in CustomColorsGridView.Items)
            {
                if (((Snap.Core.Common.BritezaColor)obj).ARGB == color.ARGB)
                {
                    return CustomColorsGridView.ContainerFromIndex(i) as global::Microsoft.UI.Xaml.Controls.GridViewItem;
                }
                ++i;
            }

            i = 0;
            foreach (object obj in StandardColorsGridView.Items)
            {
                if (((Snap.Core.Common.BritezaColor)obj).ARGB == color.ARGB)
                {
                    return StandardColorsGridView.ContainerFromIndex(i) as global::Microsoft.UI.Xaml.Controls.GridViewItem;
                }
                ++i;
            }

            return null;
        }
    }
}
