/*
 * Picks a grid's background colour from an error flag and falls back to the divider colour when
 * the flag is false or cannot be read.
 */
using System;
using System.Globalization;
using Mivovan.Forms.Core.Resources.StyleResources;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class IsErrorToGridBackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not a bool, including null, gets the divider colour; only true gets the
        /// error colour.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The catch block and the false branch share this value, so both return the same
            // colour.
            Color defaultColor = AppColors.DividersColor;

            bool isError;
            // The filter lets only a cast failure or a null fall back. Unboxing null throws
            // NullReferenceException, so both cases are caught here.
            try
            {
                isError = (bool)value;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is NullReferenceException)
            {
                return defaultColor;
            }

            if (isError)
            {
                return AppColors.ErrorOrDeleteColor.Color;
            }

            return defaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
