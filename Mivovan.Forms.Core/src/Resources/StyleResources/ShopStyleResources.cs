/*
 * Holds the shop screen's shared Xamarin.Forms styles as static get-only properties. Each style is
 * created once, when the class is first used, and is then shared by every element it is assigned
 * to. The styles set fonts, sizes, margins, colours and fixed captions for labels, buttons and
 * overlays. They also pick the item template for the grid controls: the GridView styles create
 * ShopItemCell items, while the GridListView style wraps a new ShopItemView in a ViewCell. A value
 * set directly on an element takes precedence over a style setter, so a page can still override
 * single properties.
 */
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Controls.ShopControls;
using Mivovan.Forms.Core.Views.Helpers;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class ShopStyleResources
    {
        /// <summary>
        /// Body text at size 11, wrapping by word within a width of 150, with 8 units of space
        /// above (Thickness order is left, top, right, bottom).
        /// </summary>
        public static Style TextLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter {Property = Label.FontSizeProperty, Value = 11 },
                new Setter {Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap },
                new Setter {Property = VisualElement.WidthRequestProperty, Value = 150 },
                new Setter {Property = View.MarginProperty, Value = new Thickness(0, 8, 0, 0) }
            }
        };

        /// <summary>
        /// Targets FlatButton with a dark blue background, a height of 37 and the same 8-unit top
        /// margin as TextLabel.
        /// </summary>
        public static Style Button { get; } = new Style(typeof(FlatButton))
        {
            Setters =
            {
                new Setter {Property = VisualElement.BackgroundColorProperty, Value = AppColors.DarkBlueColor.Color },
                new Setter {Property = View.MarginProperty, Value = new Thickness ( 0, 8, 0, 0) },
                new Setter {Property = VisualElement.HeightRequestProperty, Value = 37}
            }
        };

        /// <summary>
        /// Centred white caption in a 150 by 30 box, the same 150 width as TextLabel.
        /// </summary>
        public static Style ButtonLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter {Property = Label.FontSizeProperty, Value = 13},
                new Setter {Property = VisualElement.HeightRequestProperty, Value = 30 },
                new Setter {Property = VisualElement.WidthRequestProperty, Value = 150 },
                new Setter {Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter {Property = Label.TextColorProperty, Value = Color.White }
            }
        };

        /// <summary>
        /// The caption comes from the style itself, so a Label using it shows this Russian text
        /// unless it sets its own Text. The text is white, centred both ways and kept 20 units from
        /// every edge.
        /// </summary>
        public static Style BoughtLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter {Property = Label.TextProperty, Value = "Учебник в портфеле"},
                new Setter {Property = View.MarginProperty, Value = new Thickness(20) },
                new Setter {Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap },
                new Setter {Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter {Property = Label.TextColorProperty, Value = Color.White }
            }
        };

        /// <summary>
        /// The fixed caption stays on one line (NoWrap) in a 90 by 30 box with black centred text,
        /// so it does not wrap even if it is wider than 90.
        /// </summary>
        public static Style CartLabel { get; } = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter {Property = Label.TextProperty, Value = "В корзине"},
                new Setter {Property = VisualElement.HeightRequestProperty, Value = 30},
                new Setter {Property = VisualElement.WidthRequestProperty, Value = 90},
                new Setter {Property = Label.LineBreakModeProperty, Value = LineBreakMode.NoWrap },
                new Setter {Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter {Property = Label.TextColorProperty, Value = Color.Black }
            }
        };

        /// <summary>
        /// This is a 154 by 218 panel tinted with the ARGB value #99000000. That is black at alpha
        /// 0x99, or 153 of 255, about 60% opaque, so content beneath it stays partly visible.
        /// </summary>
        public static Style BoughtContentView { get; } = new Style(typeof(ContentView))
        {
            Setters =
            {
                new Setter {Property = VisualElement.WidthRequestProperty, Value = 154},
                new Setter {Property = VisualElement.HeightRequestProperty, Value = 218},
                new Setter {Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#99000000")}
            }
        };

        /// <summary>
        /// Gray centred caption at size 13 whose text is fixed by the style, as in BoughtLabel.
        /// </summary>
        public static Style LoadingLabel { get; } = new Style(typeof(Label))
        {
            Setters =
                {
                    new Setter {Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center},
                    new Setter {Property = Label.TextProperty, Value = "Загрузка..."},
                    new Setter {Property = Label.FontSizeProperty, Value = 13},
                    new Setter {Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                    new Setter {Property = Label.TextColorProperty, Value = AppColors.GrayishBlueColor.Color}
                }
        };

        /// <summary>
        /// Targets CrossCachedImage: a strip 154 wide and 50 high, pinned to the bottom of its
        /// parent by LayoutOptions.End, the same width as BoughtContentView. InputTransparent
        /// passes taps through to the views beneath it. ImageHelper.GetImageSource runs once,
        /// during static initialisation, so every element using the style shares one image source.
        /// </summary>
        public static Style SemitransparentButtomLayer { get; } = new Style(typeof(CrossCachedImage))
        {
            Setters =
                {
                    new Setter {Property = VisualElement.HeightRequestProperty, Value = 50},
                    new Setter {Property = VisualElement.WidthRequestProperty, Value = 154},
                    new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.End},
                    new Setter {Property = VisualElement.InputTransparentProperty, Value = true},
                    new Setter {Property = CrossCachedImage.SourceProperty,
                        Value = ImageHelper.GetImageSource("gradient_semi_transparent.png")}
                }
        };

        /// <summary>
        /// The grid has a gray background and no spacing between rows or columns, and its 2-unit
        /// padding on every side leaves a gray edge around the children.
        /// </summary>
        public static Style ShopItemGrid { get; } = new Style(typeof(Grid))
        {
            Setters =
                {
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = AppColors.GrayColor.Color},
                    new Setter {Property = Grid.ColumnSpacingProperty, Value = 0},
                    new Setter {Property = Grid.RowSpacingProperty, Value = 0},
                    new Setter {Property = Layout.PaddingProperty, Value = new Thickness(2)}
                }
        };

        /// <summary>
        /// Targets Grid with a width of 135, aligned to the top, and 40 units of bottom padding
        /// that keep space free below the content.
        /// </summary>
        public static Style ShopItemStackLayout { get; } = new Style(typeof(Grid))
        {
            Setters =
            {
                new Setter {Property = VisualElement.WidthRequestProperty, Value = 135},
                new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start},
                new Setter {Property = Layout.PaddingProperty, Value = new Thickness(0, 0, 0, 40)}
            }
        };

        /// <summary>
        /// GridView with 30 units between columns, ItemHeight 500, a transparent background and
        /// fill in both directions. The DataTemplate is built from the ShopItemCell type, so each
        /// item is a new ShopItemCell made through its parameterless constructor.
        /// </summary>
        public static Style IOSGridView { get; } = new Style(typeof(GridView))
        {
            Setters =
            {
                new Setter {Property = GridView.ColumnSpacingProperty, Value = 30},
                new Setter {Property = GridView.ItemHeightProperty, Value = 500},
                new Setter {Property = GridView.ItemTemplateProperty, Value = new DataTemplate(typeof(ShopItemCell))},
                new Setter {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.Transparent},
                new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter {Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand}
            }
        };

        /// <summary>
        /// Uses the same setters and values as IOSGridView, so a change meant for both has to be
        /// made in each.
        /// </summary>
        public static Style AndroidGridView { get; } = new Style(typeof(GridView))
        {
            Setters =
            {
                new Setter {Property = GridView.ColumnSpacingProperty, Value = 30},
                new Setter {Property = GridView.ItemHeightProperty, Value = 500},
                new Setter {Property = GridView.ItemTemplateProperty, Value = new DataTemplate(typeof(ShopItemCell))},
                new Setter {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.Transparent},
                new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter {Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand}
            }
        };

        /// <summary>
        /// The template here is a factory lambda, so each instantiation builds a fresh ViewCell
        /// around a new ShopItemView. Columns are 40 apart, the background is transparent and the
        /// list fills in both directions.
        /// </summary>
        public static Style WindowsGridList { get; } = new Style(typeof(GridListView))
        {
            Setters =
            {
                new Setter { Property = GridListView.ItemTemplateProperty, Value = new DataTemplate(() => new ViewCell { View = new ShopItemView() })},
                new Setter { Property = GridListView.ColumnSpacingProperty, Value = 40 },
                new Setter {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.Transparent},
                new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
            }
        };
    }
}
