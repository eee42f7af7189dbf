// Stand-in for the Xamarin.Forms Android platform's ContextExtensions (dp <-> pixels by the
// screen's density) and ColorExtensions (Forms colour -> Android colour).
using System;

namespace Xamarin.Forms.Platform.Android
{
    public static class ContextExtensions
    {
        public static float ToPixels(this global::Android.Content.Context self, double dp) =>
            (float)Math.Round(dp * self.Resources.DisplayMetrics.Density);

        public static double FromPixels(this global::Android.Content.Context self, double pixels) =>
            pixels / self.Resources.DisplayMetrics.Density;
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            int Channel(double value) => (int)Math.Round(Math.Clamp(value, 0, 1) * 255);
            return new global::Android.Graphics.Color((Channel(self.A) << 24) | (Channel(self.R) << 16) | (Channel(self.G) << 8) | Channel(self.B));
        }
    }
}
