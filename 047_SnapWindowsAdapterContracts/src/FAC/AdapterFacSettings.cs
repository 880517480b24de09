/*
 * A value type holding one set of FAC settings, the type IFacApi.Fac_GetSettingsSnapshot returns.
 * Its timing members are ints. Only PreventReselection and SwitchKey are nullable, so only those
 * two can be left without a value.
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public struct AdapterFacSettings
    {
        public int DwellTime { get; set; }
        public int MinBlinkTime { get; set; }
        public int MaxBlinkTime { get; set; }
        public int SwitchRepeatDuration { get; set; }
        public int SwitchPressDuration { get; set; }
        public int FeedbackColorArgb { get; set; }
        public double FeedbackRadius { get; set; }
        public bool? PreventReselection { get; set; }
        public AdapterActivationMethod ActivationMethod { get; set; }
        public AdapterDwellFeedbackType DwellFeedbackType { get; set; }
        public AdapterStaticFeedbackType StaticFeedbackType { get; set; }
        public AdapterSwitchKey? SwitchKey { get; set; }
        public bool OffscreenSleepOnGazeEnabled { get; set; }
        public bool OffscreenMenuEnabled { get; set; }
    }
}
