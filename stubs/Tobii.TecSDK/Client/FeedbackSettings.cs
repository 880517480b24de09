// Stand-in for the TecSDK eye-tracker client SDK: gaze feedback drawing; null values are unset.
using System.Windows.Media;

namespace Tobii.TecSDK.Client
{
    public class FeedbackSettings
    {
        public Color? FeedbackColor { get; set; }

        public double? FeedbackSize { get; set; }

        public DwellFeedbackType? DwellFeedbackType { get; set; }

        public StaticFeedbackType? StaticFeedbackType { get; set; }
    }
}
