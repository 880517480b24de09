// Stand-in for the Tobii Interaction (EyeX) device SDK: one state value reported by the engine.
namespace Tobii.Interaction
{
    /// <summary>
    /// A state value reported by the engine.
    /// </summary>
    public class EngineStateValue<T>
    {
        public EngineStateValue(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
