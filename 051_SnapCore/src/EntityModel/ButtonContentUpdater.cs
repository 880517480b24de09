using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.WeakSubscription;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// The abstract base class for content updater implementations, which provide selective handling of updating button content for volatile button types at regular intervals
    /// </summary>
    public abstract class ButtonContentUpdater : IDisposable
    {
        #region Private Members

        private bool _active;
        private CancellationTokenSource _cts;

        /// <summary>
        /// Protected member for allowing derived types to easily check when the active state changes
        /// </summary>
        protected CancellationToken ContentUpdateCancellationToken;

        #endregion

        #region Implementation

        // abstract members
        /// <summary>
        /// Called when content updates should start (because the owner page is in use or because we're in design mode and the content updater wants to be run in design mode)
        /// </summary>
        public abstract void StartUpdating();

        /// <summary>
        /// Called when content updates should stop (because the owner page is no longer in use)
        /// </summary>
        public abstract void StopUpdating();

        /// <summary>
        /// Called with the results of applying a LINQ <c>Where</c> filter to the buttons from the owner page, to determine whether the button is managed by the override
        /// </summary>
        /// <param name="button">The button to consider for filtering</param>
        /// <returns></returns>
        protected abstract bool IsManagedButton(Button button);

        #endregion

        #region Public Interface

        /// <summary>
        /// Constructs a <c>ButtonContentUpdater</c> instance associated with the provided <paramref name="ownerPage"/>
        /// </summary>
        /// <param name="ownerPage">The owner page instance associated with this content updater</param>
        protected ButtonContentUpdater(Page ownerPage)
        {
            OwnerPage = ownerPage;
        }

        /// <summary>
        /// The owner page for this updater
        /// </summary>
        public Page OwnerPage { get; }

        /// <summary>
        /// The set of buttons managed by this updater
        /// </summary>
        public List<Button> ManagedButtons { get; private set; }

        /// <summary>
        /// The active state of this updater (set to <c>true</c> to have the updater perform whatever updates it should when the owner page is visible on screen, set to <c>false</c> otherwise)
        /// </summary>
        public bool Active
        {
            get => _active;
            set
            {
                // Setting the current value again does nothing, so StartUpdating is never run
                // twice in a row and no second subscription is made.
                if (_active == value) return;

                if (value)
                {
                    // A cancelled token source cannot be reused, so each activation gets a new
                    // one. It must exist before StartUpdating, because the update methods check
                    // its token.
                    _cts = new CancellationTokenSource();
                    ContentUpdateCancellationToken = _cts.Token;

                    StartUpdating();
                }
                else
                {
                    // Cancel first so that event callbacks still queued skip their update before
                    // StopUpdating restores or unsubscribes.
                    _cts?.Cancel();
                    _cts?.Dispose();
                    _cts = null;

                    StopUpdating();
                }

                // The flag changes only after StartUpdating or StopUpdating has run, so during
                // those calls Active still reads the old value.
                _active = value;
            }
        }

        /// <summary>
        /// An updater may optionally flag itself as one that should not be automatically turned on / off in design mode but should instead be turned on / off externally because it's doing something that would affect the editing of the message space in that mode
        /// </summary>
        public virtual bool ActiveInNonUseMode => false;

        #endregion

        #region IDisposable Support
        
        /// <summary>
        /// Standard dispose pattern implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Wrapper methods

        /// <summary>
        /// Sets the <see cref="ManagedButtons"/> property based on the provided set of candidate buttons
        /// </summary>
        /// <param name="candidateButtons">The candidate buttons provided by the owner page</param>
        public void UpdateManagedButtons(IEnumerable<Button> candidateButtons = null) => ManagedButtons = candidateButtons?.Where(IsManagedButton).ToList();

        /// <summary>
        /// Forces content to update for all managed buttons
        /// </summary>
        public virtual void Refresh()
        {
            // Refresh does not change Active or the token. With no managed buttons left, it runs
            // the stop path instead.
            if (ManagedButtons.Any()) StartUpdating();
            else StopUpdating();
        }

        #endregion

        /// <summary>
        /// Standard dispose pattern implementation (within the scope here refers to ensuring any long-standing event subscriptions are disposed)
        /// </summary>
        /// <param name="disposing">Set to <c>true</c> if <see cref="Dispose()"/> is currently being invoked explicitly (by user code).
        /// Set to <c>false</c> from the finalizer (though generally we don't want a finalizer implemented from this class) and is never set to <c>false</c> anyway</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose of an active updater has anything to release. An inactive
            // one has already been stopped through Active.
            if (!(disposing && _active)) return;
            
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;

            StopUpdating();

            _active = false;
        }
    }

    /// <summary>
    /// Button content type updater for grammar buttons (which need to adjust button content based on inflection state)
    /// </summary>
    public class GrammarButtonContentUpdater : ButtonContentUpdater
    {
        /// <summary>
        /// Constructs a grammar button content updater for the provided <paramref name="ownerPage"/>
        /// </summary>
        /// <param name="ownerPage">The parent page for this updater</param>
        public GrammarButtonContentUpdater(Page ownerPage) : base(ownerPage)
        {
        }

        /// <summary>
        /// Filter button types to grammar buttons
        /// </summary>
        /// <param name="button">The button in question</param>
        /// <returns>True if the button is a grammar button (or a legacy implied subject button, handled the same way)</returns>
        protected override bool IsManagedButton(Button button)
        {
            // Buttons with an empty or whitespace-only label are not managed, even when they are
            // grammar buttons.
            return (button.ContentType == ButtonContentType.Grammar || button.ContentType == ButtonContentType.ImpliedSubject) && !string.IsNullOrWhiteSpace(button.Label);
        }

        /// <summary>
        /// Semi-standard implementation of <c>StartUpdating</c>: For grammar buttons, we also track inflection state here to update the button labels as the message changes
        /// </summary>
        public override void StartUpdating()
        {
            _inflectionStateChangedSubscription?.Dispose();
            _inflectionStateChangedSubscription = OwnerPage.PageSet.MessageWindow.SubscribeInflectionStateChanged((sender, args) =>
            {
                UpdateGrammarButtons();
            });

            // Update once now so labels match the current message without waiting for the first
            // inflection change.
            UpdateGrammarButtons();
        }

        /// <inheritdoc cref="ButtonContentUpdater.StopUpdating"/>
        public override void StopUpdating()
        {
            _inflectionStateChangedSubscription?.Dispose();
            _inflectionStateChangedSubscription = null;

            // Reset puts the labels back. It still runs after cancellation, because the token
            // check below is skipped on reset.
            UpdateGrammarButtons(true);
        }

        private IDisposable _inflectionStateChangedSubscription;
        
        private void UpdateGrammarButtons(bool reset = false)
        {
            // Inflection events that arrive after deactivation are ignored. A reset is never
            // skipped.
            if (!reset && ContentUpdateCancellationToken.IsCancellationRequested) return;

            var activeMessageWindowVisible = OwnerPage.PageSet.ActiveMessageWindowVisible;
            var messageWindow = OwnerPage.PageSet.MessageWindow;

            // This cast relies on IsManagedButton. Every managed button must have a
            // GrammarButtonHandler, or the cast throws.
            foreach (var button in ManagedButtons.Select(b => b.ContentTypeHandler).Cast<Button.GrammarButtonHandler>())
            {
                // The setting is looked up per button, since buttons on one page may use different
                // language models. A missing model passes a null name.
                var languageModelAutomorphologyEnabled = OwnerPage.PageSet.LanguageSettingsCollection.GetAutomorphGrammarButtonsEnabled(button.OwnerButton?.LanguageModel?.Name);

                // Automorphology applies only when the active message window is visible and the
                // button's language enables it.
                var automorphPlusEnabled = activeMessageWindowVisible && languageModelAutomorphologyEnabled;

                button.UpdateCurrentLabel(messageWindow, reset, automorphPlusEnabled);
            }
        }
    }

    /// <summary>
    /// Content type updater for inflector buttons which need to update in response to message window events parsed to idle state
    /// </summary>
    public class InflectorButtonContentUpdater : ButtonContentUpdater
    {
        /// <summary>
        /// Constructs an inflector button updater for the provided <paramref name="ownerPage"/>
        /// </summary>
        /// <param name="ownerPage">The parent page for this updater</param>
        public InflectorButtonContentUpdater(Page ownerPage) : base(ownerPage)
        {
        }
        
        /// <summary>
        /// Filter button types to deferred static inflector buttons
        /// </summary>
        /// <param name="button">The button in question</param>
        /// <returns>True if the button is a deferred inflector button</returns>
        protected override bool IsManagedButton(Button button)
        {
            if (button.ContentType != ButtonContentType.Inflector) return false;

            // Only deferred buttons (PreInflect false) are managed. Pre-inflected buttons are left
            // out.
            return button.ContentTypeHandler is Button.InflectorButtonHandler inflHandler && !inflHandler.PreInflect;
        }

        /// <summary>
        /// Semi-standard implementation: for deferred static inflector buttons, we additionally track inflection state to apply / rollback inflected labels as needed
        /// </summary>
        public override void StartUpdating()
        {
            _inflectionStateChangedSubscription?.Dispose();
            _inflectionStateChangedSubscription = OwnerPage.PageSet.MessageWindow.SubscribeInflectionStateChanged((sender, args) =>
            {
                // Every inflection change applies labels again, in the active mode.
                UpdateInflectorButtons(true);
            });

            // Apply once now so labels match the current message before any event arrives.
            UpdateInflectorButtons(true);
        }

        /// <inheritdoc cref="ButtonContentUpdater.StopUpdating"/>
        public override void StopUpdating()
        {
            _inflectionStateChangedSubscription?.Dispose();
            _inflectionStateChangedSubscription = null;

            // False rolls back the inflected labels. The token check in UpdateInflectorButtons is
            // skipped for false, so this runs after cancellation.
            UpdateInflectorButtons(false);
        }

        private IDisposable _inflectionStateChangedSubscription;

        private void UpdateInflectorButtons(bool active)
        {
            // Late inflection events after deactivation are ignored. Rollback always runs.
            if (active && ContentUpdateCancellationToken.IsCancellationRequested) return;

            foreach (var inflectorHandler in ManagedButtons.Select(b => b.ContentTypeHandler).Cast<Button.InflectorButtonHandler>())
            {
                inflectorHandler.UpdateIfNecessary(active);
            }
        }
    }

    /// <summary>
    /// Content type updater for dynamic keyboard buttons
    /// </summary>
    public class KeyboardButtonContentUpdater : ButtonContentUpdater
    {
        /// <summary>
        /// Constructs a keyboard button updater for the provided <paramref name="ownerPage"/>
        /// </summary>
        /// <param name="ownerPage">The parent page for this updater</param>
        public KeyboardButtonContentUpdater(Page ownerPage) : base(ownerPage)
        {
        }

        /// <summary>
        /// Semi-standard implementation: for keyboard buttons, we additionally monitor keyboard shift state to apply keyboard shift modifiers to the button labels if need be
        /// </summary>
        public override void StartUpdating()
        {
            _keyboardStateChangedSubscription?.Dispose();
            _keyboardStateChangedSubscription = OwnerPage.PageSet.MessageWindow.SafeWeakSubscribe<Briteza.LanguageModel.Core.KeyboardControlState>(nameof(IMessageWindow.KeyboardState), OnKeyboardStateChanged);

            // Call the handler directly once so keys show the current shift state right away. The
            // event args are built here only to match the handler signature.
            OnKeyboardStateChanged(OwnerPage.PageSet.MessageWindow, new PropertyChangedEventArgs(nameof(IMessageWindow.KeyboardState)));
        }

        private void OnKeyboardStateChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateKeyboardButtons();
        }

        /// <inheritdoc cref="ButtonContentUpdater.StopUpdating"/>
        public override void StopUpdating()
        {
            // Labels are not reset here. CurrentLabel keeps the last modified value after
            // stopping.
            _keyboardStateChangedSubscription?.Dispose();
            _keyboardStateChangedSubscription = null;
        }

        /// <summary>
        /// Managed buttons are keyboard buttons whose handler specifies the behavior of a regular key
        /// </summary>
        /// <param name="button">The button in question</param>
        /// <returns>True, if the button matches the criteria</returns>
        protected override bool IsManagedButton(Button button)
        {
            // For any other handler type, the 'as' gives null, the Key comparison is false, and
            // the button is not managed.
            return button.ContentType == ButtonContentType.Keyboard &&
                   (button.ContentTypeHandler as Button.KeyboardButtonHandler)?.Key == KeyType.RegularKey;
        }

        private IDisposable _keyboardStateChangedSubscription;

        private void UpdateKeyboardButtons()
        {
            if (ContentUpdateCancellationToken.IsCancellationRequested) return;

            var keyboardState = OwnerPage.PageSet.MessageWindow.KeyboardState;

            foreach (var button in ManagedButtons.Where(b => b.ContentTypeHandler is Button.KeyboardButtonHandler))
            {
                // Modifiers are always applied to the base Label, never to CurrentLabel. Repeated
                // shift changes therefore do not stack.
                button.CurrentLabel = button.LanguageModel.KeyboardKeyModifier.ApplyModifiers(button.Label, keyboardState);
            }
        }
    }
}
