namespace Snap.Core.Services
{
    /// <summary>
    /// Shows the app's message alerts.
    /// </summary>
    public interface ISnapMessageAlert
    {
        /// <summary>
        /// A new message dialog, to be set up and then shown.
        /// </summary>
        ISnapMessageDialog ShowMessageDialog { get; }
    }
}
