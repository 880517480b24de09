// Stand-in for the EyeAssist eye-tracker client SDK: what is drawn while dwelling.
namespace TobiiPeltemex.EyeAssist.Client.Interaction
{
    public enum DwellFeedbackType
    {
        DwellOnly,
        DwellWithGaze,
        Gaze
    }
}
