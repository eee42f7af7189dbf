/*
 * Replaces the Android renderer for every Forms Label, giving the native TextView a Roboto
 * typeface chosen from FontAttributes. For wrapping labels with a positive WidthRequest, it also
 * sets HeightRequest to the height the text measures at that width. The font is set once per
 * element change. The height is recomputed on element change and whenever Text or FormattedText
 * changes.
 */
using System;
using Android.Views;
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using AView = Android.Views.View;
using Mivovan.Core.Services.Helper;
using Android.Widget;
using Android.Runtime;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(Mivovan.Droid.Controls.ExtendedLabelRenderer))]

namespace Mivovan.Droid.Controls
{
    public class ExtendedLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // Update Font

            if (Control != null)
            {
                try
                {
                    // Only exactly Bold or exactly Italic match a case; None and the combined Bold
                    // | Italic value both fall through to the regular typeface.
                    switch (Element.FontAttributes)
                    {
                        case FontAttributes.Bold:
                            Control.Typeface = FontExtentions.RobotoBoldTypeface;
                            break;

                        case FontAttributes.Italic:
                            Control.Typeface = FontExtentions.RobotoItalicTypeface;
                            break;

                        default:
                            Control.Typeface = FontExtentions.RobotoRegularTypeface;
                            break;
                    }
                }
                catch
                {
                    // Any failure while choosing leaves the regular typeface in place.
                    Control.Typeface = FontExtentions.RobotoRegularTypeface;
                }
            }

            if (e.NewElement is not null)
            {
                FixHeightRequest();
            }
        }

        protected override void OnElementPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // A disposed native view ends handling of this change, so the height is not
                // recomputed.
                base.OnElementPropertyChanged(sender, e);
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                FixHeightRequest();
            }

            if (e.PropertyName == Label.FormattedTextProperty.PropertyName)
            {
                FixHeightRequest();
            }
        }

        void FixHeightRequest()
        {
            // Labels that truncate or do not wrap keep their own height; only word and character
            // wrapping make the height follow the text.
            if (Control is not null &&
                (Element.LineBreakMode is LineBreakMode.WordWrap ||
                Element.LineBreakMode is LineBreakMode.CharacterWrap))
            {
                if (Element.WidthRequest > 0)
                {
                    // The width limit is WidthRequest in pixels, e.g. 100 units at density 2
                    // allows at most 200 px.
                    var measureSpecWidth =
                         MeasureSpec.MakeMeasureSpec((int)Context.ToPixels(Element.WidthRequest), MeasureSpecMode.AtMost);
                    var measureSpecHeight =
                        MeasureSpec.MakeMeasureSpec(ViewGroup.LayoutParams.WrapContent, MeasureSpecMode.AtMost);

                    // On API levels below 18 the width is forced to exactly that size and the
                    // height is left unbounded.
                    if ((int)Android.OS.Build.VERSION.SdkInt < 18)
                    {
                        measureSpecWidth = MeasureSpec.MakeMeasureSpec((int)Context.ToPixels(Element.WidthRequest), MeasureSpecMode.Exactly);
                        measureSpecHeight = MeasureSpec.MakeMeasureSpec(ViewGroup.LayoutParams.WrapContent, MeasureSpecMode.Unspecified);
                    }

                    this.Control.Measure(measureSpecWidth, measureSpecHeight);
                    // Measured pixels are converted back to Forms units: 96 px at density 2 sets
                    // HeightRequest to 48.
                    Element.HeightRequest = Context.FromPixels(this.Control.MeasuredHeight);
                }
            }
        }
    }
}
