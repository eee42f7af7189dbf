/*
 * Maps a file extension, given with its leading dot, to a MIME type through one static dictionary
 * shared by every caller. Lookups ignore case, and several extensions share one type (".htm" and
 * ".html" both give "text/html").
 */
using System;
using System.Collections.Generic;

namespace Mivovan.Core.Services.Helper
{
    /// <summary>
    /// Extension (with its dot) to MIME type, for the files a book container serves. The names
    /// MimeTypeHelper tests for (application/x-javascript, application/opf, ...) are the ones used here.
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>
        /// The OrdinalIgnoreCase comparer makes ".PNG" and ".png" both give "image/png". The
        /// initializer adds each pair with Add, so a repeated key would throw when the class is
        /// first used. An extension not listed here is not found: TryGetValue returns false and the
        /// indexer throws.
        /// </summary>
        public static IDictionary<string, string> Mappings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".xhtml", "application/xhtml+xml" },
            { ".xml", "application/xml" },
            { ".opf", "application/opf" },
            { ".ncx", "application/x-dtbncx+xml" },
            { ".epub", "application/epub+zip" },
            { ".css", "text/css" },
            { ".js", "application/x-javascript" },
            { ".json", "application/json" },
            { ".txt", "text/plain" },
            { ".pdf", "application/pdf" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".webp", "image/webp" },
            { ".ico", "image/x-icon" },
            { ".mp3", "audio/mpeg" },
            { ".mp4", "video/mp4" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
            { ".otf", "font/otf" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
        };
    }
}
