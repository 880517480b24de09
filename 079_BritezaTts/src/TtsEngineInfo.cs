namespace Briteza.Tts
{
    /// <summary>
    /// Describes an engine. Uid is written as EngineUid on every voice the engine lists.
    /// </summary>
    public class TtsEngineInfo
    {
        public string DisplayName { get; set; }

        public string Manufacturer { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string Uid { get; set; }

        /// <summary>
        /// Engine-specific data.
        /// </summary>
        public object Tag { get; set; }
    }
}
