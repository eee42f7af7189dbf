/*
 * Defines the styles for an error screen: a large red icon label, a wrapped gray message, and a
 * blue reset button with a white caption. Each style is created once by its property initializer,
 * and every view that sets it shares that one instance. The AppColors values are read when this
 * class is first touched.
 */
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class ErrorViewStyle
    {
        /// <summary>
        /// The style sets Text itself, so any label using it shows that character at size 60
        /// without the page supplying text. A Text value set directly on the label takes precedence
        /// over the style.
        /// </summary>
        public static Style BacteriaLabel { get; } = new Style(typeof(IconifiedLabel))
        {
            Setters =
            {
                new Setter { Property = IconifiedLabel.TextProperty, Value = "F" },
                new Setter { Property = IconifiedLabel.FontSizeProperty, Value = 60 },
                new Setter { Property = IconifiedLabel.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = IconifiedLabel.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = IconifiedLabel.TextColorProperty, Value = AppColors.RedColor.Color },
            }
        };

        /// <summary>
        /// Word wrap breaks a long message across lines instead of letting it run off the edge.
        /// Centering on both axes keeps the wrapped block in the middle of its area.
        /// </summary>
        public static Style ErrorTextLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 36},
                new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap},
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.TextColorProperty, Value = AppColors.GrayColor.Color },
            }

        };

        /// <summary>
        /// Sets a fixed 37 by 150 size request. Thickness(0, 40, 0, 0) is in left, top, right,
        /// bottom order, giving a 40-unit gap above the button only. Center keeps the button from
        /// stretching to the container width.
        /// </summary>
        public static Style ResetButton { get; } = new Style(typeof(FlatButton))
        {
            Setters =
            {
                new Setter { Property = FlatButton.BackgroundColorProperty, Value = AppColors.BlueColor.Color },
                new Setter { Property = FlatButton.HeightRequestProperty, Value = 37 },
                new Setter { Property = FlatButton.WidthRequestProperty, Value = 150 },
                new Setter { Property = FlatButton.MarginProperty, Value = new Thickness(0, 40, 0, 0) },
                new Setter { Property = FlatButton.HorizontalOptionsProperty, Value = LayoutOptions.Center },
            }
        };

        /// <summary>
        /// White caption at size 14. Centering on both axes keeps it in the middle of whatever area
        /// it is given.
        /// </summary>
        public static Style ResetLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 14},
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.TextColorProperty, Value = Color.White },
            }

        };

    }
}
