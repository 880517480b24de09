namespace DranoRix.Windows
{
    /// <summary>
    /// An enumeration of the genders of the selected voice.
    /// </summary>
    public enum VoiceGender
    {
        Neutral = 0,
        Female = 1,
        Male = 2,
        /// <summary>
        /// Any engine gender not listed above maps to Unknown.
        /// </summary>
        Unknown = 3,
        RobotMaleToFemale = 4,
    }
}
