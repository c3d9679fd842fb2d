// Stand-in for the host's WPF converter: turns a System.Drawing.Image into a WPF ImageSource of the
// same picture.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace Progman.WPFAPI.Converters
{
    public class ImageToImageSource
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = value as System.Drawing.Image;
            if (image == null)
            {
                return null;
            }
            var stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            var source = new BitmapImage();
            source.BeginInit();
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.StreamSource = stream;
            source.EndInit();
            return source;
        }
    }
}
