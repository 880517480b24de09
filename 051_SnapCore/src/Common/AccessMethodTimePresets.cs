/*
 * Holds fixed timing choices for each access method as shared read-only instances of one immutable
 * struct. Each choice is a fast, medium and slow preset plus the lowest and highest value a user
 * may set. In every instance here the presets rise from fast to slow and lie inside the min–max
 * bounds, and several timings share identical numbers.
 */
namespace Snap.Core.Common
{
    public struct AccessMethodTimePresets
    {
        /// <summary>
        /// The three touch hold timings use the same set: presets 500, 1000 and 2500, within 100 to
        /// 5000.
        /// </summary>
        public static readonly AccessMethodTimePresets TouchEnterHoldTime = new AccessMethodTimePresets(
            500, 1000, 2500, 100, 5000);

        public static readonly AccessMethodTimePresets TouchExitHoldTime = new AccessMethodTimePresets(
            500, 1000, 2500, 100, 5000);

        public static readonly AccessMethodTimePresets AuditoryTouchHoldTime = new AccessMethodTimePresets(
            500, 1000, 2500, 100, 5000);


        public static readonly AccessMethodTimePresets AutoScanSpeed = new AccessMethodTimePresets(
            500, 1000, 3500, 200, 10000);

        /// <summary>
        /// Unlike the other scan timings, zero is both the fast preset and the minimum, so this
        /// timing can be turned down to nothing.
        /// </summary>
        public static readonly AccessMethodTimePresets AutoScanTransitionTime = new AccessMethodTimePresets(
            0, 500, 2000, 0, 5000);

        public static readonly AccessMethodTimePresets OneSwitchScanPauseTime = new AccessMethodTimePresets(
            500, 1000, 3500, 200, 10000);

        public static readonly AccessMethodTimePresets InverseScanSpeed = new AccessMethodTimePresets(
            500, 1000, 3500, 200, 10000);


        public static readonly AccessMethodTimePresets GazeDwellTime = new AccessMethodTimePresets(
            800, 1000, 1200, 100, 4000);

        public static readonly AccessMethodTimePresets GazeMinBlinkTime = new AccessMethodTimePresets(
            500, 1200, 1800, 100, 2000);

        public static readonly AccessMethodTimePresets GazeMaxBlinkTime = new AccessMethodTimePresets(
            500, 1000, 1800, 100, 2000);

        public static readonly AccessMethodTimePresets GazeSwitchPressTime = new AccessMethodTimePresets(
            500, 1500, 3000, 0, 10000);

        public static readonly AccessMethodTimePresets GazeSwitchRepeatTime = new AccessMethodTimePresets(
            500, 1500, 3000, 0, 10000);


        public static readonly AccessMethodTimePresets MouseDwellTime = new AccessMethodTimePresets(
            800, 1000, 1200, 100, 5000);

        /// <summary>
        /// Values are stored as given with no checks, so a new preset must itself keep fast ≤
        /// medium ≤ slow within min and max; default(AccessMethodTimePresets) leaves all five at
        /// zero.
        /// </summary>
        public AccessMethodTimePresets(int presetFast, int presetMedium, int presetSlow, int minValue, int maxValue)
        {
            PresetFast = presetFast;
            PresetMedium = presetMedium;
            PresetSlow = presetSlow;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public int PresetFast { get; }

        public int PresetMedium { get; }

        public int PresetSlow { get; }

        public int MinValue { get; }

        public int MaxValue { get; }
    }
}
