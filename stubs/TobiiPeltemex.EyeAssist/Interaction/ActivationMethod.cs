// Stand-in for the EyeAssist eye-tracker client SDK: how a gaze target is activated.
namespace TobiiPeltemex.EyeAssist.Client.Interaction
{
    public enum ActivationMethod
    {
        Disabled,
        Dwell,
        Blink,
        SwitchPress
    }
}
