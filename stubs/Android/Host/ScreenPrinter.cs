// Part of the Android stand-in host: nothing is drawn, so "the screen" is told as text. Walks a page's
// Forms element tree and writes one line per visible element that shows text (Text, Placeholder,
// a page's Title), holds items (ItemsSource), an image (its file's name) or a web page (its address),
// indented under the printed elements above it; what is hidden or slid beside the screen is left out.
// An element that shows none of these but takes touches through an attached effect prints "(touch)".
// Elements that an element's renderer shows in its native view without being its children (the cells
// of a grid's list) follow its children.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;

namespace Mivovan.Stubs.Android
{
    public static class ScreenPrinter
    {
        private static readonly System.Reflection.FieldInfo s_inner =
            typeof(RoutingEffect).GetField("Inner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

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
                var texts = new[] { Text(element), Placeholder(element), (element as Page)?.Title, Picture(element), description == "(touch)" ? description : null };
                lines.Add(new Line { Element = element, Depth = depth, Description = description, Texts = texts.Where(t => !string.IsNullOrEmpty(t)).ToArray() });
                depth++;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, depth, lines);
            if (element is VisualElement shown && Platform.GetRenderer(shown) is IVisualElementRenderer renderer)
            {
                foreach (var nested in Nested(renderer.ViewGroup, element))
                    Walk(nested, depth, lines);
            }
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

        /// <summary>The elements whose renderers lie in the native view, other than the element's children.</summary>
        private static IEnumerable<Element> Nested(AView view, Element element)
        {
            foreach (var child in (view as AViewGroup)?.Children ?? new List<AView>())
            {
                if (child is IVisualElementRenderer renderer)
                {
                    if (renderer.Element != null && renderer.Element.Parent != element)
                        yield return renderer.Element;
                }
                else
                {
                    foreach (var nested in Nested(child, element))
                        yield return nested;
                }
            }
        }

        /// <summary>The native web view that the element's renderer made, or null.</summary>
        internal static global::Android.Webkit.WebView NativeWebView(Element element) =>
            (element is VisualElement visual ? Platform.GetRenderer(visual)?.ViewGroup.Children : null)?.OfType<global::Android.Webkit.WebView>().FirstOrDefault();

        /// <summary>The platform side of the element's first attached effect (routed by its id), or null.</summary>
        internal static PlatformEffect AttachedEffect(Element element) =>
            element.Effects.OfType<RoutingEffect>().Select(e => s_inner.GetValue(e)).OfType<PlatformEffect>().FirstOrDefault(e => e.Element != null);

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
            // The address the native view loaded; its element's source until it has one.
            var address = element is WebView ? NativeWebView(element)?.Url ?? ((element as WebView).Source as UrlWebViewSource)?.Url : null;
            var picture = Picture(element);
            // An area that shows nothing of its own but takes a finger through a touch effect (a check box).
            var touch = AttachedEffect(element) != null && text == null && picture == null ? "(touch)" : null;
            var parts = new[]
            {
                text != null ? "\"" + text.Replace("\n", "\\n") + "\"" : null,
                !string.IsNullOrEmpty(placeholder) ? "(placeholder \"" + placeholder + "\")" : null,
                items != null ? "(" + items.Cast<object>().Count() + " items)" : null,
                !string.IsNullOrEmpty(title) ? "\"" + title + "\"" : null,
                !string.IsNullOrEmpty(address) ? "(address " + address + ")" : null,
                !string.IsNullOrEmpty(picture) ? "(image " + picture + ")" : null,
                touch,
            }.Where(p => p != null).ToArray();
            return parts.Length == 0 ? null : string.Join(" ", parts);
        }
    }
}

