/*
 * String helpers for reader and content URLs. ParseUri normalises a path by collapsing double
 * slashes and removing known storage prefixes. It then splits the path at the first slash into a
 * udid and a content path, keeping the udid only if it contains a digit or hyphen. FilterUrl
 * URL-decodes a string and cuts off its fragment and query, and IsPdf builds on it. ImplementUrl
 * fills a {baseurl} placeholder, while LastFragment and GetDocRef pick pieces out of a path.
 */
using Mivovan.Core.Models.Tools;
using Mivovan.Core.Models;
using System.Net;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;

namespace Mivovan.Core.Services.Helper
{
    public static class UriHelper
    {
        public static UriParseModel ParseUri(string url)
        {
            url = url ?? string.Empty;
            // Collapses every double slash, including the one after a scheme, so "://" becomes
            // ":/".
            url = url.Replace("//", "/");
            url = url.Replace("/media/ebook/", "");
            if (url.Contains("s3storage"))
            {
                if (url.Contains("/media/efu/"))
                {
                    url = url.Replace("/s3storage/media/efu/", "");
                    // The first slash left after the prefix is deleted, joining the first two
                    // segments; e.g. "abc/12-3/page.html" becomes "abc12-3/page.html".
                    var firstSlash = url.IndexOf("/");
                    if (firstSlash >= 0)
                        url = url.Remove(firstSlash, 1);
                }
                else if (url.Contains("/media/reader/"))
                {
                    url = url.Replace("/s3storage/media/reader/", "");
                }
            }
            if (url.StartsWith("/"))
            {
                url = url.Substring(1);
            }
            // With no slash left, the whole string is the content path and Udid is empty.
            if (!url.Contains("/"))
                return new UriParseModel { Udid = "", ContentUrl = url };
            var udid = url.Substring(0, url.IndexOf("/"));
            var contentUrl = url.Substring(udid.Length + 1);

            // The regex is unanchored, so any digit or hyphen is enough. "book1/a.html" gives udid
            // "book1", while "text/a.html" has neither, so the udid is empty and the whole string
            // becomes ContentUrl.
            if (!new Regex("[0-9\\-]+").IsMatch(udid))
            {
                udid = "";
                contentUrl = url;
            }
            return new UriParseModel { Udid = udid, ContentUrl = contentUrl };
        }

        public static string FilterUrl(string urlSource, bool byFragmentOnly = false)
        {
            if (urlSource == null)
                return null;
            // Decoding comes first, so encoded %23 and %3F also act as fragment and query markers.
            var url = WebUtility.UrlDecode(urlSource);
            // By default the string is cut at the first '#' and then at the first '?'. With
            // byFragmentOnly the query is kept: "a.html?x=1#p" gives "a.html" by default and
            // "a.html?x=1" with the flag.
            url = byFragmentOnly ? ClearBySymbold(url, "#") : ClearBySymbold(ClearBySymbold(url, "#"), "?");

            return url;
        }

        public static string ImplementUrl(string uri, string baseUrl)
        {
            if (!uri.Contains("{baseurl}"))
                return uri;
            // A placeholder at the start is replaced by baseUrl as it is, scheme included.
            if (uri.StartsWith("{baseurl}"))
                return uri.Replace("{baseurl}", baseUrl);
            if (baseUrl.StartsWith("http://"))
            {
                baseUrl = baseUrl.Substring("http://".Length);
                return "http://" + uri.Replace("{baseurl}", baseUrl);
            }
            if (baseUrl.StartsWith("https://"))
            {
                baseUrl = baseUrl.Substring("https://".Length);
                return "https://" + uri.Replace("{baseurl}", baseUrl);
            }

            // A baseUrl with neither an http nor an https prefix is substituted unchanged.
            return uri.Replace("{baseurl}", baseUrl);
        }

        /// <summary>
        /// Cuts the string at the first occurrence of symbol, and returns it unchanged if symbol is
        /// absent.
        /// </summary>
        private static string ClearBySymbold(this string url, string symbol)
        {
            if (url == null)
                return null;
            if (url.Contains(symbol))
            {
                var indexOfHash = url.IndexOf(symbol, StringComparison.Ordinal);
                if (indexOfHash >= 0)
                {
                    url = url.Substring(0, indexOfHash);
                }
            }
            return url;
        }

        public static bool IsPdf(string url)
        {
            url = FilterUrl(url);
            // A case-sensitive suffix check made after dropping the query and fragment, so
            // "x.pdf?dl=1" counts and "X.PDF" does not.
            return url != null && url.EndsWith(".pdf");
        }
        public static string LastFragment(string path)
        {
            // Either slash kind separates segments; a path ending in a separator yields an empty
            // string.
            int pos = path.LastIndexOfAny(new char[] { '/', '\\' });
            if (pos < 0)
                return path;
            return path.Substring(pos + 1);
        }

        public static string GetDocRef(string url)
        {
            if(string.IsNullOrEmpty(url))
                return string.Empty;
            // Takes the second slash-separated segment, not the last one. "udid/ch1.html#p?x"
            // gives "ch1.html", and a leading slash makes the first segment empty, so "/a/b" gives
            // "a".
            var refFragment = url.Contains("/") ? url.Split('/')[1] : url;
            var hashFiltered = refFragment.Contains("#") ? refFragment.Split('#')[0] : refFragment;
            return !hashFiltered.Contains("?") ? hashFiltered : hashFiltered.Split('?')[0];
        }
    }
}
