using System;

namespace PelteMex.Rubicon.Images
{
    /// <summary>
    /// Image data as the activity's UI shows it: a PNG data URL (the form SaveProperties reads
    /// back).
    /// </summary>
    public static class ImageDataExtensions
    {
        /// <summary>
        /// Null for no data.
        /// </summary>
        public static string ToImageDataUrl(this byte[] imageData)
        {
            if (imageData == null)
                return null;

            return "data:image/png;base64," + Convert.ToBase64String(imageData);
        }
    }
}
