using Android.Graphics;

namespace Mivovan.Droid
{
    /// <summary>
    /// The Roboto faces from the app's assets, each read once and shared by every control.
    /// </summary>
    public static class FontExtentions
    {
        private static Typeface _robotoRegularTypeface;
        private static Typeface _robotoBoldTypeface;
        private static Typeface _robotoItalicTypeface;

        public static Typeface RobotoRegularTypeface =>
            _robotoRegularTypeface ??= Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Roboto-Regular.ttf");

        public static Typeface RobotoBoldTypeface =>
            _robotoBoldTypeface ??= Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Roboto-Bold.ttf");

        public static Typeface RobotoItalicTypeface =>
            _robotoItalicTypeface ??= Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Roboto-Italic.ttf");
    }
}
