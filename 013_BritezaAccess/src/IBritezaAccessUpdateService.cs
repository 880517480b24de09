/*
 * Start takes an update callback and Stop ends the updates.
 */
using System;

namespace Briteza.Access
{
    public interface IBritezaAccessUpdateService
    {
        void Start(Action update);
        void Stop();
    }
}
