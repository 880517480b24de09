namespace Common.NetStandard.RubiconInterface
{
    /// <summary>
    /// A user-facing string named by its resource key; a translation service turns it into text.
    /// </summary>
    public class TranslatableString
    {
        public TranslatableString(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
