/*
 * Negates a boolean for one-way bindings. Convert returns the inverse of the value when the target
 * type is bool and throws for any other target type, and ConvertBack always throws
 * NotSupportedException.
 */
using System;

namespace Mivovan.Forms.Core.Converters
{
	using Xamarin.Forms;

	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(bool))
			{
				throw new InvalidOperationException("The target must be a boolean");
			}

			// A null or non-bool value makes this unboxing cast throw.
			return !((bool)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
