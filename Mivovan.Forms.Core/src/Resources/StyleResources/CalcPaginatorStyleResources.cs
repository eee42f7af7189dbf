/*
 * Defines shared styles for calculator-style paginator buttons. A factory gives a vertically
 * centered base style for a target type, and the label style extends it through AddStyle chains.
 * FlatButton gets a white style that holds focus on modal views.
 */
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class CalcPaginatorStyleResources
    {
        /// <summary>
        /// Each call returns a new Style, so the Image style and the Label style don't share a
        /// setter collection.
        /// </summary>
        private static Style CreateCalcButtonContentStyle(System.Type t)
        {
            var contentStyle = new Style(t)
            {
                Setters =
                {
                    new Setter
                    {
                        Property = View.VerticalOptionsProperty,
                        Value = LayoutOptions.Center
                    }, 
                    new Setter
                    {
                        Property = View.VerticalOptionsProperty,
                        Value = LayoutOptions.Center
                    }
                }
            };

            return contentStyle;
        }

        public static Style CalcButtonContentStyle { get; } =
            CreateCalcButtonContentStyle(typeof(Image));

        /// <summary>
        /// Reading AppColors here triggers AppColors' static initialization. The text color is
        /// passed as the hex string, not as a Color.
        /// </summary>
        public static Style CalcNumberButtonContentStyle { get; } =
            CreateCalcButtonContentStyle(typeof(Label))
                .AddStyle(Label.FontSizeProperty, 24)
                .AddStyle(Label.TextColorProperty, AppColors.ReaderLinksOrIconsHexColor)
                .AddStyle(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);

        /// <summary>
        /// HoldFocusOnModalViewProperty is a FlatButton property, which is why this style targets
        /// FlatButton rather than Button.
        /// </summary>
        public static Style FlatButtonStyle { get; } = new Style(typeof(FlatButton))
        {
            Setters = 
            {
                new Setter
                {
                    Property=VisualElement.BackgroundColorProperty,
                    Value=Color.White,
                },
                new Setter
                {
                    Property=FlatButton.HoldFocusOnModalViewProperty,
                    Value=true,
                },
            }
        };
    }
}
