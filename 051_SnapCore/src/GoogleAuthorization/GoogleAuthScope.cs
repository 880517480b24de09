namespace Snap.Core.GoogleAuthorization
{
    /// <summary>
    /// The Google account permissions the program asks for.
    /// </summary>
    public enum GoogleAuthScope
    {
        AssistantSdk,
        AllCloudPlatform
    }
}
