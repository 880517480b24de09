/*
 * Keeps VocabularyPlannerState buttons in step with the page set's VocabPlannerEnabled flag.
 * StartUpdating opens one weak subscription on the page set and refreshes. StopUpdating disposes
 * the subscription and refreshes again. Localize, StartUpdating, StopUpdating and the change
 * handler all call UpdateVocabularyPlannerStateButtons, which chooses each button's image from the
 * planner state, its page type and whether it carries a ToggleVocabularyPlanner command, and its
 * label from the planner state and that command.
 */
using System;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using Snap.Core.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Manages buttons bound to the <see cref="ToggleVocabularyPlanner"/> command.
    /// </summary>
    public class VocabularyPlannerStateContentUpdater : ButtonContentUpdater, ILocalizable
    {
        [CanBeNull] private IResourceService _resourceService;
        /// <summary>
        /// Null means not subscribed; StartUpdating subscribes only while this is null.
        /// </summary>
        [CanBeNull] private IDisposable _vocabPlannerStateChangedSubscription;

        /// <summary>
        /// Creates a new updater for buttons on <paramref name="ownerPage" />.
        /// </summary>
        public VocabularyPlannerStateContentUpdater(Page ownerPage) : base(ownerPage)
        {
        }

        [NotNull]
        private IResourceService ResourceService
        {
            // Resolved from the container on first use and cached on this instance.
            get { return _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>()); }
        }

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize()
        {
            UpdateVocabularyPlannerStateButtons();
        }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            if (_vocabPlannerStateChangedSubscription == null)
            {
                // nameof here yields just the property name VocabPlannerEnabled, which selects the
                // notifications passed to the handler.
                _vocabPlannerStateChangedSubscription = OwnerPage.PageSet.SafeWeakSubscribe<bool>
                (
                    nameof(OwnerPage.PageSet.VocabPlannerEnabled),
                    OnVocabularyPlannerStateChanged
                );
            }
            // Refresh immediately so buttons match the current planner state.
            UpdateVocabularyPlannerStateButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            // Dispose and clear the handle so StartUpdating can subscribe again.
            _vocabPlannerStateChangedSubscription?.Dispose();
            _vocabPlannerStateChangedSubscription = null;
            UpdateVocabularyPlannerStateButtons();
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        protected override bool IsManagedButton(Button button) => button.ActiveContentType == Common.ActiveContentType.VocabularyPlannerState;

        private void OnVocabularyPlannerStateChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateVocabularyPlannerStateButtons();
        }

        private void UpdateVocabularyPlannerStateButtons()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0)
            {
                return;
            }

            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The planner flag is read once and applied to every managed button.
            var isVocabularyPlannerOn = OwnerPage.PageSet.VocabPlannerEnabled;
            foreach (var button in ManagedButtons)
            {
                // Toggle buttons show the action they would perform; buttons without the command
                // show the current state.
                var hasToggleVocabPlannerCommand = button.CommandSequence.Commands.Any((c => c is ToggleVocabularyPlanner));
                string imgKey;
                string labelKey;

                // With the planner on, a toggle button on a content page gets
                // vocab_planner_off_pcs.emf and a state button gets
                // vocab_planner_on_state_pcs.emf; with it off, vocab_planner_on_pcs.emf and
                // vocab_planner_off_state_pcs.emf.
                if (isVocabularyPlannerOn)
                {
                    // On a MessageBar page the image depends only on the planner state, not on the
                    // toggle command.
                    if (button.Page.PageType == PageType.MessageBar)
                    {
                        imgKey = "vocab_planner_off_mb.emf";
                    }
                    else
                    {
                        imgKey = hasToggleVocabPlannerCommand ? "vocab_planner_off_pcs.emf" : "vocab_planner_on_state_pcs.emf";
                    }
                    // Labels depend on the toggle command on every page type, including the
                    // message bar.
                    labelKey = hasToggleVocabPlannerCommand ? "VocabularyFilterDisable" : "VocabularyFilterEnabled";
                }
                else
                {
                    if (button.Page.PageType == PageType.MessageBar)
                    {
                        imgKey = "vocab_planner_on_mb.emf";
                    }
                    else
                    {
                        imgKey = hasToggleVocabPlannerCommand ? "vocab_planner_on_pcs.emf" : "vocab_planner_off_state_pcs.emf";
                    }
                    labelKey = hasToggleVocabPlannerCommand ? "VocabularyFilterEnable" : "VocabularyFilterDisabled";
                }
                // Each button's label uses its own culture, so mixed-language pages localize per
                // button.
                button.CurrentImage = ResourceService.GetImage(imgKey);
                button.CurrentLabel = labelKey.Localize(button.LanguageModel.CultureInfo);
                // This checks the owner page's mode, not the button's page. Every managed button
                // is disabled outside Use mode or when the page set lacks planner capability.
                button.Disabled = !OwnerPage.PageSet.HasVocabPlannerCapability || OwnerPage.Mode != PageSetMode.Use;
            }
        }
    }
}
