// Part of the Android stand-in host: with no renderer, "the screen" is told as text. Walks a page's
// Forms element tree and writes one line per visible element that shows text (Text, Placeholder,
// a page's Title), holds items (ItemsSource), an image (its file's name) or a web page (its address),
// indented under the printed elements above it; what is hidden or slid beside the screen is left out. A grid of cells (005's GridView: ItemsSource and an ItemTemplate of cells) shows
// each item as its cell, made from the template and bound to the item as 005's GridViewAdapter makes
// them (FastGridCell.PrepareCell, then the item as BindingContext); a grid keeps its cells while it
// holds their items, so a tap reaches the cell that was printed.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;

namespace Mivovan.Stubs.Android
{
    public static class ScreenPrinter
    {
        private static readonly ConditionalWeakTable<Element, Dictionary<object, Cell>> s_cells =
            new ConditionalWeakTable<Element, Dictionary<object, Cell>>();

        /// <summary>One printed line: the element and the texts it shows.</summary>
        internal sealed class Line
        {
            public Element Element;
            public int Depth;
            public string Description;
            public string[] Texts;
        }

        public static string Print(Page page)
        {
            if (page == null)
                return "(no page)";
            var sb = new StringBuilder();
            sb.Append("== ").Append(page.GetType().Name);
            if (!string.IsNullOrEmpty(page.Title))
                sb.Append(" \"").Append(page.Title).Append('"');
            sb.AppendLine(" ==");
            foreach (var line in Lines(page))
                sb.Append(' ', line.Depth * 2).Append(line.Element.GetType().Name).Append(": ").AppendLine(line.Description);
            return sb.ToString().TrimEnd();
        }

        /// <summary>The page's printed lines, top to bottom (the page's own title line left out).</summary>
        internal static List<Line> Lines(Page page)
        {
            var lines = new List<Line>();
            foreach (var child in ((IElementController)page).LogicalChildren)
                Walk(child, 1, lines);
            return lines;
        }

        private static void Walk(Element element, int depth, List<Line> lines)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0 || BesideTheScreen(visual)))
                return;
            var description = Describe(element);
            if (description != null)
            {
                var texts = new[] { Text(element), Placeholder(element), (element as Page)?.Title, Picture(element) };
                lines.Add(new Line { Element = element, Depth = depth, Description = description, Texts = texts.Where(t => !string.IsNullOrEmpty(t)).ToArray() });
                depth++;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, depth, lines);
            foreach (var cell in Cells(element))
                Walk(((ViewCell)cell).View, depth, lines);
        }

        /// <summary>True when the element lies left or right of the screen (a side panel slid away).</summary>
        private static bool BesideTheScreen(VisualElement visual)
        {
            if (visual.Width <= 0)
                return false;
            var left = 0.0;
            Element e = visual;
            for (; e is VisualElement v && !(e is Page); e = e.Parent)
                left += v.X + v.TranslationX;
            return e is Page page && page.Width > 0 && (left + visual.Width <= 0 || left >= page.Width);
        }

        /// <summary>The cells of a grid's items (none for other elements), made on first sight.</summary>
        private static IEnumerable<Cell> Cells(Element element)
        {
            var type = element.GetType();
            if (!(type.GetProperty("ItemTemplate")?.GetValue(element) is DataTemplate template) ||
                !(type.GetProperty("ItemsSource")?.GetValue(element) is IEnumerable items))
                return Enumerable.Empty<Cell>();
            var known = s_cells.GetOrCreateValue(element);
            var cells = new Dictionary<object, Cell>();
            foreach (var item in items)
            {
                if (item == null || cells.ContainsKey(item))
                    continue;
                if (!known.TryGetValue(item, out var cell))
                {
                    if (!(template.CreateContent() is ViewCell viewCell))
                        return Enumerable.Empty<Cell>();
                    cell = viewCell;
                    cell.GetType().GetMethod("PrepareCell", System.Type.EmptyTypes)?.Invoke(cell, null);
                    cell.BindingContext = item;
                }
                cells[item] = cell;
            }
            known.Clear();
            foreach (var pair in cells)
                known[pair.Key] = pair.Value;
            return cells.Values;
        }

        private static string Text(Element element) => element is Label label && label.FormattedText != null
            ? label.FormattedText.ToString()
            : element.GetType().GetProperty("Text")?.GetValue(element) as string;

        private static string Placeholder(Element element) => element.GetType().GetProperty("Placeholder")?.GetValue(element) as string;

        private static string Picture(Element element)
        {
            switch ((element as Image)?.Source)
            {
                case FileImageSource file: return System.IO.Path.GetFileName(file.File);
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return null;
            }
        }

        /// <summary>What the element shows, or null when it shows no text, items or web page itself.</summary>
        private static string Describe(Element element)
        {
            // A text field shows even while empty.
            var text = Text(element) ?? (element is InputView ? "" : null);
            var placeholder = Placeholder(element);
            var items = element.GetType().GetProperty("ItemsSource")?.GetValue(element) as IEnumerable;
            var title = element is Page page ? page.Title : null;
            var address = ((element as WebView)?.Source as UrlWebViewSource)?.Url;
            var picture = Picture(element);
            var parts = new[]
            {
                text != null ? "\"" + text.Replace("\n", "\\n") + "\"" : null,
                !string.IsNullOrEmpty(placeholder) ? "(placeholder \"" + placeholder + "\")" : null,
                items != null ? "(" + items.Cast<object>().Count() + " items)" : null,
                !string.IsNullOrEmpty(title) ? "\"" + title + "\"" : null,
                !string.IsNullOrEmpty(address) ? "(address " + address + ")" : null,
                !string.IsNullOrEmpty(picture) ? "(image " + picture + ")" : null,
            }.Where(p => p != null).ToArray();
            return parts.Length == 0 ? null : string.Join(" ", parts);
        }
    }
}

