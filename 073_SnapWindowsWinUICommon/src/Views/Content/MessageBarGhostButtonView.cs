/*
 * Shows a ghost button for the message bar that opens a context menu of message actions whenever
 * its view model supplies a chooser view model. A one-way binding, described once in the static
 * constructor and attached in OnInitializeBindings, pushes the view model's chooser into the
 * private MessageBarButtonChooserViewModel property. That property's setter tears down any open
 * menu, then builds and shows a new MenuFlyout whose items run the chooser's commands. The ghost
 * visual is created in OnCreateGhostVisual and later resized, recolored and disposed by the other
 * overrides.
 */
using System;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Access;
using FlowDirection = Microsoft.UI.Xaml.FlowDirection;

namespace Snap.Windows.WinUI.Common.Views.Content;

/// <summary>
/// View for the Ghost Message Button.
/// </summary>
public class MessageBarGhostButtonView : GhostButtonViewBase<MessageBarGhostButtonViewModel>
{
    /// <summary>
    /// Shared by every instance; it maps this view's chooser property to the view model's chooser
    /// property, so the setter below runs each time the view model changes that value.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<MessageBarGhostButtonView, MessageBarGhostButtonViewModel> BindingDescription;

    /// <summary>
    /// A null value means no menu is wanted; a non-null value means a menu is built and shown for
    /// it.
    /// </summary>
    private MessageBarButtonChooserViewModel _messageBarButtonChooserViewModel;
    /// <summary>
    /// Rebuilt for each new chooser, because the item labels, commands and the optional vocabulary
    /// item are read only while building.
    /// </summary>
    private MenuFlyout? _messageBarButtonChooserView;
    private SimpleOneWayBindingContext<MessageBarGhostButtonView, MessageBarGhostButtonViewModel>? _bindingContext;
    private GhostShapeVisual? _ghostVisual;

    private MessageBarButtonChooserViewModel MessageBarButtonChooserViewModel
    {
        get => _messageBarButtonChooserViewModel;
        // Changing the chooser is what opens or closes the menu: setting null closes it, and
        // setting a new instance replaces it.
        set
        {
            // Reassigning the same instance keeps the open menu as it is, instead of closing and
            // reopening it.
            if (_messageBarButtonChooserViewModel == value)
            {
                return;
            }

            // The old menu is hidden and dropped before the new value is stored, so at most one
            // menu from this view is open at a time.
            _messageBarButtonChooserView?.Hide();
            _messageBarButtonChooserView = null;

            _messageBarButtonChooserViewModel = value;
            if (_messageBarButtonChooserViewModel == null)
            {
                return;
            }

            // Computed once and applied to every item, so the item text follows the user's
            // right-to-left or left-to-right layout.
            var flowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ?
                FlowDirection.RightToLeft :
                FlowDirection.LeftToRight;
            // Items appear in the order they are added here, with Cancel always last, after a
            // separator.
            _messageBarButtonChooserView = new MenuFlyout();
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.SpeakLabel,
                    Command = _messageBarButtonChooserViewModel.SpeakCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.ClearLabel,
                    Command = _messageBarButtonChooserViewModel.ClearCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.DeleteLabel,
                    Command = _messageBarButtonChooserViewModel.DeleteCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.ToggleChatLabel,
                    Command = _messageBarButtonChooserViewModel.ToggleChatCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.CopyToLabel,
                    Command = _messageBarButtonChooserViewModel.CopyToCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.ShareLabel,
                    Command = _messageBarButtonChooserViewModel.ShareCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.UndoLabel,
                    Command = _messageBarButtonChooserViewModel.UndoCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.RedoLabel,
                    Command = _messageBarButtonChooserViewModel.RedoCmd,
                    FlowDirection = flowDirection
                });
            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.PauseAccessMethodLabel,
                    Command = _messageBarButtonChooserViewModel.PauseAccessMethodCmd,
                    FlowDirection = flowDirection
                });
            // The vocabulary planner entry is added only when this flag is false, and the flag is
            // read only at build time.
            if (!_messageBarButtonChooserViewModel.ToggleVocabularyPlannerChoiceHidden)
            {
                _messageBarButtonChooserView.Items.Add(
                    new MenuFlyoutItem
                    {
                        Text = _messageBarButtonChooserViewModel.ToggleVocabularyPlannerLabel,
                        Command = _messageBarButtonChooserViewModel.ToggleVocabularyPlannerCmd,
                        FlowDirection = flowDirection
                    });
            }

            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutSeparator());

            _messageBarButtonChooserView.Items.Add(
                new MenuFlyoutItem
                {
                    Text = _messageBarButtonChooserViewModel.CancelLabel,
                    Command = _messageBarButtonChooserViewModel.CancelCmd,
                    FlowDirection = flowDirection

                });

            // The handler reads the field when the event fires, not when the menu is built, so it
            // cancels whichever chooser is current then; the null checks keep it from throwing
            // after the chooser has been cleared.
            _messageBarButtonChooserView.Closed += (_, _) =>
            {
                _messageBarButtonChooserViewModel?.CancelCmd?.Execute(null);
            };
            // The view is being shown from the perspective of the board view.
            // Convert it to the GridView's coordinate system.
            var src = new global::Windows.Foundation.Point(Bounds.Width / 2, Bounds.Height / 2);
            var srcInGridView = GridView.MapPoint(Parent, src);

            // The menu opens at the button's center; for bounds of 200 by 100, src is (100, 50) in
            // the parent's coordinates before mapping.
            _messageBarButtonChooserView.ShowAt(GridView, srcInGridView);
        }
    }

    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="composition">factory providing composition elements for Jabberwocky</param>
    /// <param name="parent">The parent GridElementView</param>
    /// <param name="viewModel">Specified MessageBarGhostButtonViewModel</param>
    public MessageBarGhostButtonView(ICompositionFactory composition, GridElementView parent, MessageBarGhostButtonViewModel viewModel) : base(composition, parent, viewModel)
    {
    }

    /// <inheritdoc />
    protected override void OnInitializeBindings()
    {
        // The previous context is disposed first, so calling this again does not leave two
        // contexts pushing values into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext<MessageBarGhostButtonView, MessageBarGhostButtonViewModel>(this, ViewModel, BindingDescription);
    }

    /// <inheritdoc />
    protected override void OnCreateGhostVisual()
    {
        // This is the only place the field is assigned, and the layout and color overrides
        // dereference it without a check, so this must run before them.
        _ghostVisual = CreateGhostButtonVisual(Bounds);

        // Inserted at the top of the root's children, over the visuals already there.
        Root.Children.InsertAtTop(_ghostVisual.Visual);
    }

    /// <inheritdoc />
    protected override void OnLayoutSubVisuals()
    {
        // The ghost outline is resized to the current bounds before the base class lays out the
        // remaining visuals.
        _ghostVisual.Visual.SetFrame(Bounds);
        base.OnLayoutSubVisuals();
    }

    /// <inheritdoc />
    protected override void OnPageBackgroundColorChanged()
    {
        // The stroke color is recomputed rather than cached, so it matches the new page
        // background.
        _ghostVisual.SetColor(ComputeGhostButtonStrokeColor());
    }

    /// <inheritdoc />
    protected override void Dispose(bool views, bool viewmodels)
    {
        // Only the binding context and the ghost visual are released here; view model cleanup and
        // the rest are left to the base class.
        if (views)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _ghostVisual?.Dispose();
            _ghostVisual = null;
        }

        base.Dispose(views, viewmodels);
    }

    /// <summary>
    /// Runs once, before the first instance is created, so the binding description is ready when
    /// OnInitializeBindings uses it.
    /// </summary>
    static MessageBarGhostButtonView()
    {
        var bindingBuilder = new SimpleOneWayBindingDescription<MessageBarGhostButtonView, MessageBarGhostButtonViewModel>();
        bindingBuilder.Add(v => v.MessageBarButtonChooserViewModel,
            vm => vm.MessageBarButtonChooserViewModel);

        BindingDescription = bindingBuilder;
    }
}
