/*
 * Separates voices included with a license from additional ones.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public enum VoiceLicenseFilter
    {
        Included,
        Additional
    }
}
