namespace PelteMex.Rubicon.Images
{
    /// <summary>
    /// Hands out the thumbnail generator the platform registered; null when none is.
    /// </summary>
    public static class ThumbnailGeneratorFactory
    {
        private static IThumbnailGenerator _generator;

        public static void Register(IThumbnailGenerator generator)
        {
            _generator = generator;
        }

        public static IThumbnailGenerator Create()
        {
            return _generator;
        }
    }
}
