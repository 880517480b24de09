// Stand-in for the I-110 (GibbonGaze) accessory device: no device is attached, so it does not
// initialize, nothing is enabled or powered, its LEDs and sensors read zero and its jack is empty.
using Briteza.CommonAccessories;

namespace Briteza.GibbonGazeAccessories.Net
{
    public class GibbonGaze
    {
        public bool Initialize() => false;

        public void Uninitialize()
        {
        }

        public bool IsButtonEnabled(GibbonGazeButton button) => false;

        public void SetButtonEnabled(GibbonGazeButton button, bool enabled)
        {
        }

        public bool IsTriggerEnabled(GibbonGazeTrigger trigger) => false;

        public void SetTriggerEnabled(GibbonGazeTrigger trigger, bool enabled)
        {
        }

        public float GetLedIntensity(GibbonGazeLed led) => 0f;

        public void SetLedIntensity(GibbonGazeLed led, float intensity)
        {
        }

        public void AnimateLedIntensity(GibbonGazeLed led, float fromIntensity, float toIntensity, int durationMs)
        {
        }

        public bool IsEyeTrackerPowered() => false;

        public void SetEyeTrackerPowered(bool powered)
        {
        }

        public bool IsSecondaryDisplayPowered() => false;

        public void SetSecondaryDisplayPowered(bool powered)
        {
        }

        public float GetCpuTemperature(GibbonGazeTemperatureUnit unit) => 0f;

        public short GetBatteryInfo(GibbonGazeBatteryInfo info) => 0;

        public bool IsAudioJackDevice(string deviceName) => false;

        public AudioJackState GetAudioJackState() => AudioJackState.Out;
    }
}
