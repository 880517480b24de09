/*
 * Decides when to ask the wrapped review prompt service for an app review, driven by
 * editing-context change events it subscribes to on construction. Entering edit mode records the
 * undo stack size as a baseline. Leaving the Buttons settings panel triggers a check that needs
 * enough edits since that baseline and enough time since the last prompt. A request waits on a
 * one-second UI timer, then records and saves the prompt time and calls the service.
 */
using System;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;

namespace Snap.Core.Services.Impl
{
    internal sealed class ReviewPromptServiceWrapper : IDisposable
    {
        private static readonly TimeSpan MinTimeBetweenPrompts = TimeSpan.FromDays(30);
        private static readonly TimeSpan ShortTimeBetweenPrompts = TimeSpan.FromMinutes(2);
        private static readonly int MinEditsPerSession = 10;
        private static readonly int TimerDelayMs = 1000;


        private readonly IGlobalSettings _globalSettings;
        private readonly IMainThreadDispatcher _mainThreadDispatcher;
        private readonly IEditingContextService _editingContextService;
        private readonly IReviewPromptService _reviewPromptService;
        private readonly IUserService _userService;
        private bool _reviewPending;
        private int _startUndoStackCountForCurrentEditModeSession;

        public ReviewPromptServiceWrapper(IReviewPromptService reviewPromptService)
        {
            _reviewPromptService = reviewPromptService;
            // These dependencies are resolved from the container at construction, so they must
            // already be registered.
            _userService = CoreIoc.Provider.Resolve<IUserService>();
            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
            _editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
            _editingContextService.EditingContextAboutToChange += OnEditingContextAboutToChange;
        }

        /// <summary>
        /// Thirty days normally; two minutes only when power-user mode and its short review time
        /// option are both on.
        /// </summary>
        private TimeSpan TimeBetweenPrompts => (_globalSettings.PowerUser.IsEnabled && _globalSettings.PowerUser.UseShortReviewPromptTime) ? ShortTimeBetweenPrompts : MinTimeBetweenPrompts;

        public void Dispose()
        {
            // Removes the handler added in the constructor; without this call the edit service
            // keeps this wrapper subscribed.
            _editingContextService.EditingContextAboutToChange -= OnEditingContextAboutToChange;
        }

        private bool CanPromptNow()
        {
            // A stored minimum date means no prompt time is recorded yet. The first check seeds it
            // with the estimated install time and declines, so the earliest prompt waits a full
            // interval after install.
            if (_globalSettings.Breadcrumbs.LastReviewPromptUtc.Equals(DateTime.MinValue.ToUniversalTime()))
            {
                _globalSettings.Breadcrumbs.LastReviewPromptUtc = _reviewPromptService.GetEstimatedAppInstallTimeUtc();
                _globalSettings.Save(true);
                return false;
            }

            var currentPageSet = ((IPageSetManagement)_userService.CurrentUser)?.PageSet;
            if (currentPageSet == null)
            {
                return false;
            }

            if (currentPageSet.Mode == PageSetMode.Edit)
            {
                // Edits are the growth of the undo stack since the baseline: baseline 4 and count
                // 15 give 11, which meets the minimum of 10. Undone edits shrink the count. If the
                // editor or context is null, the result is null and the comparison below is false.
                var editsThisSession = currentPageSet.Editor?.EditingContext?.UndoStackCount - _startUndoStackCountForCurrentEditModeSession;
                if ((editsThisSession >= MinEditsPerSession) && (DateTime.UtcNow - _globalSettings.Breadcrumbs.LastReviewPromptUtc >= TimeBetweenPrompts))
                {
                    return true;
                }
            }

            return false;
        }

        private void RequestReview()
        {
            // Stops a second timer from starting while one is pending; the flag clears only after
            // the timer fires.
            if (_reviewPending)
            {
                return;
            }

            _reviewPending = true;

            // Delay the review prompt to allow any modals related to show to be completely removed from the screen.
            var uiTimer = new UITimer(_mainThreadDispatcher);
            uiTimer.Start(TimerDelayMs, () =>
            {
                uiTimer.Dispose();

                // The time is recorded and saved before the service call, so the interval restarts
                // from this moment.
                _globalSettings.Breadcrumbs.LastReviewPromptUtc = DateTime.UtcNow;

                _globalSettings.Save(true);

                _reviewPromptService.RequestReview();
                _reviewPending = false;
            });
        }

        private void OnEditingContextAboutToChange(object sender, EditingContextChangeArgs args)
        {
            if (args.Type == EditingContextChangeType.Mode)
            {
                if (((EditingContextModeChangedArgs)args).NewMode == PageSetMode.Edit)
                {
                    // The baseline falls back to 0 when there is no user, page set, editor or
                    // context.
                    _startUndoStackCountForCurrentEditModeSession = ((IPageSetManagement)_userService.CurrentUser)?.PageSet?.Editor?.EditingContext?.UndoStackCount ?? 0;
                }
            }
            else if (args.Type == EditingContextChangeType.SettingsPanel)
            {
                // Any new panel mode other than Buttons counts as leaving the settings edit, so a
                // switch between two non-Buttons modes also triggers a check.
                if (((EditingContextSettingsPanelChangedArgs)args).NewPanelMode != EditorPanelMode.Buttons)
                {
                    // Settings edit mode finished - so maybe request a review.
                    if (CanPromptNow())
                    {
                        RequestReview();
                    }
                }
            }
        }
    }
}
