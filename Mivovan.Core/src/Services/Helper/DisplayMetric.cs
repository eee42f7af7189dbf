/*
 * Computes a screen's diagonal in inches from its pixel size and per-axis DPI, and keeps it with a
 * small-display flag in static properties for later reads.
 */
using System;
using Xamarin.Forms;

namespace Mivovan.Core.Services.Helper
{
	public static class DisplayMetric
	{
		public static double GetScreenInches(TargetPlatform platform, double widthInPx, double heightInPx, double xdpi, double ydpi)
		{
			// Example: 1080x1920 px at 400 dpi gives 2.7 and 4.8 inches, so the diagonal is
			// sqrt(7.29 + 23.04), about 5.5 inches.
			double widthInInches = widthInPx / xdpi;
			double heightInInches = heightInPx / ydpi;

			double xPow = Math.Pow(widthInInches, 2);
			double yPow = Math.Pow(heightInInches, 2);

			Inches = Math.Sqrt(xPow + yPow);

			// Only Android recomputes the flag, setting it when the diagonal is above 0 and below
			// 9 inches. Other platforms keep the initial value, which is true for iOS phones.
			if (platform == TargetPlatform.Android)
				IsSmallDisplay = Inches < 9 && Inches > 0;
			
			return Inches;
		}

		public static double Inches { get; set; } = 0;

		public static double WidthInPx { get; set; } = 0;

		public static bool IsSmallDisplay { get; set; } = Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Phone;
	}
}
