using System;

namespace PelteMex.Atom.Render
{
    /// <summary>
    /// Makes images of the IImage type the host registered (the player registers its own).
    /// </summary>
    public static class ImageFactory
    {
        private static Func<IImage> _create;

        public static bool SupportsImageUpscaling { get; set; }

        public static bool SupportsSvgFactory { get; set; }

        public static void Register<T>() where T : IImage, new()
        {
            _create = () => new T();
        }

        public static IImage LoadFromFile(string fileName)
        {
            IImage image = Create();
            image.InitFromFile(fileName);
            return image;
        }

        public static IImage LoadFromGifFile(string fileName, int frameIndex)
        {
            IImage image = Create();
            image.InitFromGifFile(fileName, frameIndex);
            return image;
        }

        private static IImage Create()
        {
            if (_create == null)
                throw new InvalidOperationException("No image type is registered with ImageFactory.");
            return _create();
        }
    }
}
