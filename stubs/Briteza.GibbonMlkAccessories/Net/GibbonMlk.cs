// Stand-in for the I-110 second-generation (Gibbon MLK) accessory device: no device is attached, so it never initializes and its jack is empty.
using Briteza.CommonAccessories;

namespace Briteza.GibbonMlkAccessories.Net
{
    public class GibbonMlk
    {
        public bool Initialize() => false;

        public void Uninitialize()
        {
        }

        public bool IsAudioJackDevice(string deviceId) => false;

        public AudioJackState GetAudioJackState() => AudioJackState.Out;
    }
}
