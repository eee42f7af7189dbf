using System;
using System.Globalization;
using Mivovan.Core.Models;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class BookStatusToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Value must be a boxed int or the enum itself unboxed as int; null throws. Unknown
            // numbers give an empty label.
            var state = (BookViewModelState)(Enum.ToObject(typeof(BookViewModelState), (int)value));

            switch (state)
            {
                case BookViewModelState.Unavailable:
                    return "Недоступно";
                case BookViewModelState.NotDownloaded:
                    return "Скачать";
                case BookViewModelState.Downloaded:
                    return "Открыть";
                case BookViewModelState.Downloading:
                    return "Скачивается";
                case BookViewModelState.InActiveLoad:
                    return "В очереди";
                case BookViewModelState.Paused:
                    return "Возобновить";
                case BookViewModelState.Error:
                    return "Ошибка загрузки";
                case BookViewModelState.CheckInServer:
                    return "Ожидание ответа сервера";
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
