/*
 * Turns a bound ListMode into a bool for XAML bindings: true only for ListMode.Edit, and false for
 * Normal and for any other enum value.
 */
using System;
using System.Globalization;
using Mivovan.Core.Models;
using Mivovan.ViewModels;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    public class EditModeToImagePath : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed ListMode; the default branch keeps values outside the
            // named members at false.
            switch ((ListMode) value)
            {
                case ListMode.Normal:
                    return false;

                case ListMode.Edit:
                    return true;

                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
