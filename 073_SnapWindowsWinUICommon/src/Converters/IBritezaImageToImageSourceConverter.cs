using System;
using System.IO;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Decodes the image's bytes into a <see cref="BitmapImage"/>, which also plays animated GIFs
    /// (the new-user wizard restarts them with Stop and Play). Null gives no image.
    /// </summary>
    public class IBritezaImageToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IBritezaImage image || image.Data == null)
            {
                return null;
            }

            var bitmapImage = new BitmapImage();
            bitmapImage.SetSource(new MemoryStream(image.Data).AsRandomAccessStream());
            return bitmapImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
