namespace DranoRix.Windows
{
    /// <summary>
    /// The error codes used in the Load() method.
    /// </summary>
    public enum LoadError
    {
        /// <summary>
        /// Success is the last value, so default(LoadError) is InvalidLicense, not Success.
        /// </summary>
        InvalidLicense = 0,
        License = 1,
        InitVoice = 2,
        Engine = 3,
        NoVoice = 4,
        Speaking = 5,
        Success = 6
    }
}
