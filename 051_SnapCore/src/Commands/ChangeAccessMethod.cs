/*
 * Switches the page-set user's access method, either to a fixed primary method or, when a
 * secondary is set, back and forth between the two. Execute first picks the target method. It then
 * compares the navigation types of the old and new methods: it warns and stops if navigation would
 * become required, and turns on touch and button navigation if navigation would no longer be
 * needed. Finally it saves the user settings and then updates the user.
 */
using System.ComponentModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Briteza.Access;
using UINotifications = Snap.Core.Common.UINotification;
using Snap.Core.Services;
using Snap.Core.Common;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.ChangeAccessMethodCmdNameKey), nameof(Strings.ChangeAccessMethodCmdDescKey),
        CommandCategoryType.AccessMethod, scope: CommandScope.System)]
    public class ChangeAccessMethod : CommandHandler<IPageSet>
    {
        public override bool ParticipatesInVisitMode => false;
        public override bool ExtendsVisitMode => false;

        private AccessMethodType _primaryAccessMethod;

        private AccessMethodType? _secondaryAccessMethod;

        public AccessMethodType PrimaryAccessMethod
        {
            get => _primaryAccessMethod;
            set
            {
                if (_primaryAccessMethod == value)
                {
                    return;
                }

                _primaryAccessMethod = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PrimaryAccessMethod)));
            }
        }

        public AccessMethodType? SecondaryAccessMethod
        {
            get => _secondaryAccessMethod;
            set
            {
                if (_secondaryAccessMethod == value)
                {
                    return;
                }

                _secondaryAccessMethod = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SecondaryAccessMethod)));
            }
        }

        public override void Execute(IPageSet pageSet)
        {
            var user = pageSet?.User;
            
            if (user == null)
            {
                return;
            }

            if (pageSet.ModeSupportsAccessMethod() == false)
            {
                return;
            }

            var lastAccessMethodType = user.AccessMethodType;
            // With a secondary set, the command toggles: if the current method is the primary, it
            // moves to the secondary, otherwise back to the primary. Example: primary A and
            // secondary B with current A gives B, while current B or any other method gives A.
            // Without a secondary it always targets the primary.
            var accessMethodType = SecondaryAccessMethod != null && lastAccessMethodType == PrimaryAccessMethod
                ? SecondaryAccessMethod.Value
                : PrimaryAccessMethod;

            // No change is needed, so nothing is saved.
            if (lastAccessMethodType == accessMethodType)
            {
                return;
            }

            var previousNavType =
                AccessMethodHelper.GetNavigationType(pageSet, lastAccessMethodType,
                    user.Settings.TouchNavigationType);
            var newNavType =
                AccessMethodHelper.GetNavigationType(pageSet, accessMethodType,
                    user.Settings.TouchNavigationType);

            // A switch from a method whose navigation type is None to one whose type is not None
            // only queues a notification, and the settings stay unchanged.
            if (previousNavType == NavigationType.None && newNavType != NavigationType.None)
            {
                var message = UINotifications.Create(Strings.NavigationButtonsRequired);
                var publisher = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
                publisher.QueueNotification(message);
                
                return;
            }

            if (previousNavType != NavigationType.None && newNavType == NavigationType.None)
            {
                // If possible, set navigation type appropriately, such that the user does not
                // lose their ability to navigate simply by switching access methods.
                user.Settings.TouchNavigationType = NavigationType.Both;
                user.Settings.UseButtonNavigation = true;
            }
            
            // The settings are saved before the user's own access method is updated.
            user.Settings.AccessMethodType = accessMethodType;
            user.Settings.Save(true);
            user.AccessMethodType = accessMethodType;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is ChangeAccessMethod newAuditoryScanCommand)
            {
                newAuditoryScanCommand.PrimaryAccessMethod = PrimaryAccessMethod;
                newAuditoryScanCommand.SecondaryAccessMethod = SecondaryAccessMethod;
            }
        }

        public override bool Equals(CommandHandler other)
        {
            // Both methods must match, and a null secondary equals only another null.
            if (other is ChangeAccessMethod acfMethod == false)
            {
                return false;
            }

            return PrimaryAccessMethod == acfMethod.PrimaryAccessMethod &&
                   SecondaryAccessMethod == acfMethod.SecondaryAccessMethod;
        }
    }
}
