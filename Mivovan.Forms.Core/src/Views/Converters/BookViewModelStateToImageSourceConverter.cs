/*
 * Chooses the status icon for a book from its state and resolves the file name to an image source
 * through ImageHelper. Only three states have a picture of their own. The value is first coerced
 * to a state, falling back to not-ready, and then matched in one switch.
 */
using System;
using System.Globalization;
using Mivovan.Core.Models;
using Mivovan.Forms.Core.Views.Helpers;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Converters
{
    class BookViewModelStateToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Null, wrong type and any state without its own icon (Downloading, Error and so on) show
        /// the not-ready icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BookViewModelState currentState;
            // Null is checked up front because the unboxing cast below would throw
            // NullReferenceException, which the InvalidCastException handler would not catch.
            if (value == null)
            {
                currentState = BookViewModelState.NotReady;
            }
            else
            {
                try
                {
                    currentState = (BookViewModelState)value;
                }
                catch (InvalidCastException)
                {
                    currentState = BookViewModelState.NotReady;
                }
            }

            switch (currentState)
            {
                case BookViewModelState.NotReady: return ImageHelper.GetImageSource("not_ready_book_state.png");
                case BookViewModelState.ReadyForOpen: return ImageHelper.GetImageSource("ready_for_open_book_state.png");
                case BookViewModelState.Pause: return ImageHelper.GetImageSource("pause_book_state.png");
                default:
                    return ImageHelper.GetImageSource("not_ready_book_state.png");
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
