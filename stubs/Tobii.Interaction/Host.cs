// Stand-in for the Tobii Interaction (EyeX) device SDK: a host with no eye-tracking engine behind it.
namespace Tobii.Interaction
{
    /// <summary>
    /// Connection to the eye-tracking engine.
    /// </summary>
    public class Host
    {
        public Host()
        {
            States = new HostStates();
        }

        /// <summary>
        /// The engine's observable states.
        /// </summary>
        public HostStates States { get; }
    }
}
