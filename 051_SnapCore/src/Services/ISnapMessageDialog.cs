using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// A message dialog whose title, message and two buttons are given as localization keys.
    /// Each With method returns the same dialog, so the calls chain.
    /// </summary>
    public interface ISnapMessageDialog
    {
        ISnapMessageDialog WithTitleKey(string titleKey);

        ISnapMessageDialog WithMessageTextKey(string messageTextKey);

        ISnapMessageDialog WithAcceptButtonTextKey(string acceptButtonTextKey);

        ISnapMessageDialog WithCancelButtonTextKey(string cancelButtonTextKey);

        /// <summary>
        /// True when the user accepts, false when the dialog is cancelled.
        /// </summary>
        Task<bool> ShowAsync();
    }
}
