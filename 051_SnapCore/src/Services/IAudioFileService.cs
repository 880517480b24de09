using System;
using System.IO;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Builds audio files the platform can decode.
    /// </summary>
    public interface IAudioFileService
    {
        IAudioFile CreateAudioFile(Func<Task<Stream>> getStreamProviderAsync);
    }
}
