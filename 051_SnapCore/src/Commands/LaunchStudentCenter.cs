/*
 * A system-scope command that launches a student-center application, optionally straight into a
 * named activity. Two settings drive it: LaunchActivity turns the activity on, and ActivityName
 * holds the name, which the getter hides by returning null while LaunchActivity is off. Label,
 * equality, copying and the launch all read the filtered name, so a name stored while the switch
 * is off has no effect. Each Execute builds a new launcher with the current visible name.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Microsoft.Extensions.Logging;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("LaunchSCCmdNameKey", "LaunchSCCmdDescKey", CommandCategoryType.LaunchApps, true, CommandScope.System)]
    public class LaunchStudentCenter : CommandHandlerGeneric, IButtonAutoPopulator
    {
        private static int DefaultSymbolId = 19348;
        private string _activityName;
        private bool _launchActivity;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<LaunchStudentCenter>>();

        public LaunchStudentCenter()
        {
        }

        public override bool ParticipatesInVisitMode => false;
        
        public override bool ExtendsVisitMode => false;
        public string ActivityName
        {
            get
            {
                // The field itself is kept, so turning LaunchActivity back on brings the earlier
                // name back.
                return LaunchActivity ? _activityName : null;
            }
            set
            {
                // The comparison is ordinal and null-safe, so assigning null over null raises
                // nothing.
                if (string.Equals(_activityName, value))
                {
                    return;
                }

                _activityName = value;
                OnPropertyChanged(CommandHandlerPropertyChange.ActivityName);
            }
        }

        public bool LaunchActivity
        {
            get { return _launchActivity; }
            set
            {
                if (_launchActivity == value)
                {
                    return;
                }
                _launchActivity = value;
                // ActivityName is notified as well, because its visible value depends on this
                // switch.
                OnPropertyChanged(CommandHandlerPropertyChange.ActivityName);
                OnPropertyChanged(CommandHandlerPropertyChange.LaunchActivity);
            }
        }

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // An empty name falls back to the no-activity text, as null does. With the switch on
            // and the name "Math", the localized format string gets "Math" filled in.
            if (string.IsNullOrEmpty(ActivityName))
            {
                return Localizer.Instance.Localize("StudentCenterNoActivity", languageModel.CultureInfo);
            }
            else
            {
                return string.Format(Localizer.Instance.Localize("StudentCenterWithActivityFormat", languageModel.CultureInfo), ActivityName);
            }
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return pageSet.GetImage(0, DefaultSymbolId);
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is LaunchStudentCenter dstCommand))
            {
                return;
            }

            // LaunchActivity is copied first. ActivityName then copies only the visible value, so
            // with the switch off the destination's stored name becomes null.
            dstCommand.LaunchActivity = LaunchActivity;
            dstCommand.ActivityName = ActivityName;
        }

        public override bool Equals(CommandHandler other)
        {
            var targetAsLaunchSC = other as LaunchStudentCenter;
            if (targetAsLaunchSC == null)
            {
                return false;
            }

            if (LaunchActivity != targetAsLaunchSC.LaunchActivity)
            {
                return false;
            }

            // With the switch off, names are ignored, so two instances with different stored names
            // still compare equal.
            if (!LaunchActivity)
            {
                return true;
            }

            if (ActivityName == null && targetAsLaunchSC.ActivityName == null)
            {
                return true;
            }
            // Compares the visible names ordinally; null on only one side means unequal.
            return (ActivityName != null && ActivityName.Equals(targetAsLaunchSC.ActivityName));
        }

        public override void Execute()
        {
            // A new launcher is built per execution with the visible name, which is null when
            // activity launching is off.
            var studentCenter = new LaunchableStudentCenterApplication(ActivityName, null);
            studentCenter.Launch().FireAndForget(_logger);
        }
    }
}
