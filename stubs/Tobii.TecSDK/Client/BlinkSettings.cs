// Stand-in for the TecSDK eye-tracker client SDK: blink activation limits; null values are unset.
namespace Tobii.TecSDK.Client
{
    public class BlinkSettings
    {
        public int? MinBlinkDurationMs { get; set; }

        public int? MaxBlinkDurationMs { get; set; }
    }
}
