using System;
using Briteza.Access;

namespace Program.Tests.Access
{
    /// <summary>
    /// Stands for the app's update timer and cue service: Tick runs the access method's update
    /// the way the 100 ms UI timer does, but only when the test says so.
    /// </summary>
    internal sealed class AccessTestServices : IBritezaAccessUpdateService, IBritezaAccessibilityCueService
    {
        private Action _update;

        public bool Running { get; private set; }

        public int CueStops { get; private set; }

        public void Start(Action update)
        {
            _update = update;
            Running = true;
        }

        public void Stop() => Running = false;

        public void StopAccessibilityCues() => CueStops++;

        public void Tick()
        {
            if (Running)
            {
                _update();
            }
        }
    }
}
