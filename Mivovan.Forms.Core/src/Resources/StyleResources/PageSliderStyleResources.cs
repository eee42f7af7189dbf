/*
 * Defines the styles for a page slider drawn with BoxViews: a container grid that fills the width,
 * a 4-unit main stripe across it, and 2-by-10 tick stripes. The three properties are built once
 * from private factories. The public left and right factories build a new tick style on every
 * call, then add alignment and a 20-unit inset on one side. All stripe colors come from
 * AppColors.ReaderLinksOrIconsColor.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class PageSliderStyleResources
    {
        /// <summary>
        /// Sizes are in layout units. When a tick and the main stripe are both centered in the same
        /// row, the tick reaches (10 - 4) / 2 = 3 units above and below the stripe.
        /// </summary>
        private const int MainStripeHeight = 4;
        private const int ItemStripeHeight = 10;
        private const int ItemStripeWidth = 2;

        public static Style ContainerStyle { get; } = CreateContainerStyle();
        public static Style MainStripeStyle { get; } = CreateMainStripeStyle();
        public static Style ItemStripeStyle { get; } = CreateItemStripeStyle();

        private static Style CreateContainerStyle()
        {
            return new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = View.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    }
                }
            };
        }

        /// <summary>
        /// FillAndExpand with a zero margin makes the stripe span the full container width. Center
        /// keeps it in the vertical middle of its row.
        /// </summary>
        private static Style CreateMainStripeStyle()
        {
            return new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center},
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = MainStripeHeight},
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = AppColors.ReaderLinksOrIconsColor},
                }
            };
        }

        /// <summary>
        /// This is also the base for CreateLeftStripeStyle and CreateRightStripeStyle, so any
        /// change here reaches both.
        /// </summary>
        private static Style CreateItemStripeStyle()
        {
            return new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center},
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start},
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = ItemStripeHeight},
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = ItemStripeWidth},
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = AppColors.ReaderLinksOrIconsColor},
                }
            };
        }

        /// <summary>
        /// Thickness(20, 0, 0, 0) places the tick 20 units in from the left edge.
        /// </summary>
        public static Style CreateLeftStripeStyle()
        {
            return CreateItemStripeStyle()
                .AddStyle(View.HorizontalOptionsProperty, LayoutOptions.Start)
                .AddStyle(View.MarginProperty, new Thickness(20, 0, 0, 0));
        }

        /// <summary>
        /// Mirrors the left stripe: End alignment with Thickness(0, 0, 20, 0) places the tick 20
        /// units in from the right edge.
        /// </summary>
        public static Style CreateRightStripeStyle()
        {
            return CreateItemStripeStyle()
                .AddStyle(View.HorizontalOptionsProperty, LayoutOptions.End)
                .AddStyle(View.MarginProperty, new Thickness(0, 0, 20, 0));
        }
    }
}
