/*
 * Turns a book's download state into the Russian caption shown for it in the view, for one-way
 * bindings only. The value is first normalised through its integer form, then each known state is
 * matched to a fixed caption in a single switch.
 */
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

            // Each case returns directly, so there is no fall-through; a state added to the enum
            // without a case here gets a blank caption.
            switch (state)
            {
                case BookViewModelState.NotAvailable:
                    return "Недоступно";
                case BookViewModelState.NotReady:
                    return "Скачать";
                case BookViewModelState.ReadyForOpen:
                    return "Открыть";
                case BookViewModelState.Downloading:
                    return "Скачивается";
                case BookViewModelState.WaitingForDownload:
                    return "В очереди";
                case BookViewModelState.Pause:
                    return "Возобновить";
                case BookViewModelState.Error:
                    return "Ошибка загрузки";
                case BookViewModelState.WaitingForServerResponse:
                    return "Ожидание ответа сервера";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converting back throws, so a TwoWay binding must not use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
