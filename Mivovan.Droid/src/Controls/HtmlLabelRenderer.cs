/*
 * Renders HtmlLabel on Android by parsing its Text as HTML with Html.FromHtml and showing the
 * result as a spannable, both when the element is attached and each time Text changes.
 */
using Android.Text;
using Android.Widget;
using System;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.HtmlLabel), typeof(Mivovan.Droid.Controls.HtmlLabelRenderer))]

namespace Mivovan.Droid.Controls
{
    public class HtmlLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(
            ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            // Empty or whitespace text keeps the base label rendering, and the Roboto typeface is
            // not applied in that case.
            if (Element == null || string.IsNullOrWhiteSpace(Element.Text))
            {
                return;
            }

            Control?.SetText(
                Html.FromHtml(Element.Text), 
                TextView.BufferType.Spannable);

            if (Control != null)
            {
                Control.Typeface = FontExtentions.RobotoRegularTypeface;
            }
        }

        protected override void OnElementPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            // If the base handler throws ObjectDisposedException, the change is dropped and the
            // HTML is not applied again.
            try
            {
                base.OnElementPropertyChanged(sender, e);
            }
            catch (ObjectDisposedException)
            {
                // ignored
                return;
            }
            
            if (e.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName)
            {
                // Whitespace text leaves whatever the base handler displayed, with no HTML
                // parsing.
                if (string.IsNullOrWhiteSpace(Element.Text))
                {
                    return;
                }

                Control?.SetText(Html.FromHtml(Element.Text), 
                    TextView.BufferType.Spannable);
            }
        }
    }
}
