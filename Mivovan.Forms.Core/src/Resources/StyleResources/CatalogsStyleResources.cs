/*
 * Holds the platform styles for the grid that lays out catalog items. Each style is built once, on
 * first use of the class, and kept in a read-only static property. The two GridView styles carry
 * the same setters: 30 units between columns, a 500-unit item height, a transparent background,
 * fill-and-expand on both axes, and cells made from CatalogsItemCell. The Windows style targets
 * GridListView instead. It sets no item height, widens column spacing to 40 and builds each cell
 * from a lambda.
 */
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Views.Controls.CatalogsControls;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    /// <summary>
    /// Declares only static members, so an instance carries no state, and every view that applies
    /// one of these styles shares the same Style object.
    /// </summary>
    public class CatalogsStyleResources
    {
        /// <summary>
        /// The setter list is written out separately from AndroidGridView's, so changing a value
        /// here leaves the Android style as it is.
        /// </summary>
        public static Style IOSGridView { get; } = new Style(typeof(GridView))
        {
            Setters =
            {
                new Setter { Property = GridView.ColumnSpacingProperty, Value = 30 },
                new Setter { Property = GridView.ItemHeightProperty, Value = 500 },
                new Setter { Property = GridView.ItemTemplateProperty, Value = new DataTemplate(typeof(CatalogsItemCell)) },
                new Setter { Property = GridView.BackgroundColorProperty, Value = Color.Transparent},
                new Setter { Property = GridView.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter { Property = GridView.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
            }
        };

        /// <summary>
        /// This is its own Style with its own DataTemplate, so the platforms can diverge without
        /// touching each other; today its setters match IOSGridView one for one.
        /// </summary>
        public static Style AndroidGridView { get; } = new Style(typeof(GridView))
        {
            Setters =
            {
                new Setter { Property = GridView.ColumnSpacingProperty, Value = 30 },
                new Setter { Property = GridView.ItemHeightProperty, Value = 500 },
                new Setter { Property = GridView.ItemTemplateProperty, Value = new DataTemplate(typeof(CatalogsItemCell)) },
                new Setter { Property = GridView.BackgroundColorProperty, Value = Color.Transparent },
                new Setter { Property = GridView.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter { Property = GridView.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
            }
        };

        /// <summary>
        /// The template lambda runs whenever the list creates a cell and wraps a new
        /// CatalogsItemView in a ViewCell, so rows never share an item view.
        /// </summary>
        public static Style WindowsGridList { get; } = new Style(typeof(GridListView))
        {
            Setters =
            {
                new Setter { Property = GridListView.ItemTemplateProperty, Value = new DataTemplate(() => new ViewCell { View = new CatalogsItemView() }) },
                new Setter { Property = GridListView.ColumnSpacingProperty, Value = 40},
                new Setter { Property = GridListView.BackgroundColorProperty, Value = Color.Transparent},
                new Setter { Property = GridListView.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter { Property = GridListView.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
            }
        };

    }
}
