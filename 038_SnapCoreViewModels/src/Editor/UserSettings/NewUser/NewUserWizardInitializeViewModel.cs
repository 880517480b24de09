/*
 * First wizard page, shown while startup checks run, with no back or next button and no progress
 * display. The constructor starts InitializeAsync right away and hands that task to a
 * fire-and-forget helper together with the logger. It also exposes the task as InitializeUserTask
 * so callers can await it. When the checks finish, ActivationRequired is set and the wizard moves
 * on through the given next-page command.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardInitializeViewModel : NewUserWizardPageViewModelBase
{
    private readonly IActivationKeyAppStore _appStore;
    private readonly IMvxCommand _goToNextPage;
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardInitializeViewModel>>();
    public NewUserWizardInitializeViewModel(IMvxCommand goToNextPage)
    : base(null)
    {
        _goToNextPage = goToNextPage;
        // The as-cast yields null when the store has no activation-key support. That null is what
        // later makes SupportsActivation false and skips the key lookup.
        _appStore = CoreIoc.Provider.Resolve<IAppStore>() as IActivationKeyAppStore;
        var rs = CoreIoc.Provider.Resolve<IResourceService>();
        SnapImage = rs.GetImage("WeldeZoIconAndText.png");
        ShowNextButton = ShowBackButton = false;
        NextEnabled = true;

        InitializeUserTask = InitializeAsync();

        Snap.Core.Utilities.TaskExtensions.FireAndForget(InitializeUserTask, _logger);
    }

    public IBritezaImage SnapImage { get; }

    public bool ActivationRequired { get; private set; }

    public override NewUserWizardPageType PageType => NewUserWizardPageType.Initialize;

    public override bool ShowPageProgress => false;

    public Task InitializeUserTask { get; }

    private async Task InitializeAsync()
    {
        var startupInfoTask = GetNewUserWizardStartupInfo();
        // The checks run alongside a 750 ms delay, so the page stays up at least that long even
        // when the checks finish at once. Reading Result does not block, because WhenAll has
        // already completed the task.
        await Task.WhenAll(startupInfoTask, Task.Run(() => Task.Delay(750)));

        var startupInfo = startupInfoTask.Result;
        // Activation is required only when the hardware check is false, the store supports
        // activation and no key is stored. A key that is empty or only whitespace counts as no
        // key.
        ActivationRequired = !startupInfo.IsBritezaDevice
                             && startupInfo.SupportsActivation
                             && !startupInfo.HasActivationKey;
        _goToNextPage?.Execute();
    }

    private async Task<StartupInfo> GetNewUserWizardStartupInfo()
    {
        var isBritezaDevice = CoreIoc.Provider.Resolve<Briteza.HardwareInfo.IHardwareInfoProvider>().GetHardwareInfo().IsTobiiPeltemexHardware();
        var hasKey = false;
        if (_appStore != null)
        {
            hasKey = !string.IsNullOrWhiteSpace(await _appStore.GetActivationKeyAsync());
        }

        return new StartupInfo(isBritezaDevice, _appStore != null, hasKey);
    }

    private class StartupInfo
    {
        public StartupInfo(bool isBritezaDevice, bool supportsActivation, bool hasActivationKey)
        {
            IsBritezaDevice = isBritezaDevice;
            SupportsActivation = supportsActivation;
            HasActivationKey = hasActivationKey;
        }

        public bool IsBritezaDevice { get; }

        public bool SupportsActivation { get; }

        public bool HasActivationKey { get; }
    }
}
