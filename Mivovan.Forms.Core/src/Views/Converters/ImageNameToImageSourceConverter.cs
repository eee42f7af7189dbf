/*
 * Turns a bound image name into the application path that ImageHelper produces, so bindings can
 * supply bare file names.
 */
using System;
using System.Globalization;
using Mivovan.Forms.Core.Views.Helpers;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class ImageNameToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageName = string.Empty;
            // A null value returns an empty string directly, without going through ImageHelper.
            if (value == null)
            {
                return imageName;
            }

            // A non-string value leaves the name empty before the helper call.
            try
            {
                imageName = (string) value;
            }
            catch (InvalidCastException) { }

            return ImageHelper.GetImageSource(imageName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
