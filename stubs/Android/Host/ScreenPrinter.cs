// Part of the Android stand-in host: with no renderer, "the screen" is told as text. Walks a page's
// Forms element tree and writes one line per visible element that shows text (Text, Placeholder,
// a page's Title) or holds items (ItemsSource), indented under the printed elements above it.
using System.Collections;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Mivovan.Stubs.Android
{
    public static class ScreenPrinter
    {
        public static string Print(Page page)
        {
            var sb = new StringBuilder();
            if (page == null)
                return "(no page)";
            sb.Append("== ").Append(page.GetType().Name);
            if (!string.IsNullOrEmpty(page.Title))
                sb.Append(" \"").Append(page.Title).Append('"');
            sb.AppendLine(" ==");
            foreach (var child in ((IElementController)page).LogicalChildren)
                Walk(child, 1, sb);
            return sb.ToString().TrimEnd();
        }

        private static void Walk(Element element, int depth, StringBuilder sb)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
                return;
            var line = Describe(element);
            if (line != null)
            {
                sb.Append(' ', depth * 2).Append(element.GetType().Name).Append(": ").AppendLine(line);
                depth++;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, depth, sb);
        }

        /// <summary>What the element shows, or null when it shows no text or items itself.</summary>
        private static string Describe(Element element)
        {
            var type = element.GetType();
            var text = element is Label label && label.FormattedText != null
                ? label.FormattedText.ToString()
                : type.GetProperty("Text")?.GetValue(element) as string;
            var placeholder = type.GetProperty("Placeholder")?.GetValue(element) as string;
            var items = type.GetProperty("ItemsSource")?.GetValue(element) as IEnumerable;
            var title = element is Page page ? page.Title : null;
            var parts = new[]
            {
                text != null ? "\"" + text.Replace("\n", "\\n") + "\"" : null,
                !string.IsNullOrEmpty(placeholder) ? "(placeholder \"" + placeholder + "\")" : null,
                items != null ? "(" + items.Cast<object>().Count() + " items)" : null,
                !string.IsNullOrEmpty(title) ? "\"" + title + "\"" : null,
            }.Where(p => p != null).ToArray();
            return parts.Length == 0 ? null : string.Join(" ", parts);
        }
    }
}
