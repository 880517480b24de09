using System.Threading.Tasks;

namespace Briteza.Tts
{
    public interface ITtsAudioStreamerFactory
    {
        /// <summary>
        /// A null or empty device id selects the default output device.
        /// </summary>
        Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat);
    }
}
