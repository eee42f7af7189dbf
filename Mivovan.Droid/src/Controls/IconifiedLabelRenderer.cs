/*
 * Android renderer for IconifiedLabel that sets a typeface loaded from the font asset
 * "Lecto_font.ttf" on each native label. The typeface is created on first use and kept in a static
 * field, so every renderer instance shares the same object.
 */
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.IconifiedLabel), typeof(Mivovan.Droid.Controls.IconifiedLabelRenderer))]

namespace Mivovan.Droid.Controls
{
    public class IconifiedLabelRenderer : LabelRenderer
    {
        static Typeface iconifiedTypeface;

        public static Typeface IconifiedTypeface
        {
            get
            {
                if (iconifiedTypeface == null)
                {
                    iconifiedTypeface = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Lecto_font.ttf");
                }

                return iconifiedTypeface;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // Control may be null after base.OnElementChanged, so the typeface is applied only
            // when a native view exists.
            if (Control != null)
            {
                Control.Typeface = IconifiedTypeface;
            }
        }
    }
}
