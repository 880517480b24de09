namespace Snap.Core.Services
{
    /// <summary>
    /// The eyes the eye tracker follows.
    /// </summary>
    public enum EnabledEye
    {
        Both,
        LeftEye,
        RightEye
    }
}
