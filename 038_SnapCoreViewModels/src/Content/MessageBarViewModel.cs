/*
 * Links a page's message window to a button on the same page whose command sequence contains a
 * SpeakMessageWindow command. As the nested grid's factory builds element view models, it records
 * the message window view model and that button's placement, then copies the placement's Visible
 * value into the window's SpeakButtonVisible. A weak subscription to the placement's Visible
 * property keeps the flag in step, and a subscription to the grid's element collection clears the
 * placement when its element is removed. Either element may be built first, because both paths
 * refresh the flag.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Linq;

using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Utilities;

using Briteza.DataStructures;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Content;

public class MessageBarViewModel : PageViewModel
{
    public MessageBarViewModel(PageSetViewModel pageSetViewModel, Page page)
        : base(pageSetViewModel, page)
    {
    }

    /// <summary>
    /// Supplies the nested grid so that element creation goes through its overrides.
    /// </summary>
    protected override GridViewModel FactoryGridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
    {
        return new MessageBarGridViewModel(pageSetViewModel, pageLayout);
    }

    class MessageBarGridViewModel : GridViewModel
    {
        public MessageBarGridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
            : base(pageSetViewModel, pageLayout)
        {
            // Kept so Dispose can end it; this subscription is what clears the speak button
            // placement when that element is removed.
            _gridElementViewModelsSubscription = GridElementViewModels.WeakSubscribe(OnGridElementViewModelsCollectionChanged);
        }

        MessageWindowElementViewModel? MessageWindowElementViewModel
        {
            get { return _messageWindowElementViewModel; }
            set
            {
                if (Equals(_messageWindowElementViewModel, value))
                    return;

                _messageWindowElementViewModel = value;
                this.RaisePropertyChanged(() => MessageWindowElementViewModel);
            }
        }

        ElementPlacement? SpeakButtonElementPlacement
        {
            get { return _speakButtonElementPlacement; }
            set
            {
                // Compared by reference, so assigning the same placement again neither
                // resubscribes nor refreshes.
                if (ReferenceEquals(_speakButtonElementPlacement, value))
                    return;

                // The previous placement's Visible subscription is dropped first, so a replaced
                // button can no longer change the flag.
                _visibilityChangedSubscription?.Dispose();
                _visibilityChangedSubscription = null;

                _speakButtonElementPlacement = value;
                this.RaisePropertyChanged(() => SpeakButtonElementPlacement);

                if (_speakButtonElementPlacement != null)
                {
                    _visibilityChangedSubscription = _speakButtonElementPlacement.SafeWeakSubscribe<bool>(
                        nameof(ElementPlacement.Visible),
                        OnSpeakButtonVisibilityChanged);
                }

                // Refreshes at once for the new value; when the value is null the window's
                // SpeakButtonVisible becomes false.
                OnSpeakButtonVisibilityChanged(null, null);
            }
        }

        protected override IElementViewModel FactoryElementViewModel(
            GridElementViewModel parent, IElement model)
        {
            // Ghost buttons are tested first and get their own view model, so they never reach the
            // message window or button branches.
            if (model.TryGetAs<GhostButton>(out var ghostButton))
            {
                return new MessageBarGhostButtonViewModel(parent, ghostButton);
            }

            if (model.ElementType == ElementType.MessageWindow)
            {
                // The base factory's result is cast, which throws if it is not a
                // MessageWindowElementViewModel; the refresh then applies any speak button
                // placement found earlier.
                MessageWindowElementViewModel = (MessageWindowElementViewModel)base.FactoryElementViewModel(parent, model);
                RefreshSpeakButtonVisible();
                return MessageWindowElementViewModel;
            }
            
            if (model.ElementType == ElementType.Button)
            {
                // Look for a button with a command sequence that contains a SpeakMessageWindow command.
                // Check if this button is visible in the current context and respond to changes in visibility';
                // this property should be used when setting the visibility of the SpeakButton in the message window
                var elementViewModel = base.FactoryElementViewModel(parent, model);
                if (model.TryGetAs<Button>(out var button))
                {
                    if (button.CommandSequence.Commands.Any(cmd => cmd is SpeakMessageWindow))
                    {
                        // If several buttons match, the last one built wins, because each
                        // assignment replaces the previous placement and its subscription.
                        SpeakButtonElementPlacement = parent.ElementPlacement;
                    }
                }

                return elementViewModel;
            }

            return base.FactoryElementViewModel(parent, model);
        }

        /// <summary>
        /// Both subscriptions are released only when disposing is true, before the base class
        /// disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _gridElementViewModelsSubscription?.Dispose();
                _gridElementViewModelsSubscription = null;

                _visibilityChangedSubscription?.Dispose();
                _visibilityChangedSubscription = null;
            }

            base.Dispose(disposing);
        }

        void OnSpeakButtonVisibilityChanged(object? sender, PropertyChangedEventArgs? args)
        {
            RefreshSpeakButtonVisible();
        }

        void RefreshSpeakButtonVisible()
        {
            if (MessageWindowElementViewModel != null)
            {
                // Without a known placement the speak button is hidden rather than left unchanged.
                MessageWindowElementViewModel.SpeakButtonVisible = SpeakButtonElementPlacement != null && SpeakButtonElementPlacement.Visible;
            }
        }

        void OnGridElementViewModelsCollectionChanged(object? sender, NotifyMappedCollectionChangedEventArgs<GridElementViewModel, GridPosition> eventArgs)
        {
            // Only Removed actions are handled, and only when a removed view model carries the
            // tracked placement.
            if (eventArgs.Action == NotifyMappedCollectionChangedAction.Removed && eventArgs.RemovedItems.Any(vm => vm.ElementPlacement == SpeakButtonElementPlacement))
            {
                SpeakButtonElementPlacement = null;
            }
        }

        IDisposable? _gridElementViewModelsSubscription;

        ElementPlacement? _speakButtonElementPlacement;
        IDisposable? _visibilityChangedSubscription;

        MessageWindowElementViewModel? _messageWindowElementViewModel;
    }


}
