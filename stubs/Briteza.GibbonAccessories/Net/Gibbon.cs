// Stand-in for the I-110 first-generation (Gibbon) accessory device: no device is attached, so its jack is empty and never changes.
using System;
using Briteza.CommonAccessories;

namespace Briteza.GibbonAccessories.Net
{
    public class Gibbon
    {
        public event EventHandler<AudioJackState> OnAudioJackStateChanged
        {
            add { }
            remove { }
        }

        public bool IsAudioJackDevice(string deviceId) => false;

        public AudioJackState GetAudioJackState() => AudioJackState.Out;
    }
}
