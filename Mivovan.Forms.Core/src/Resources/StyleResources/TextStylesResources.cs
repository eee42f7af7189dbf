/*
 * Defines Label styles for text: titles of three sizes, price text, note comments, search bar
 * text, bottom bar text and hints. Each static property is initialized once from a public Create
 * method, and those initializers run in the order they are written. Every Create method builds a
 * new Style, so a caller can take its own copy and extend it, as CreateHintTextStyle does with the
 * comment style.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class TextStylesResources
    {
        public static Style TitleBookInfoStyle { get; } = CreateTitleBookInfoStyle();

        /// <summary>
        /// Font size 24 plus a Font from OfSize with the "SemiBold" family and NamedSize.Large.
        /// </summary>
        public static Style CreateTitleBookInfoStyle()
        {
            var titleBookInfoStyle = new Style(typeof(Label));
            titleBookInfoStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 24 });
            titleBookInfoStyle.Setters.Add(new Setter { Property = Label.FontProperty, Value = Font.OfSize("SemiBold", NamedSize.Large) });
            return titleBookInfoStyle;
        }

        public static Style TitleShopStyle { get; } = CreateTitleShopStyle();
        public static Style MenuLinkPopUpTitle { get; } = CreateMenuLinkPopUpTitleStyle();

        public static Style CostAndPurchaseTextStyle { get; } = CreateCostAndPurchaseTextStyle();
        public static Style CommentToNoteTextStyle { get; } = CreateCommentToNoteTextStyle();
        public static Style SearchBarTextStyle { get; } = CreateSearchBarTextStyle();

        public static Style BottomBarReaderTextStyle { get; } = CreateBottomBarReaderTextStyle();
        public static Style HintTextStyle { get; } = CreateHintTextStyle();

        /// <summary>
        /// Same setters as the book info title, with a font size of 18.
        /// </summary>
        public static Style CreateTitleShopStyle()
        {
            var titleBookInfoStyle = new Style(typeof(Label));
            titleBookInfoStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18 });
            titleBookInfoStyle.Setters.Add(new Setter { Property = Label.FontProperty, Value = Font.OfSize("SemiBold", NamedSize.Large) });
            return titleBookInfoStyle;
        }
        /// <summary>
        /// Same setters again, with a font size of 16.
        /// </summary>
        public static Style CreateMenuLinkPopUpTitleStyle()
        {
            var titleBookInfoStyle = new Style(typeof(Label));
            titleBookInfoStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16 });
            titleBookInfoStyle.Setters.Add(new Setter { Property = Label.FontProperty, Value = Font.OfSize("SemiBold", NamedSize.Large) });
            return titleBookInfoStyle;
        }

        /// <summary>
        /// Size 14 with a SemiBold Font at NamedSize.Default.
        /// </summary>
        public static Style CreateCostAndPurchaseTextStyle()
        {
            var costAndPurchaseTextStyle = new Style(typeof(Label));
            costAndPurchaseTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14 });
            costAndPurchaseTextStyle.Setters.Add(new Setter { Property = Label.FontProperty, Value = Font.OfSize("SemiBold", NamedSize.Default) });
            return costAndPurchaseTextStyle;
        }

        /// <summary>
        /// Size 14 in italics; CreateHintTextStyle starts from this method's output.
        /// </summary>
        public static Style CreateCommentToNoteTextStyle()
        {
            var commentToNoteTextStyle = new Style(typeof(Label));
            commentToNoteTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14 });
            commentToNoteTextStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Italic });
            // The family alone: a Font setter would reset the size and attributes set above.
            commentToNoteTextStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "Regular" });
            return commentToNoteTextStyle;
        }

        /// <summary>
        /// Size 12 with a Regular Font at NamedSize.Small.
        /// </summary>
        public static Style CreateSearchBarTextStyle()
        {
            var searchBarTextStyle = new Style(typeof(Label));
            searchBarTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12 });
            searchBarTextStyle.Setters.Add(new Setter { Property = Label.FontProperty, Value = Font.OfSize("Regular", NamedSize.Small) });
            return searchBarTextStyle;
        }

        /// <summary>
        /// Size 11, the same as BottomBarStyleResources.ButtonLabelStyle, with a Regular Font at
        /// NamedSize.Small.
        /// </summary>
        public static Style CreateBottomBarReaderTextStyle()
        {
            var bottomBarReaderTextStyle = new Style(typeof(Label));
            bottomBarReaderTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 11 });
            bottomBarReaderTextStyle.Setters.Add(new Setter { Property = Label.FontProperty, Value = Font.OfSize("Regular", NamedSize.Small) });
            return bottomBarReaderTextStyle;
        }

        public static Style CreateHintTextStyle()
        {
            // Calls the factory rather than reading CommentToNoteTextStyle, so the setters added
            // next go to a new style and the comment style stays italic; the hint keeps size 14
            // and the Regular family.
            var hintTextStyle = CreateCommentToNoteTextStyle();
            // #666666 is a mid gray, with each RGB channel at 0x66.
            hintTextStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#666666") });
            // A second FontAttributes setter, None, added after the Italic one that came with the
            // comment style.
            hintTextStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None});

            return hintTextStyle;
        }
    }
}
