namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    /// <summary>
    /// Records which license-key path the user picked among the purchase options.
    /// </summary>
    public enum NewUserWizardPurchaseOption
    {
        /// <summary>
        /// The user selected to activate License key
        /// </summary>
        Activate,
        /// <summary>
        /// The user selected to claim License Key
        /// </summary>
        Claim,
        /// <summary>
        /// The user wants to edit an existing license key
        /// </summary>
        Edit
    }
}
