// Stand-in for the TecSDK eye-tracker client SDK: the screen edge the system control window docks to.
namespace Tobii.TecSDK.Client
{
    public enum DockSide
    {
        Left,
        Right
    }
}
