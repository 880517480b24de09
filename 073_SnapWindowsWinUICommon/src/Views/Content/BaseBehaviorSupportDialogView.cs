/*
 * Base for behavior-support dialogs that marks which button is being spoken by giving its border a
 * highlight brush. A static one-way binding description copies CurrentlySpeakingButton,
 * DialogWidth and DialogHeight from the view model to the view. InitializeBindings rebuilds that
 * binding for the current view model. Setting CurrentlySpeakingButton, bound or direct, repaints
 * every AccessibleButton border, and loading repaints them again once children exist. On load the
 * flow direction follows the view model's culture, and each size change limits the title's width.
 */
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public abstract class BaseBehaviorSupportDialogView : AccessibleSnapDialog
{
    public static readonly DependencyProperty SpeakingHighlightBrushProperty = DependencyPropertyHelper
        .CreateDependencyProperty<BaseBehaviorSupportDialogView>(nameof(SpeakingHighlightBrush), null);

    /// <summary>
    /// Fully transparent brush given to every button that is not speaking, which clears any earlier
    /// highlight.
    /// </summary>
    private static readonly SolidColorBrush NullBrush =
        new SolidColorBrush(global::Windows.UI.Color.FromArgb(0, 0, 0, 0));

    private static readonly
        SimpleOneWayBindingDescription<BaseBehaviorSupportDialogView, BehaviorSupportDialogViewModelBase>
        BindingDescription;

    private SimpleOneWayBindingContext<BaseBehaviorSupportDialogView, BehaviorSupportDialogViewModelBase> _bindingContext;
    private AccessibilitySelectableViewModel _currentlySpeakingButton;

    /// <summary>
    /// Parameterless constructor; the data context then has to be supplied later through
    /// DataContextHandler.
    /// </summary>
    public BaseBehaviorSupportDialogView()
    {
    }

    protected BaseBehaviorSupportDialogView(BehaviorSupportDialogViewModelBase viewModel) : base()
    {
        DataContextHandler.DataContext = viewModel;
    }

    public AccessibilitySelectableViewModel CurrentlySpeakingButton
    {
        get => _currentlySpeakingButton;
        set
        {
            _currentlySpeakingButton = value;
            HighlightCurrentlySpeakingButton();
        }
    }

    public Brush SpeakingHighlightBrush
    {
        get => (Brush)GetValue(SpeakingHighlightBrushProperty);
        set => SetValue(SpeakingHighlightBrushProperty, value);
    }

    private BehaviorSupportDialogViewModelBase ViewModel
    {
        get => DataContextHandler?.DataContext as BehaviorSupportDialogViewModelBase;
    }

    protected override void InitializeBindings()
    {
        // Disposes any earlier binding so a new data context never leaves two bindings pushing
        // values into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;

        if (ViewModel == null)
            return;

        _bindingContext = new SimpleOneWayBindingContext<BaseBehaviorSupportDialogView, BehaviorSupportDialogViewModelBase>(this, ViewModel, BindingDescription, true);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        base.OnLoaded(sender, routedEventArgs);

        // Falls back to left-to-right when the view model, its language model or its culture
        // reports nothing.
        FlowDirection = ViewModel?.LanguageModel?.CultureInfo.TextInfo.IsRightToLeft == true
            ? FlowDirection.RightToLeft
            : FlowDirection.LeftToRight;

        // Repaints here because buttons set before load may not have existed as children yet.
        HighlightCurrentlySpeakingButton();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    protected override void HandleSizeChanged()
    {
        base.HandleSizeChanged();
        SetTitleMaxWidth();
    }

    /// <summary>
    /// Reserves the close button's width, margins included, once on each side of the title. For
    /// example, ActualWidth 400 with a 40-wide button and margins 5 and 5 gives 400 - 2 × 50 = 300.
    /// A result of zero or less leaves MaxWidth unchanged.
    /// </summary>
    protected virtual void SetTitleMaxWidth()
    {
        var closeButton = this.FindChild("CloseButton") as Button;

        if (closeButton == null)
            return;

        var titleLabel = this.FindChild("TitleLabel") as TextBlock;

        if (titleLabel == null)
            return;

        var closeButtonWidth = closeButton.ActualWidth + closeButton.Margin.Left + closeButton.Margin.Right;
        var maxWidth = ActualWidth - 2 * closeButtonWidth;

        if (maxWidth > 0)
            titleLabel.MaxWidth = maxWidth;
    }

    /// <summary>
    /// Reports a Symbol page entering the Loading state; the matching end call reports it Visible.
    /// </summary>
    protected override void NotifyPageUiStateChangeBegin()
        => ViewModel?.PageSetViewModel.NotifyPageUiStateChanged(
            Snap.Core.ViewModels.Content.PageUiState.Loading,
            Snap.Core.EntityModel.PageType.Symbol);

    protected override void NotifyPageUiStateChangeEnd()
        => ViewModel?.PageSetViewModel.NotifyPageUiStateChanged(
            Snap.Core.ViewModels.Content.PageUiState.Visible,
            Snap.Core.EntityModel.PageType.Symbol);

    /// <summary>
    /// Compares each button's DataContext with the speaking view model by reference; a null
    /// speaking button matches only buttons whose DataContext is null.
    /// </summary>
    private void HighlightCurrentlySpeakingButton()
    {
        foreach (var child in this.GetChildren<AccessibleButton>())
            child.BorderBrush = child.DataContext == CurrentlySpeakingButton ? SpeakingHighlightBrush : NullBrush;
    }

    static BaseBehaviorSupportDialogView()
    {
        var bd = new SimpleOneWayBindingDescription<BaseBehaviorSupportDialogView, BehaviorSupportDialogViewModelBase>();

        bd.Add(v => v.CurrentlySpeakingButton, vm => vm.CurrentlySpeakingButton);
        bd.Add(v => v.Width, vm => vm.DialogWidth);
        bd.Add(v => v.Height, vm => vm.DialogHeight);

        BindingDescription = bd;
    }
}
