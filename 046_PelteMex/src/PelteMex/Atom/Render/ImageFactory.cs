using System;
using System.IO;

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

        /// <summary>
        /// Loads the image built into the engine under the name. The image stays invalid when the
        /// engine holds no such image.
        /// </summary>
        public static IImage LoadFromResource(string resourceName)
        {
            IImage image = Create();
            var assembly = typeof(ImageFactory).Assembly;
            var fullName = Array.Find(assembly.GetManifestResourceNames(), n => Path.GetFileNameWithoutExtension(n).EndsWith(resourceName, StringComparison.Ordinal));
            if (fullName != null)
            {
                using (var stream = assembly.GetManifestResourceStream(fullName))
                    image.InitFromResourceStream(stream);
            }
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
