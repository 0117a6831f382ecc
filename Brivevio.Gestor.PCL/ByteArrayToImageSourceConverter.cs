/*
 * Binding converter that turns a byte array into an image: null gives no image, an empty array
 * gives the bundled "nopic.png", and any other array is read from memory; a value that is not a
 * byte[] throws on the cast.
 */
using System;
using Xamarin.Forms;

namespace Brivevio.Gestor.PCL
{
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ImageSource imgSource = null;
            if (value != null)
            {
                if (((byte[])value).Length > 0)
                {
                    byte[] imageAsBytes = (byte[])value;
                    // The lambda builds a fresh MemoryStream over the same bytes on every call, so
                    // the image can be loaded more than once.
                    imgSource = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
                }
                else
                    imgSource = ImageSource.FromFile("nopic.png");
            }
            return imgSource;
        }
        /// <summary>
        /// Only one-way binding is supported; converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
