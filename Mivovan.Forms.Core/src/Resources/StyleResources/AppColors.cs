/*
 * Holds the app's fixed palette as static values. Some are plain Color values, and some are
 * StyleColor, which pairs the hex text with its parsed Color for code that needs either form.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    /// <summary>
    /// Parses the hex once, at construction. After that, Text and Color have independent setters,
    /// so changing one doesn't update the other.
    /// </summary>
    public class StyleColor
    {
        public StyleColor(string hexColor)
        {
            Text = hexColor;
            Color = Color.FromHex(Text);
        }

        public string Text { get; set; }

        public Color Color { get; set; }
    }

    public static class AppColors
    {
        public static Color BrandColor { get; } = Color.FromHex("#2B488C");

        public static StyleColor BackgroundTopBarColor { get; } = new StyleColor("#68a8c6");

        public static StyleColor BackgroundMenuColor { get; } = new StyleColor("#535a5d");

        public static StyleColor GrayColor { get; } = new StyleColor("#6a6a6a");

        public static StyleColor RedColor { get; } = new StyleColor("#fa3e61");

        public static Color BackgroundBottomBarColor { get; } = Color.FromHex("#f7f7f7");

        public static StyleColor ErrorOrDeleteColor { get; } = new StyleColor("#cc4645");

        public static StyleColor SuccessMessageColor { get; } = new StyleColor("#70b30f");
        
        public static StyleColor BackgroundSearchButtonColor { get; } = new StyleColor("#badae5");
        
        public static StyleColor SearchBarBackgroundColor { get; } = new StyleColor("#7ab2cd");
        
        /// <summary>
        /// Kept as a string so that the Color and StyleColor below, and styles in other files, are
        /// all built from one value; BlueColor repeats the same hex literally.
        /// </summary>
        public static string ReaderLinksOrIconsHexColor { get; } = "#008cb4";
        /// <summary>
        /// Static initializers run in textual order, so this line must stay below
        /// ReaderLinksOrIconsHexColor. If it were moved above it, FromHex would receive null.
        /// </summary>
        public static Color ReaderLinksOrIconsColor = Color.FromHex(ReaderLinksOrIconsHexColor);
        public static StyleColor ReaderLinksOrIconsStyleColor { get; } = new StyleColor(ReaderLinksOrIconsHexColor);
        
        public static StyleColor DarkBlueColor { get; } = new StyleColor("#618ea4");
        
        public static StyleColor LightBlueColor { get; } = new StyleColor("#c3dce8");
        
        public static StyleColor BlueColor { get; } = new StyleColor("#008cb4");
        
        public static StyleColor GrayishBlueColor { get; } = new StyleColor("#69a2be");
        
        public static StyleColor DarkGrayColor { get; } = new StyleColor("#888d8f");
        
        public static Color BottomBarsDisabledNavigationButtonsTextColor = Color.FromHex("#c6c6c6");
        public static Color DividersColor = Color.FromHex("#c2c2c2");
    }
}
