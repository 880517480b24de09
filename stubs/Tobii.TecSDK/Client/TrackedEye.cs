// Stand-in for the TecSDK eye-tracker client SDK: which eye the tracker follows.
namespace Tobii.TecSDK.Client
{
    public enum TrackedEye
    {
        Both,
        Left,
        Right
    }
}
