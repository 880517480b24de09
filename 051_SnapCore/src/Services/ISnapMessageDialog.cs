using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// A message dialog whose texts are given as localization keys; each With call returns the
    /// same dialog.
    /// </summary>
    public interface ISnapMessageDialog
    {
        ISnapMessageDialog WithTitleKey(string titleKey);

        ISnapMessageDialog WithMessageTextKey(string messageTextKey);

        ISnapMessageDialog WithAcceptButtonTextKey(string acceptButtonTextKey);

        ISnapMessageDialog WithCancelButtonTextKey(string cancelButtonTextKey);

        /// <summary>
        /// True when the user accepted, false when the dialog was cancelled.
        /// </summary>
        Task<bool> ShowAsync();
    }
}
