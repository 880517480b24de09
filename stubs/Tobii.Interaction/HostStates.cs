// Stand-in for the Tobii Interaction (EyeX) device SDK: no engine reports any state.
namespace Tobii.Interaction
{
    /// <summary>
    /// Creates observers for the engine's states.
    /// </summary>
    public class HostStates
    {
        /// <summary>
        /// Observes the name of the engine's current user profile.
        /// </summary>
        public EngineStateObserver<string> CreateUserProfileNameObserver()
        {
            return new EngineStateObserver<string>();
        }
    }
}
