namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    /// <summary>
    /// Members take implicit values from 0 upward in declaration order, so inserting or reordering
    /// pages changes the number behind every later member. Any stored, serialized or compared
    /// numeric value would then point at a different page. Append new pages, or give members
    /// explicit values.
    /// </summary>
    public enum NewUserWizardPageType
    {
        /// <summary>
        /// EULA / Software License Page
        /// </summary>
        Eula,
        /// <summary>
        /// Initialization Page.
        /// This Page Checks the provision status of the local database.
        /// And either shows the Progression screen while the local database is being provisioned
        /// or automatically proceeds to the next page when the local database is already provisioned
        /// </summary>
        Initialize,
        /// <summary>
        /// This Page Displays Purchase Options.
        /// </summary>
        PurchaseOptions,
        /// <summary>
        /// This page shows the license key activation process, where the user can enter the 
        /// activation key
        /// </summary>
        ActivationKey,
        /// <summary>
        /// This page shows the license key claim process, where the user can enter 
        /// a license key, similar activation
        /// </summary>
        ClaimLogin,
        /// <summary>
        /// This page shows while the application is contacting the central
        /// XConnect service.
        /// </summary>
        Splash,
        Profile,
        /// <summary>
        /// This page displays user Communication Type Selection option
        /// </summary>
        CommunicationType,
        /// <summary>
        /// This page lets the user choose the pageset Category
        /// </summary>
        PageSetCategory,
        /// <summary>
        /// This page lets the user choose the PageSet
        /// </summary>
        PageSet,
        /// <summary>
        /// This page lets the user select to restore a local file
        /// </summary>
        Restore,
        /// <summary>
        /// This page will be shown if an error occurred attempting to select a single local pageset
        /// </summary>
        RestorePageSetError,
        /// <summary>
        /// This page lets the user login
        /// </summary>
        Login,
        /// <summary>
        /// This pages lets the user choose the voice
        /// </summary>
        Voice,
        /// <summary>
        /// This page lets the user choose the type of device
        /// </summary>
        GridSize,
        /// <summary>
        /// This page lets the user choose the access method
        /// </summary>
        AccessMethod,
        /// <summary>
        /// This Page Downloads data from XConnect
        /// </summary>
        Download,
        /// <summary>
        /// This Page does any 'cleanup' operations necessary since the new User 
        /// process does not follow the standard data provisioning methods
        /// </summary>
        Finalize
    }
}
