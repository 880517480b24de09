/*
 * Tracks whether the user still has unseen "what's new" content, exposes a lightbulb image that
 * switches to the alert version while content is unseen, and opens the What's New dialog on
 * request. The unseen state is mirrored in the LightbulbAnnouncementSeen breadcrumb flag of the
 * global settings, which is saved each time the flag actually flips. The static
 * NotViewedAfterUpdate caches the computed state, so all instances in the process share it and
 * only the first one consults the application info.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using System;
using System.ComponentModel;

namespace Snap.Core.DataModel.Impl
{
    public class LightbulbContentPresenter : INotifyPropertyChanged
    {
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IGlobalSettings _globalSettings;
        private readonly IBritezaImage _lightbulbAlertImage;
        private readonly IBritezaImage _lightbulbImage;

        private bool _hasNewContent;
        private WhatsNewViewModel _whatsNewDialogViewModel;
        /// <summary>
        /// Stays null until a first-run or unseen case is detected. If neither case applies, it
        /// stays null and the next instance recomputes.
        /// </summary>
        private static bool? NotViewedAfterUpdate;

        public LightbulbContentPresenter(IGlobalSettings globalSettings, IDialogPresenter dialogPresenter)
        {
            _dialogPresenter = dialogPresenter;
            _globalSettings = globalSettings;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _lightbulbImage = resourceService.GetImage("lightbulb_white.emf");
            _lightbulbAlertImage = resourceService.GetImage("lightbulb_banana.emf");

            if (!NotViewedAfterUpdate.HasValue)
            {
                InitializeHasNewContent();
            } 
            else 
            {
                // Assigning through the setter also runs PersistBreadcrumb, so the settings flag
                // is brought in line with the cached value.
                HasNewContent = NotViewedAfterUpdate.GetValueOrDefault(true);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBritezaImage LightbulbImage => HasNewContent ? _lightbulbAlertImage : _lightbulbImage;

        /// <summary>
        /// The setter has no equality check, so each assignment raises both notifications and calls
        /// PersistBreadcrumb, even for an unchanged value.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        private bool HasNewContent
        {
            get => _hasNewContent;
            set
            {
                _hasNewContent = value;
                // LightbulbImage is derived from HasNewContent, so bindings to it must be told
                // separately.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LightbulbImage)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasNewContent)));
                PersistBreadcrumb(!_hasNewContent);
            }
        }

        public void ShowContent(IPageSetDescriptor currentPageSet, Action onClosed)
        {
            // The setter runs first, marking the breadcrumb as seen; then false is cached
            // statically, so later instances also start without the alert.
            NotViewedAfterUpdate = HasNewContent = false;
            ShowWhatsNew(currentPageSet, onClosed);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void InitializeHasNewContent()
        {
            var appInfo = CoreIoc.Provider.Resolve<IApplicationInfo>();
            if (appInfo.IsFirstRun())
            {
                // A fresh install has nothing new to announce, so the announcement counts as seen.
                NotViewedAfterUpdate = HasNewContent = false;
            }
            else if (appInfo.IsFirstRunAfterUpdate() ||
                    !_globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.LightbulbAnnouncementSeen)) 
            {
                // This also clears the seen flag after an update, so an announcement read in an
                // earlier version shows again.
                NotViewedAfterUpdate = HasNewContent = true;
            }
        }

        private void ShowWhatsNew(IPageSetDescriptor currentPageSet, Action onClosed)
        {
            // The close callback captures this presenter, closes the dialog, drops the reference
            // and then calls onClosed, which must not be null.
            _whatsNewDialogViewModel = new WhatsNewViewModel(currentPageSet, _ =>
            {
                _dialogPresenter.CloseDialog(_whatsNewDialogViewModel);
                _whatsNewDialogViewModel = null;
                onClosed.Invoke();
            });
            
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_whatsNewDialogViewModel, null));
        }

        private void PersistBreadcrumb(bool hasBeenRead)
        {
            // Each Save happens only when the flag really changes: with hasBeenRead true and the
            // flag already set, neither branch runs.
            if (hasBeenRead && !_globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.LightbulbAnnouncementSeen))
            {
                _globalSettings.Breadcrumbs.Flags |= BreadcrumbFlags.LightbulbAnnouncementSeen;
                _globalSettings.Save(true);
            }
            else if (!hasBeenRead && _globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.LightbulbAnnouncementSeen))
            {
                _globalSettings.Breadcrumbs.Flags &= ~BreadcrumbFlags.LightbulbAnnouncementSeen;
                _globalSettings.Save(true);
            }
        }
    }
}
