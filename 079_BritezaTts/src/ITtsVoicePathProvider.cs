using System.Collections.Generic;

namespace Briteza.Tts
{
    public interface ITtsVoicePathProvider
    {
        /// <summary>
        /// The folders in the order the engine should search them.
        /// </summary>
        IEnumerable<VoicePath> GetVoicePaths();
    }
}
