/*
 * Shows the user's cached player activity from the Atlas library service on managed buttons: its
 * screenshot, its name, and a disabled state when the button should not be used. The service is
 * read once in the constructor. When the user has no service, StartUpdating never subscribes, but
 * redraws still run and show the no-activity label. Each cache update notification redraws every
 * managed button.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Common;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.Ioc;
using Snap.Core.Locale;

namespace Snap.Core.EntityModel
{
    public class CurrentBoardmakerActivityContentUpdater : ButtonContentUpdater, ILocalizable
    {
        private readonly IAtlasLibraryService _atlasLibraryService;
        private bool _startedUpdating;

        public CurrentBoardmakerActivityContentUpdater(Page ownerPage) : base(ownerPage)
        {
            // Read only once, so a user or service that appears later is not picked up.
            _atlasLibraryService = OwnerPage.PageSet.User?.AtlasLibraryService;
        }

        public override bool ActiveInNonUseMode => true;

        public void Localize()
        {
            UpdateCurrentActivityButtons();
        }

        public override void StartUpdating()
        {
            if (!_startedUpdating && _atlasLibraryService != null)
            {
                _startedUpdating = true;

                _atlasLibraryService.CachedPlayerActivityUpdated += OnCachedPlayerActivityUpdated;
            }

            UpdateCurrentActivityButtons();
        }

        public override void StopUpdating()
        {
            if (_startedUpdating)
            {
                _startedUpdating = false;

                _atlasLibraryService.CachedPlayerActivityUpdated -= OnCachedPlayerActivityUpdated;
            }

            UpdateCurrentActivityButtons();
        }

        protected override bool IsManagedButton(Button button) => button.ActiveContentType == ActiveContentType.CurrentBoardmakerActivity;

        /// <summary>
        /// Ignores the passed activity; the redraw reads the cache again.
        /// </summary>
        private void OnCachedPlayerActivityUpdated(IAtlasLibraryActivity activity)
        {
            UpdateCurrentActivityButtons();
        }


        private void UpdateCurrentActivityButtons()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0) return;

            if (ContentUpdateCancellationToken.IsCancellationRequested) return;

            var currentActivity = _atlasLibraryService?.GetCachedPlayerActivity();
            // Without a service the image is the default value of the screenshot's type.
            var screenshot = _atlasLibraryService != null ? _atlasLibraryService.GetCachedPlayerScreenshot() : default;

            IAtlasLibraryActivity selectedActivity = null;
            var currentActivityPage = OwnerPage.PageSet?.Navigator?.CurrentPage as AtlasLibraryActivityPage;
            if (currentActivityPage != null)
            {
                selectedActivity = currentActivityPage.Model.Activity;
            }

            foreach (var button in ManagedButtons)
            {
                // Disabled on a toolbar page in CopyTo mode, when no activity is cached, or when
                // the navigator's current page already shows the cached activity, matched by Id.
                button.Disabled = (OwnerPage.PageType == PageType.ToolBar && OwnerPage.Mode == PageSetMode.CopyTo)
                                     || currentActivity == null || (selectedActivity != null && selectedActivity.Id == currentActivity.Id);

                button.CurrentImage = screenshot;
                // Falls back to the localized NoCurrentActivityInProgress text when no activity is
                // cached or its name is null.
                button.CurrentLabel = currentActivity?.Name
                                      ?? Localizer.Instance.Localize("NoCurrentActivityInProgress", button.LanguageModel.CultureInfo);
            }
        }
    }
}
