// Stand-in for the TecSDK eye-tracker client SDK: switch click timings; null values are unset.
namespace Tobii.TecSDK.Client
{
    public class SwitchSettings
    {
        public int? ClickPressDurationMs { get; set; }

        public int? ClickRepeatDurationMs { get; set; }
    }
}
