/*
 * Builds the styles for menu items: a horizontal row container of fixed size, an icon label, and
 * white top and bottom title labels. The static constructor assigns all four read-only properties
 * once, in order, before any of them can be read. The two title styles start from styles returned
 * by TextStylesResources and append color and alignment setters. They therefore depend on that
 * class being usable when this one is first touched.
 */
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class MenuStyleResources
    {
        /// <summary>
        /// Width and height requests for the row container; CreateItemElementsContainerStyle is the
        /// only code that reads them.
        /// </summary>
        private const int ItemContainerWidthRequest = 199;
        private const int ElementsContainerHeightRequest = 56;

        /// <summary>
        /// Has no initializer and is assigned in the static constructor. That constructor runs
        /// before any member access, so readers see null only if type initialization failed.
        /// </summary>
        public static Style ItemElementsContainerStyle { get; }

        private static Style CreateItemElementsContainerStyle()
        {
            // Horizontal orientation places the icon and title side by side. Start pins the row to
            // the top of its space, while StartAndExpand lets it claim spare width but stay
            // left-aligned.
            return new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.HeightRequestProperty, Value = ElementsContainerHeightRequest },
                    new Setter { Property = StackLayout.WidthRequestProperty, Value = ItemContainerWidthRequest },
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                    new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                }
            };
        }

        public static Style ItemImageStyle { get; }

        public static Style TopItemTitleStyle { get; }

        private static Style CreateTopItemTitleStyle()
        {
            // Setters.Add changes the style object this call returns, layering white text and
            // center/start alignment over its existing text settings.
            var style = TextStylesResources.CreateMenuLinkPopUpTitleStyle();
            style.Setters.Add(new Setter()
            {
                Property = Label.TextColorProperty,
                Value = Color.White
            });
            style.Setters.Add(new Setter
            {
                Property = View.VerticalOptionsProperty,
                Value = LayoutOptions.Center
            });
            style.Setters.Add(new Setter
            {
                Property = View.HorizontalOptionsProperty,
                Value = LayoutOptions.Start
            });
            return style;
        }

        public static Style BottomItemTitleStyle { get; }

        private static Style CreateBottomItemTitleStyle()
        {
            // Follows the same pattern as the top title but builds on the cost-and-purchase text
            // style, so any difference between the two titles comes from those base styles.
            var style = TextStylesResources.CreateCostAndPurchaseTextStyle();
            style.Setters.Add(new Setter()
            {
                Property = Label.TextColorProperty,
                Value = Color.White
            });
            style.Setters.Add(new Setter
            {
                Property = View.VerticalOptionsProperty,
                Value = LayoutOptions.Center
            });
            style.Setters.Add(new Setter
            {
                Property = View.HorizontalOptionsProperty,
                Value = LayoutOptions.Start
            });
            return style;
        }

        /// <summary>
        /// Assigns every property exactly once. If TextStylesResources throws here, the error
        /// surfaces as a TypeInitializationException on the first access to any member of this
        /// class.
        /// </summary>
        static MenuStyleResources()
        {
            ItemElementsContainerStyle = CreateItemElementsContainerStyle();
            // Font size 24 sets the icon size, and Thickness(20, 0, 0, 0) gives a 20-unit left
            // margin that indents the icon from the row edge.
            ItemImageStyle = new Style(typeof(IconifiedLabel))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 24},
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(20, 0, 0, 0) },
                }
            };

            TopItemTitleStyle = CreateTopItemTitleStyle();
            BottomItemTitleStyle = CreateBottomItemTitleStyle();
        }

    }
}
