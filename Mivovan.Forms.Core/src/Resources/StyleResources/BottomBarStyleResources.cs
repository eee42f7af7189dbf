/*
 * Builds the shared Xamarin.Forms styles for a bottom bar: a FlatButton style, StackLayout styles
 * for the button's content, styles for the text label under each button, and IconifiedLabel styles
 * that show one icon glyph each. Every property is get-only and is assigned once in the static
 * constructor, which runs before the class is first used. Most icon styles derive through BasedOn
 * from ButtomIconLabel and add their glyph and color through the chained AddStyle extension. Icons
 * come in normal, pressed (white) and, for some, disabled variants. Pressed content and label
 * styles call the same factory methods as the normal ones, so each gets its own instance.
 */
using Mivovan.Core.Services.Helper;
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;
using static Xamarin.Forms.VisualElement;
using static Xamarin.Forms.View;
using static Xamarin.Forms.Layout;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    /// <summary>
    /// The properties here are get-only auto-properties, so they can be set only in the static
    /// constructor below, and each holds one Style instance that every control using it shares.
    /// </summary>
    public static class BottomBarStyleResources
    {
        /// <summary>
        /// FlatButton style with a width request of 80, vertical Fill and a transparent background;
        /// it is built inline in the static constructor.
        /// </summary>
        public static Style ButtonStyle { get; }
        public static Style ButtonLabelStyle { get; }

        /// <summary>
        /// Returns a new Style on every call, so the static constructor can call it twice and add
        /// pressed-state setters to the second copy without touching ButtonLabelStyle.
        /// </summary>
        private static Style CreateButtonLabelStyle()
        {
            // On a small display the label's height request is 0, so it takes no height there;
            // otherwise the request is 15.
            var buttonHeight = DisplayMetric.IsSmallDisplay ? 0 : 15;

            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = HeightRequestProperty, Value = buttonHeight });
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 11 });
            style.Setters.Add(new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.Center });
            style.Setters.Add(new Setter { Property = Label.FontProperty, Value = LayoutOptions.Center });
            style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppColors.ReaderLinksOrIconsHexColor });
            return style;
        }

        /// <summary>
        /// Style for the StackLayout that holds a button's icon and label.
        /// </summary>
        public static Style ButtonContentStyle { get; }

        /// <summary>
        /// Returns a new instance on each call, for the same reason as CreateButtonLabelStyle:
        /// ButtonPressedContentStyle is built from a second copy.
        /// </summary>
        private static Style CreateButtonContentStyle()
        {
            var contentStyle = new Style(typeof(StackLayout));
            contentStyle.Setters.Add(new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            contentStyle.Setters.Add(new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Fill });
            contentStyle.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical });
            // Thickness(left, top, right, bottom): only the top gets 7 units of padding, which
            // pushes the stacked icon and label down.
            contentStyle.Setters.Add(new Setter { Property = PaddingProperty, Value = new Thickness(0, 7, 0, 0) });
            return contentStyle;
        }

        /// <summary>
        /// The pressed styles are fresh copies of the factory output with extra setters, so the
        /// normal styles keep their own setters.
        /// </summary>
        public static Style ButtonPressedContentStyle { get; }
        public static Style PressedButtonLabelStyle { get; }
        /// <summary>
        /// The two delete styles are written out in full instead of deriving from ButtomIconLabel;
        /// DeleteIconLabel uses margin 1, end alignment and the red color, and PlainDeleteIconLabel
        /// uses margin 3, centering and the link/icon color.
        /// </summary>
        public static Style DeleteIconLabel { get; }

        public static Style PlainDeleteIconLabel { get; }

        /// <summary>
        /// Base for most icon styles below: font size 20, margin 2 and centered layout and text,
        /// with no glyph or color of its own.
        /// </summary>
        public static Style ButtomIconLabel { get; }
        public static Style BackIconLabel { get; }

        public static Style BackDisabledIconLabel { get; }

        public static Style ForwardIconLabel { get; }
        public static Style ForwardDisabledIconLabel { get; }
        public static Style BulletsIconLabel { get; }
        public static Style BulletsPressedIconLabel { get; }

        public static Style BulletsDisabledIconLabel { get; }
        public static Style BookIconLabel { get; }
        public static Style BookPressedIconLabel { get; }
        public static Style BookmarkIconLabel { get; }
        public static Style BookmarkPressedIconLabel { get; }
        public static Style NoteIconLabel { get; }
        public static Style NotePressedIconLabel { get; }
        public static Style SearchIconLabel { get; }
        public static Style SearchPressedIconLabel { get; }
        public static Style SettingsIconLabel { get; }
        public static Style SettingsPressedIconLabel { get; }

        public static Style BookmarkAddIconLabel { get; }

        public static Style BookmarkRemoveIconLabel { get; }

        /// <summary>
        /// Order matters here: ButtomIconLabel must be assigned before the styles that use it as
        /// BasedOn, because each initializer reads the property's value at that moment; moved
        /// later, those styles would get a null base.
        /// </summary>
        static BottomBarStyleResources()
        {
            var style = new Style(typeof(FlatButton));
            style.Setters.Add(new Setter { Property = WidthRequestProperty, Value = 80 });
            style.Setters.Add(new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Fill });
            style.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = Color.Transparent });
            ButtonStyle = style;
            ButtonLabelStyle = CreateButtonLabelStyle();
            ButtonContentStyle = CreateButtonContentStyle();
            // A second, separate content style with the menu background color and InputTransparent
            // set, so the pressed content does not take touches itself.
            ButtonPressedContentStyle = CreateButtonContentStyle()
                .AddStyle(BackgroundColorProperty, AppColors.BackgroundMenuColor.Color)
                .AddStyle(InputTransparentProperty, true);
            // A separate label style that adds a White TextColor setter next to the text color
            // setter the factory already added.
            PressedButtonLabelStyle = CreateButtonLabelStyle()
                .AddStyle(Label.TextColorProperty, Color.White);

            // All of its setters are added directly, with no BasedOn, including the glyph text and
            // the red color.
            var deleteIconStyle = new Style(typeof(IconifiedLabel));
            deleteIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20 });
            deleteIconStyle.Setters.Add(new Setter { Property = MarginProperty, Value = new Thickness(1) });
            deleteIconStyle.Setters.Add(new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Center });
            deleteIconStyle.Setters.Add(new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.End });
            deleteIconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            deleteIconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            deleteIconStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Q" });
            deleteIconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppColors.RedColor.Color });
            DeleteIconLabel = deleteIconStyle;

            var plainDeleteIconStyle = new Style(typeof(IconifiedLabel));
            plainDeleteIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20 });
            plainDeleteIconStyle.Setters.Add(new Setter { Property = MarginProperty, Value = new Thickness(3) });
            plainDeleteIconStyle.Setters.Add(new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Center });
            plainDeleteIconStyle.Setters.Add(new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.Center });
            plainDeleteIconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            plainDeleteIconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            plainDeleteIconStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Q" });
            plainDeleteIconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppColors.ReaderLinksOrIconsHexColor });
            PlainDeleteIconLabel = plainDeleteIconStyle;

            // The base icon style sets layout and size only; glyph and color come from the styles
            // built from it.
            var buttomIconStyle = new Style(typeof(IconifiedLabel));
            buttomIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20 });
            buttomIconStyle.Setters.Add(new Setter { Property = MarginProperty, Value = new Thickness(2) });
            buttomIconStyle.Setters.Add(new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Center });
            buttomIconStyle.Setters.Add(new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.Center });
            buttomIconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            buttomIconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            ButtomIconLabel = buttomIconStyle;

            // Pattern for the rest: BasedOn supplies size, margin and alignment, and AddStyle adds
            // the glyph text and the color; normal variants use ReaderLinksOrIconsHexColor,
            // disabled ones BottomBarsDisabledNavigationButtonsTextColor, and pressed ones White.
            BackIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "E")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);

            BackDisabledIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "E")
                .AddStyle(Label.TextColorProperty, AppColors.BottomBarsDisabledNavigationButtonsTextColor);

            ForwardIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
               .AddStyle(Label.TextProperty, "U")
               .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);

            ForwardDisabledIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
               .AddStyle(Label.TextProperty, "U")
               .AddStyle(Label.TextColorProperty, AppColors.BottomBarsDisabledNavigationButtonsTextColor);

            BulletsIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "c")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);

            // Pressed variants keep the glyph of their normal style and change only the color to
            // White.
            BulletsPressedIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "c")
                .AddStyle(Label.TextColorProperty, Color.White);

            BulletsDisabledIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "c")
                .AddStyle(Label.TextColorProperty, AppColors.BottomBarsDisabledNavigationButtonsTextColor);

            BookIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "d")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);

            BookPressedIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "d")
                .AddStyle(Label.TextColorProperty, Color.White);

            BookmarkIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "K")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);

            BookmarkPressedIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "K")
                .AddStyle(Label.TextColorProperty, Color.White);

            NoteIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "O")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);
            NotePressedIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
               .AddStyle(Label.TextProperty, "O")
               .AddStyle(Label.TextColorProperty, Color.White);

            SearchIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "g")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);

            SearchPressedIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
               .AddStyle(Label.TextProperty, "g")
               .AddStyle(Label.TextColorProperty, Color.White);

            SettingsIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "h")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor);

            SettingsPressedIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "h")
                .AddStyle(Label.TextColorProperty, Color.White);

            // The local FontSize setter of 24 takes precedence over the 20 inherited through
            // BasedOn; the same holds for BookmarkRemoveIconLabel.
            BookmarkAddIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "J")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor)
                .AddStyle(Label.FontSizeProperty, 24);

            BookmarkRemoveIconLabel = new Style(typeof(IconifiedLabel)) { BasedOn = ButtomIconLabel }
                .AddStyle(Label.TextProperty, "I")
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor)
                .AddStyle(Label.FontSizeProperty, 24);
        }
    }

    public static class StyleExtensions
    {
        /// <summary>
        /// Adds the setter to the style it is given and returns that same instance, not a copy,
        /// which is what lets the calls above chain; a null style throws when Setters is read.
        /// </summary>
        public static Style AddStyle(this Style style, BindableProperty property, object value)
        {
            style.Setters.Add(property, value);
            return style;
        }
    }
}
