namespace Snap.Core.Services
{
    /// <summary>
    /// Shows a message dialog from the core. SnapApplication registers the implementation.
    /// </summary>
    public interface ISnapMessageAlert
    {
        /// <summary>
        /// A new dialog on each read; its texts are set by localization key before it is shown.
        /// </summary>
        ISnapMessageDialog ShowMessageDialog { get; }
    }
}
