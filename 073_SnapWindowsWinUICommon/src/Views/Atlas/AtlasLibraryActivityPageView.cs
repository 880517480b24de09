/*
 * Builds an activity page as a Grid. An AtlasActivityView fills the grid, a menu button sits
 * inside that activity view in a chosen corner, and a back button gets its own column when the
 * page has no toolbar. View-model values arrive through the one-way binding context made in
 * HandleNewDataContext, and the view's property setters create or replace the child views. Until
 * Loaded fires, those setters only create views. OnLoaded then builds the rows and columns, adds
 * the views, sets _layoutInitialized, publishes accessibility bounds and runs the page-loaded
 * callback; after that, new activity and menu views are laid out at once.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Atlas;

/// <summary>
/// Grid that hosts the activity view, a menu button overlaid on it, and a back button beside it
/// when there is no toolbar. Before load, the binding setters only create these child views, which
/// enter the tree in OnLoaded.
/// </summary>
public class AtlasLibraryActivityPageView : Grid, IDataContextHandlerOwner, IDisposable
{
    /// <summary>
    /// Pairs each view property below with the view-model property that feeds it;
    /// HandleNewDataContext builds a one-way binding context from this list for each new data
    /// context.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AtlasLibraryActivityPageView, AtlasLibraryActivityPageViewModel> BindingDescription =
        new SimpleOneWayBindingDescription<AtlasLibraryActivityPageView, AtlasLibraryActivityPageViewModel>
            {
                { v => v.ActivityViewModel, vm => vm.ActivityViewModel },
                { v => v.BackgroundColor, vm => vm.BackgroundColor },
                { v => v.MenuButtonViewModel, vm => vm.MenuButtonViewModel },
                { v => v.MenuButtonDockLocation, vm => vm.MenuButtonDockLocation },
                { v => v.MenuButtonVisible, vm => vm.MenuButtonVisible },
                { v => v.BackButtonVisible, vm => vm.BackButtonVisible },
                { v => v.BackButtonViewModel, vm => vm.BackButtonViewModel }
            };

    /// <summary>
    /// Invoked at the end of OnLoaded, after layout and accessibility bounds are set up, each time
    /// Loaded fires.
    /// </summary>
    private readonly Action _pageLoadedAction;

    // Z-order constants.
    private const int _playerZIndex = 1;
    /// <summary>
    /// The menu button ranks one above the player level (2 against 1), so it draws over the other
    /// children of the activity view it is placed in.
    /// </summary>
    private const int _menuButtonZIndex = _playerZIndex + 1;

    /// <summary>
    /// Width and height of the square menu button.
    /// </summary>
    private const int _menuButtonSize = 75;

    private AtlasActivityView _activityView;
    private AtlasActivityViewModel _activityViewModel;
    private AccessibleButton _backButtonView;
    private SimpleOneWayBindingContext<AtlasLibraryActivityPageView, AtlasLibraryActivityPageViewModel> _bindingContext;
    private AccessibleButton _menuButtonView;
    /// <summary>
    /// False until OnLoaded has run InitializeLayout; while false, the setters create child views
    /// but leave adding them to InitializeLayout.
    /// </summary>
    private bool _layoutInitialized;

    public AtlasLibraryActivityPageView(AtlasLibraryActivityPageViewModel viewModel, Action pageLoadedAction)
    {
        DataContextHandler = new DataContextHandler(this, viewModel);

        _pageLoadedAction = pageLoadedAction;

        // Layout waits for Loaded, and LayoutUpdated re-publishes the buttons' accessibility
        // bounds after every layout pass.
        Loaded += OnLoaded;
        LayoutUpdated += AtlasLibraryActivityPageView_LayoutUpdated;
    }

    public AtlasLibraryActivityPageViewModel ViewModel => (AtlasLibraryActivityPageViewModel) DataContext;

    public BritezaColor BackgroundColor
    {
        get => ViewModel?.BackgroundColor;
        // Only the setter uses the color; the getter reads the view model rather than the current
        // Background.
        set => Background = new SolidColorBrush(value.ToWColor());
    }

    public AtlasActivityViewModel ActivityViewModel
    {
        get => _activityViewModel;
        // Before the page loads, InitializeLayout adds the new activity view. After that it is
        // added here.
        set
        {
            // The old activity view is torn down first, and the menu button is detached from it so
            // the button can be re-added to the new view.
            if (_activityView != null)
            {
                if (_menuButtonView != null)
                    _activityView.Children.Remove(_menuButtonView);
                Children.Remove(_activityView);
                _activityView.Dispose();
                _activityView = null;
            }

            _activityViewModel = value;
            if (_activityViewModel == null)
                return;

            // The view is created even before load so that InitializeLayout has one to place.
            _activityView = new AtlasActivityView(_activityViewModel);

            if (!_layoutInitialized)
                return;

            // Without a toolbar the grid has columns, so the new view must get its player column
            // before it is added.
            if (!ViewModel.HasToolbar)
                PlaceActivityViewInPlayerColumn();

            LayoutActivityView();
            // The menu button lives inside the activity view, so it moves to the new one.
            if (_menuButtonView != null)
                LayoutMenuButtonView();
        }
    }

    public AccessibilitySelectableViewModel MenuButtonViewModel
    {
        get => ViewModel?.MenuButtonViewModel;
        set
        {
            if (_menuButtonView != null)
            {
                // The button sits in the activity view's children, not the grid's.
                _activityView?.Children.Remove(_menuButtonView);
                _menuButtonView.Dispose();
                _menuButtonView = null;
            }

            if (value == null)
                return;

            // A square, semi-transparent button showing the view model's image; its visibility is
            // read from MenuButtonVisible when it is made, and later changes go through that
            // setter.
            _menuButtonView = new AccessibleButton
                              {
                                  ViewModel = value,
                                  Width = _menuButtonSize,
                                  Background = new SolidColorBrush(Colors.Transparent),
                                  Opacity = .7,
                                  Content = value.Image,
                                  Padding = new Thickness(5),
                                  Height = _menuButtonSize,
                                  Visibility = MenuButtonVisible ? Visibility.Visible : Visibility.Collapsed
                              };

            // Before load, or while there is no activity view, InitializeLayout or the
            // ActivityViewModel setter adds the button later.
            if (_layoutInitialized && _activityView != null)
                LayoutMenuButtonView();
        }
    }

    public AccessibilitySelectableViewModel BackButtonViewModel
    {
        get => ViewModel?.BackButtonViewModel;
        set
        {
            if (_backButtonView != null)
            {
                Children.Remove(_backButtonView);
                _backButtonView.Dispose();
                _backButtonView = null;
            }

            if (value == null)
                return;

            // Sized to one nominal grid cell. With a nominal margin of 20 it gets a top margin of
            // 10, padding of 10 and a spacing of 2 between image and label. The label is black,
            // with a font size suggested for that cell.
            _backButtonView = new AccessibleButton
                              {
                                  ViewModel = value,
                                  Width = NominalGridSize.Width,
                                  Height = NominalGridSize.Height,
                                  Background = new SolidColorBrush(Colors.White),
                                  BorderThickness = new Thickness(4),
                                  Visibility = BackButtonVisible ? Visibility.Visible : Visibility.Collapsed,
                                  Margin = new Thickness(0, NominalGridMargin / 2d, 0, 0),
                                  Padding = new Thickness(NominalGridMargin * .5f),
                                  SnapCornerRadius = new CornerRadius(10),
                                  Content = new SmartSymControl
                                            {
                                                SmartSymLayout = SmartSymLayout.ImagePreferred,
                                                Text = value.Label,
                                                Image = value.Image,
                                                ImageRatio = .5f,
                                                TextColor = BritezaColors.Black,
                                                Spacing = NominalGridMargin * .1f,
                                                FontPointSize = GridLayoutHelper.GetSuggestedFontSize(NominalGridSize, 1f)
                                            },
                                  HorizontalContentAlignment = HorizontalAlignment.Stretch,
                                  VerticalContentAlignment = VerticalAlignment.Stretch
                              };
        }
    }

    public AtlasPlayerMenuButtonDock MenuButtonDockLocation
    {
        get => ViewModel.MenuButtonDockLocation;
        set => SetMenuButtonDockLocation(MenuButtonDockLocation);
    }

    public bool MenuButtonVisible
    {
        get => ViewModel.MenuButtonVisible;
        set
        {
            // Before a menu button exists there is nothing to update; a new button reads
            // MenuButtonVisible itself when it is created.
            if (_menuButtonView == null)
                return;
            _menuButtonView.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public bool BackButtonVisible
    {
        get => ViewModel.BackButtonVisible;
        set
        {
            if (_backButtonView == null)
                return;
            _backButtonView.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Right-to-left follows the page's language culture, and it swaps which column holds the back
    /// button and which holds the activity view.
    /// </summary>
    private bool IsRightToLeft => ViewModel.Page.LanguageModel.CultureInfo.TextInfo.IsRightToLeft;

    private Briteza.DataStructures.BritezaSize NominalGridSize => ViewModel.PageSetViewModel.SnapLayout.GridPageLayoutValues.NominalSize;

    private float NominalGridMargin => ViewModel.PageSetViewModel.SnapLayout.GridPageLayoutValues.Margin;

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // The previous context is released before a new one binds this view to the current view
        // model.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<AtlasLibraryActivityPageView, AtlasLibraryActivityPageViewModel>(this, ViewModel, BindingDescription);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        // Each child view is removed from the grid before it is disposed, and the data-context
        // handler is released last.
        Loaded -= OnLoaded;
        _bindingContext?.Dispose();
        _bindingContext = null;

        if (_activityView != null)
        {
            Children.Remove(_activityView);
            _activityView.Dispose();
            _activityView = null;
        }

        if (_menuButtonView != null)
        {
            Children.Remove(_menuButtonView);
            _menuButtonView.Dispose();
            _menuButtonView = null;
        }

        if (_backButtonView != null)
        {
            Children.Remove(_backButtonView);
            _backButtonView.Dispose();
            _backButtonView = null;
        }

        DataContextHandler?.Dispose();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // InitializeLayout adds the views itself; the flag is set only afterwards, so later
        // setters add new views directly and no view is added twice.
        InitializeLayout();
        _layoutInitialized = true;
        // Bounds are taken once the views are in the tree, before the page-loaded callback runs.
        UpdateAccessibilityBounds();
        _pageLoadedAction?.Invoke();
    }

    private void InitializeLayout()
    {
        // With a toolbar the grid has no rows or columns, so the activity view fills it and only
        // needs its z-index.
        if (ViewModel.HasToolbar)
        {
            // We're embedded in a toolbar so we can just add ourselves to the Grid's Child collection.
            LayoutActivityView();
            LayoutMenuButtonView();
            return;
        }

        // This is a free-standing (no toolbar) activity page, so the back button sits beside the activity.
        var backWidth = IsRightToLeft ? new GridLength(1, GridUnitType.Star) : new GridLength(NominalGridSize.Width + NominalGridMargin);
        var playerWidth = IsRightToLeft ? new GridLength(NominalGridSize.Width + NominalGridMargin) : new GridLength(1, GridUnitType.Star);
        RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = backWidth });
        ColumnDefinitions.Add(new ColumnDefinition { Width = playerWidth });

        // The back button goes in whichever column is the fixed one: 0 left to right, 1 right to
        // left.
        SetRow(_backButtonView, 0);
        SetColumn(_backButtonView, IsRightToLeft ? 1 : 0);

        PlaceActivityViewInPlayerColumn();

        LayoutBackButtonView();

        // Add the player and associated buttons.
        Children.Add(_activityView);
        LayoutMenuButtonView();
    }

    /// <summary>
    /// Puts the activity view in the player column beside the back button (no toolbar only).
    /// </summary>
    private void PlaceActivityViewInPlayerColumn()
    {
        SetRow(_activityView, 0);
        // The player column is 1 left to right and 0 right to left, always opposite the back
        // button.
        SetColumn(_activityView, !IsRightToLeft ? 1 : 0);
        _activityView.VerticalAlignment = VerticalAlignment.Stretch;
    }

    private void LayoutActivityView()
    {
        Canvas.SetZIndex(_activityView, _playerZIndex);
        Children.Add(_activityView);
    }

    private void LayoutMenuButtonView()
    {
        Canvas.SetZIndex(_menuButtonView, _menuButtonZIndex);
        // Applies the view model's current corner before the button is added.
        SetMenuButtonDockLocation(MenuButtonDockLocation);
        _activityView.Children.Add(_menuButtonView);
    }

    private void LayoutBackButtonView()
    {
        _backButtonView.VerticalAlignment = VerticalAlignment.Top;
        _backButtonView.HorizontalAlignment = HorizontalAlignment.Center;
        Children.Add(_backButtonView);
    }

    private void AtlasLibraryActivityPageView_LayoutUpdated(object sender, object e) => UpdateAccessibilityBounds();

    /// <summary>
    /// Maps the four dock corners to top or bottom and left or right alignment inside the activity
    /// view; any other value leaves the alignment unchanged.
    /// </summary>
    private void SetMenuButtonDockLocation(AtlasPlayerMenuButtonDock menuButtonDockLocation)
    {
        if (_menuButtonView == null)
            return;

        if (menuButtonDockLocation == AtlasPlayerMenuButtonDock.TopLeft)
        {
            _menuButtonView.VerticalAlignment = VerticalAlignment.Top;
            _menuButtonView.HorizontalAlignment = HorizontalAlignment.Left;
        }
        else if (menuButtonDockLocation == AtlasPlayerMenuButtonDock.TopRight)
        {
            _menuButtonView.VerticalAlignment = VerticalAlignment.Top;
            _menuButtonView.HorizontalAlignment = HorizontalAlignment.Right;
        }
        else if (menuButtonDockLocation == AtlasPlayerMenuButtonDock.BottomRight)
        {
            _menuButtonView.VerticalAlignment = VerticalAlignment.Bottom;
            _menuButtonView.HorizontalAlignment = HorizontalAlignment.Right;
        }
        else if (menuButtonDockLocation == AtlasPlayerMenuButtonDock.BottomLeft)
        {
            _menuButtonView.VerticalAlignment = VerticalAlignment.Bottom;
            _menuButtonView.HorizontalAlignment = HorizontalAlignment.Left;
        }
    }

    private void UpdateAccessibilityBounds()
    {
        // Bounds come from each button's application rectangle. When the menu button or its view
        // model is missing, the method returns before handling the back button as well.
        if (MenuButtonViewModel == null || _menuButtonView == null)
            return;

        MenuButtonViewModel.AccessibilityBounds = _menuButtonView.ToApplicationRect().ToBritezaAccessRect();

        if (BackButtonViewModel == null || _backButtonView == null)
            return;

        BackButtonViewModel.AccessibilityBounds = _backButtonView.ToApplicationRect().ToBritezaAccessRect();
    }
}
