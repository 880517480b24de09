using System;

namespace Briteza.Sas
{
    /// <summary>
    /// Held while a playback item's state is checked or changed; disposing it releases the lock.
    /// </summary>
    internal interface IStateLock : IDisposable
    {
    }
}
