using System;

namespace Briteza.Tts.Nuance
{
    /// <summary>
    /// Thrown when the Nuance engine reports an error.
    /// </summary>
    public class NuanceTtsException : Exception
    {
        public NuanceTtsException(string message)
            : base(message)
        {
        }
    }
}
