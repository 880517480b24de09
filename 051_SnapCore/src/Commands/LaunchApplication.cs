/*
 * A system-scope command that launches a configurable application. The Application property is the
 * whole configuration: label, icon, validity, screen-change result, copying and equality all
 * depend on it. With no application set, the command is invalid, reports no screen change, and
 * launching does nothing. Execute starts the launch asynchronously and does not wait for it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command("LaunchApplicationCmdNameKey", "LaunchApplicationCmdDescKey", CommandCategoryType.LaunchApps, false, CommandScope.System)]
    public class LaunchApplication : CommandHandlerGeneric, IButtonAutoPopulator
    {
        private LaunchableApplication _application;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<LaunchApplication>>();

        public LaunchApplication()
        {
        }

        public override bool ParticipatesInVisitMode => true;
        
        public override bool ExtendsVisitMode => false;
        public LaunchableApplication Application
        {
            get { return _application; }
            set
            {
                // Uses the static object.Equals, so notification happens only when the value
                // really changes.
                if (Equals(_application, value))
                {
                    return;
                }
                _application = value;
                OnPropertyChanged(CommandHandlerPropertyChange.Application);
            }
        }

        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Returns null, not an empty label, when no application is set.
            return Application?.GetAutoPopulateLabel(languageModel);
        }

        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Application?.GetIcon();
        }
        public override bool WillChangeScreen(Button button)
        {
            return (Application != null);
        }

        public override bool IsValid(IPageSet pageSet)
        {
            return Application != null;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            // With no application on this side, the destination keeps whatever application it
            // already had instead of being cleared.
            if (!(dstCommandHandler is LaunchApplication dstCommand) || Application == null)
            {
                return;
            }

            dstCommand.Application = Application.DeepCopy();
        }

        public override bool Equals(CommandHandler other)
        {
            var targetAsLaunchApp = other as LaunchApplication;
            if (targetAsLaunchApp == null)
            {
                return false;
            }

            // Two handlers with no application are equal, while one with and one without are not.
            if (Application == null && targetAsLaunchApp.Application == null)
            {
                return true;
            }

            // When only this side is null the result is false; otherwise the application's own
            // Equals decides.
            return Application != null && Application.Equals(targetAsLaunchApp.Application);
        }

        public override void Execute()
        {
            // The task from ExecuteAsync is not awaited; it is handed to FireAndForget with the
            // logger.
            ExecuteAsync().FireAndForget(_logger);
        }

        private async Task ExecuteAsync()
        {
            if (Application != null)
            {
                await Application?.Launch();
            }
        }

    }
}
