/*
 * Builds a flat table of contents from an EPUB navigation document. HtmlAgilityPack parses the
 * HTML, the first nav element is located, and each anchor beneath it becomes a TableOfContent
 * entry in document order, with its href joined to a base URL. One shared instance is reached
 * through Instance, and it keeps no state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System;
using System.IO;
using Mivovan.Core.Models.Book;

namespace Mivovan.Core.Services.Helper
{
    public sealed class NavHelper
    {
        private NavHelper() { }

        /// <summary>
        /// The instance is created once, in the static initializer, and every caller shares it.
        /// </summary>
        static NavHelper _helper = new NavHelper();

        public static NavHelper Instance { get { return _helper; } }

        public List<TableOfContent> CreateNavigationString(string content, string baseUrl = "")
        {
            // Blank input returns null instead of an empty list.
            if (string.IsNullOrWhiteSpace(content))
                return null;

            try
            {
                var doc = new HtmlDocument();
                doc.LoadHtml(content);
                // If the document has no nav element, nav is null and GetANodes fails on it; the
                // catch below then returns null as well.
                var nav = doc.DocumentNode.Descendants("nav").ToList().FirstOrDefault();

                return GetANodes(nav).Select(i =>
                {
                    var item = new TableOfContent();
                    // With baseUrl "OEBPS" and href "text/ch1.xhtml", DocRef becomes
                    // "OEBPS/text/ch1.xhtml". Backslashes from Path.Combine are turned into
                    // forward slashes, and an anchor without an href yields just baseUrl.
                    item.DocRef = Path.Combine(baseUrl, GetAttribute(i.Key, "href")).Replace("\\", "/");
                    item.Text = i.Key.InnerText;
                    return item;
                }).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        string GetAttribute(HtmlNode htmlNode, string atrName)
        {
            if (htmlNode == null)
                return string.Empty;
            if (htmlNode.Attributes.Contains(atrName))
            {
                return htmlNode.Attributes[atrName].Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Walks the tree depth first, returning each anchor together with a depth counter that
        /// starts at 1 for the starting node. An anchor's own children are not searched, and the
        /// caller ignores the depth.
        /// </summary>
        IEnumerable<KeyValuePair<HtmlNode, int>> GetANodes(HtmlNode documentNode, int level = 0)
        {
            level++;
            if (documentNode.Name.ToLower() == "a")
            {
                yield return new KeyValuePair<HtmlNode, int>(documentNode, level);
            }
            else
            {
                foreach (var i in documentNode.ChildNodes)
                {
                    if (i.Name == "a")
                        yield return new KeyValuePair<HtmlNode, int>(i, level);
                    else
                    {
                        IEnumerable<KeyValuePair<HtmlNode, int>> documentNodes2 = GetANodes(i, level);
                        foreach (var k in documentNodes2)
                            yield return k;
                    }
                }
            }
        }
    }
}
