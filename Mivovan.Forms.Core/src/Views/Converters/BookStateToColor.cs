/*
 * Maps a BookViewModelState to a color string for bindings: NotAvailable gets one fixed color and
 * every other state gets the default.
 */
using System;
using System.Globalization;
using Mivovan.Core.Models;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class BookStateToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var defaultColor = "#88000000";

            BookViewModelState state;
            // A null or non-BookViewModelState value fails the unboxing and gets the same color as
            // NotAvailable.
            try
            {
                state = (BookViewModelState)value;
            }
            catch (Exception)
            {
                return "#88550000";
            }

            if (state == BookViewModelState.NotAvailable)
            {
                return "#88550000";
            }

            return defaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
