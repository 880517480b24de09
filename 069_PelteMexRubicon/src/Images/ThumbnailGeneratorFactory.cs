namespace PelteMex.Rubicon.Images
{
    /// <summary>
    /// Holds the platform's thumbnail generator; the last registration wins.
    /// </summary>
    public static class ThumbnailGeneratorFactory
    {
        private static ThumbnailGenerator _generator;

        public static void Register(ThumbnailGenerator generator)
        {
            _generator = generator;
        }

        /// <summary>
        /// The registered generator itself, not a new one; null until Register is called.
        /// </summary>
        public static ThumbnailGenerator Create()
        {
            return _generator;
        }
    }
}
