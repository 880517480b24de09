/*
 * Presents one restore point, identified only by its UTC tick count, with a localized title, a
 * saved-at text and an action image. The image switches to a spinner while RestoreInProgress is
 * set. Equality and hash code use UtcTicks alone, so two instances for the same moment compare
 * equal whatever command they carry.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using PropertyChanged;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Common;

namespace Snap.Core.Models
{
    /// <summary>
    /// Immutable view model for restore page sets.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class RestorePointInfo : IEquatable<RestorePointInfo>, ILocalizable
    {
        private readonly IBritezaImage _inProgressImage;
        private readonly IBritezaImage _restoreImage;

        public RestorePointInfo([NotNull] long utcTicks, [CanBeNull] ICommand restoreCommand)
        {
            UtcTicks = utcTicks;
            RestoreCommand = restoreCommand;

            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // The layout direction is read once here, so the right-to-left image choice does not
            // follow a later direction change.
            _restoreImage = resourceService.GetImage(SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft? "sync_revert_rtl.emf" : "sync_revert.emf");
            _inProgressImage = resourceService.GetImage("sync_restore_spinner.emf");
            
            Localize();
        }

        public long UtcTicks { get; }

        public ICommand RestoreCommand { get; }

        public string RestoreTitle { get; private set; }

        public string DateTimeText { get; private set; }

        public bool RestoreInProgress { get; set; }

        public IBritezaImage RestoreActionImage => !RestoreInProgress ? _restoreImage : _inProgressImage;

        public bool Equals(RestorePointInfo other)
        {
            return other != null && UtcTicks == other.UtcTicks;
        }

        public void Localize()
        {
            RestoreTitle = Strings.Restore;
            // Ticks are treated as UTC and converted to local time; calling Localize again
            // refreshes both strings after a locale change.
            var local = new DateTime(UtcTicks, DateTimeKind.Utc).ToLocalTime();
            DateTimeText = Strings.Saved + " " + local.ToString(Localizer.Instance.CurrentLocale);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RestorePointInfo);
        }

        public override int GetHashCode()
        {
            return UtcTicks.GetHashCode();
        }
    }
}
