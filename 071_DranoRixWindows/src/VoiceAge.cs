namespace DranoRix.Windows
{
    /// <summary>
    /// An enumeration of the age of the selected voice.
    /// </summary>
    public enum VoiceAge
    {
        Baby = 0,
        Toddler = 1,
        Child = 2,
        Child8 = 3,
        Adolescent = 4,
        Adult = 5,
        Elderly = 6,
        /// <summary>
        /// Any engine age not listed above maps to Unknown.
        /// </summary>
        Unknown = 7
    }
}
