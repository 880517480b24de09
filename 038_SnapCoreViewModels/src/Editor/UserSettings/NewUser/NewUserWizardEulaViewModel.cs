/*
 * Shows the licence agreement as a wizard page whose only action is OK, with back, next and page
 * progress hidden. Pressing OK records acceptance in the global settings and then runs the command
 * the wizard supplied. Localize fills the title, guide and button text and is called from the
 * constructor.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardEulaViewModel : NewUserWizardPageViewModelBase
{
    private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();

    private string guideText;
    private string okButtonText;

    public NewUserWizardEulaViewModel(NewUserWizardViewModel parentWizard, IMvxCommand okCommand) : base(parentWizard)
    {
        ShowBackButton = false;
        ShowNextButton = false;

        NextEnabled = true;

        OkCommand = new MvxCommand(() =>
        {
            // Acceptance is stored before the wizard's command runs.
            _globalSettings.AcceptEula();
            okCommand.Execute();
        });

        Localize();
    }

    public IMvxCommand OkCommand { get; }

    public override bool ShowPageProgress => false;

    public string GuideText
    {
        get => guideText;
        private set
        {
            if (string.Equals(guideText, value, StringComparison.Ordinal))
            {
                return;
            }

            guideText = value;

            RaisePropertyChanged(nameof(GuideText));
        }
    }

    public string OkButtonText
    {
        get => okButtonText;
        private set
        {
            if (string.Equals(okButtonText, value, StringComparison.Ordinal))
            {
                return;
            }

            okButtonText = value;

            RaisePropertyChanged(nameof(OkButtonText));
        }
    }

    public override NewUserWizardPageType PageType => NewUserWizardPageType.Eula;

    public override void Localize()
    {
        base.Localize();

        // Two-line title: agreement heading, newline, then the full app name.
        Title = Locale.Strings.EndUserLicenceAgreement + "\n" + Locale.Strings.FullAppName;
        GuideText = Locale.Strings.EulaNewWizardGuideMessage;
        OkButtonText = Locale.Strings.GenericOK;
    }
}
