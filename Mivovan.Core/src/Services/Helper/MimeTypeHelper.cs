/*
 * Classifies MIME type strings by exact comparison or by prefix, and maps a file path's extension
 * to a MIME type through the Mappings dictionary imported from MimeTypes. A path whose extension
 * has no entry gets the marker string "unknown", which IsUnknown recognises and which the other
 * checks do not match.
 */
using System.IO;
using static Mivovan.Core.Services.Helper.MimeTypes;

namespace Mivovan.Core.Services.Helper
{
    public static class MimeTypeHelper
    {
        public static bool IsKnown(string mimeType)
        {
            // Searches the dictionary's values one by one, so a type counts as known only if at
            // least one extension maps to it.
            return Mappings.Values.Contains(mimeType);
        }

        public static bool IsXml(string mimeType)
        {
            return mimeType == "application/xml";
        }

        public static bool IsJavaScript(string mimeType)
        {
            return mimeType == "application/x-javascript";
        }

        public static bool IsAudio(string mimeType)
        {
            return mimeType == "audio/mpeg";
        }

        public static bool IsHtml(string mimeType)
        {
            return mimeType == "text/htm"
                || mimeType == "text/html"
                || mimeType == "application/xhtml+xml";
        }

        public static bool IsPdf(string mimeType)
        {
            return mimeType == "application/pdf";
        }

        public static bool IsOpf(string mimeType)
        {
            return mimeType == "application/opf";
        }

        public static string FromPath(string path)
        {
            var extension = Path.GetExtension(path);
            string mimeType;
            // Path.GetExtension keeps the leading dot, so "book/ch1.xhtml" is looked up as
            // ".xhtml", and a path with no extension is looked up as an empty key.
            return !Mappings.TryGetValue(extension, out mimeType) ? "unknown" : mimeType;
        }

        public static bool IsUnknown(string mimeType)
        {
            return mimeType == "unknown";
        }

        public static bool IsImage(string mimeType)
        {
            // This is a prefix test, so "image/png" and "image/svg+xml" both match.
            return mimeType.StartsWith("image");
        }

        public static bool IsEpub(string mimeType)
        {
            return mimeType == "application/epub+zip" || IsOpf(mimeType);
        }

        public static bool IsOffice(string mimeType)
        {
            // A prefix test that covers every Office Open XML document type, such as word
            // processing and spreadsheet files.
            return mimeType.StartsWith("application/vnd.openxmlformats-officedocument");
        }
    }
}
