/*
 * Contract each new-user wizard page implements to report its type and chrome flags and to be told
 * when it leaves.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public interface INewUserWizardPage
    {
        NewUserWizardPageType PageType { get; }

        bool ShowPageProgress { get; }

        bool ShowExitButton { get; }

        void OnPageDisappeared();
    }
}
