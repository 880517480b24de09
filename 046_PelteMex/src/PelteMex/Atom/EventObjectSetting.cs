namespace PelteMex.Atom
{
    /// <summary>
    /// One value handed to a script event's handler. A handler may change the value (Cancel).
    /// </summary>
    public class EventObjectSetting
    {
        public EventObjectSetting(EventObjectType type, object value)
        {
            Type = type;
            Value = value;
        }

        public EventObjectType Type { get; }

        public object Value { get; set; }
    }
}
