/*
 * Holds optional access setting overrides: an eye gaze dwell time, which is null when not set.
 */
namespace Snap.Core
{
    public class AccessSettingOverrides
    {
        public int? EyeGazeDwellTime { get; set; }
    }
}
