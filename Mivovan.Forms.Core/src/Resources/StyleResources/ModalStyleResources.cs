/*
 * Supplies the styles for a modal: a translucent backdrop, a centered content grid, a white header
 * and body, and a bold black title. The properties are initialized in declaration order, mostly
 * from private factory methods that chain AddStyle calls. The title style extends whatever
 * CreateMenuLinkPopUpTitleStyle returns, the same base the menu's top title uses.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class ModalStyleResources
    {
        public static Style BodyContentViewStyle { get; } = CreateBodyContentViewStyle();
        public static Style HeaderContentViewStyle { get; } = CreateHeaderContentViewStyle();
        public static Style TitleStyle { get; } = CreateModalViewTitleStyle();
        /// <summary>
        /// new Color(0, 0, 0, .2) is black at 20 percent alpha, so the content behind the modal
        /// stays visible but dimmed.
        /// </summary>
        public static Style ModalParentViewStyle { get; } = new Style(typeof(Layout))
            .AddStyle(VisualElement.BackgroundColorProperty, new Color(0, 0, 0, .2));

        /// <summary>
        /// Centering on both axes sizes the grid to its content and places it in the middle of the
        /// backdrop instead of filling it.
        /// </summary>
        public static Style ModalViewContentViewStyle { get; } = new Style(typeof(Grid))
            .AddStyle(View.HorizontalOptionsProperty, LayoutOptions.Center)
            .AddStyle(View.VerticalOptionsProperty, LayoutOptions.Center);

        private static Style CreateModalViewTitleStyle()
        {
            var style = TextStylesResources.CreateMenuLinkPopUpTitleStyle();
            style.Setters.Add(new Setter()
            {
                Property = Label.TextColorProperty,
                Value = Color.Black
            });
            style.Setters.Add(new Setter()
            {
                Property = Label.FontAttributesProperty,
                Value = FontAttributes.Bold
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

        private static Style CreateHeaderContentViewStyle()
        {
            // Thickness(20, 0, 20, 0) gives 20 units of left and right padding and none at top or
            // bottom. The height request of 56 equals the menu row height in MenuStyleResources.
            return new Style(typeof(ContentView))
                .AddStyle(Layout.PaddingProperty, new Thickness(20, 0, 20, 0))
                .AddStyle(VisualElement.BackgroundColorProperty, Color.FromHex("#ffffff"))
                .AddStyle(VisualElement.HeightRequestProperty, 56);
        }

        private static Style CreateBodyContentViewStyle()
        {
            // Starts from the shared zero-padding content view style and adds a white background.
            return CreateContentViewStyle()
                .AddStyle(VisualElement.BackgroundColorProperty, Color.White);
        }

        private static Style CreateContentViewStyle()
        {
            return new Style(typeof(ContentView))
                .AddStyle(Layout.PaddingProperty, 0);
        }
    }
}
