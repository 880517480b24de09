namespace PelteMex.AppManager
{
    /// <summary>
    /// The mode the application's UI starts a project in.
    /// </summary>
    public enum AppUIMode
    {
        Design
    }
}
