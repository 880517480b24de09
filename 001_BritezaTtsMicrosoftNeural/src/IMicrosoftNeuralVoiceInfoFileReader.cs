/*
 * Declares how a voice metadata file at a given path is read into name-to-value pairs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.Tts.MicrosoftNeural;

public interface IMicrosoftNeuralVoiceInfoFileReader
{
    Task<Dictionary<string, string?>> ReadVoiceMetadataAsync(string filePath);
}
