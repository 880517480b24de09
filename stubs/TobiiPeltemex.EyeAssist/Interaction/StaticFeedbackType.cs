// Stand-in for the EyeAssist eye-tracker client SDK: whether the gaze point is shown at rest.
namespace TobiiPeltemex.EyeAssist.Client.Interaction
{
    public enum StaticFeedbackType
    {
        Transparent,
        Visible
    }
}
