// Stand-in for the Tobii Interaction (EyeX) device SDK: with no engine, no state value is ever known.
namespace Tobii.Interaction
{
    /// <summary>
    /// Holds the last value the engine reported for one state.
    /// </summary>
    public class EngineStateObserver<T>
    {
        /// <summary>
        /// Null until the engine reports the state.
        /// </summary>
        public EngineStateValue<T> CurrentValue { get; private set; }
    }
}
