/*
 * Describes an HTML5 book as content with a single page whose address is rebuilt from the book's
 * online path. The constructor finds where the entry page name or a query marker first appears in
 * that path, and SetParams keeps what follows in _params. SetParams puts back the marker when the
 * split removed it, and sets BookUtilities.ContentType for "path=" and "endpoint=" addresses.
 * TryGetPages joins the page name and _params into the only page. Container work goes to
 * IContainerManager under book.Path, and search and table of contents are always empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Book;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.Content.EpubModels;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.KeySource.Interfaces;
using ModernHttpClient;
using System.Net;

namespace Mivovan.Core.Services.Content
{
    public class Html5Content : IContent, IContentFeatures
    {
        private readonly IContainerManager _containerManager;
        private readonly IFileManager _fileManager;
        private string _path;
        private string _bookPath;
        private string _onlinePath;
        private string _contentDir;
        private string _div;
        private string _div_partner;
        private string _div_eris;
        private string _div_teplohod;
        private string _params;

        public Html5Content(IContainerManager containerManager, IFileManager fileManager, OpenBookInfo book,ContentTypeByPath contentType)
        {
            _containerManager = containerManager;
            _fileManager = fileManager;

            _path = book.Path;

            // The entry page is index.xhtml only when the online path names it; otherwise it is
            // index.html.
            _div = book.OnlinePath.Contains("index.xhtml") ? "index.xhtml" : "index.html";
            _div_partner = "?token=";
            _div_teplohod = "?from=";
            _div_eris= "?path=";
            // Markers are tried in order: the page name, then "?token=", then "?from=" or
            // "?path=". When none matches, _params stays null and the page address is just the
            // page name.
            var url = book.OnlinePath.Split(new[] { _div }, StringSplitOptions.None);
            if (url.Count() > 1)
                SetParams(book.OnlinePath,url);
            else
            {
                url = book.OnlinePath.Split(new[] { _div_partner }, StringSplitOptions.None);
                if (url.Count() > 1)
                    SetParams(book.OnlinePath, url);
                else
                {
                    url = book.OnlinePath.Split(new[] {_div_teplohod , _div_eris }, StringSplitOptions.None);
                    if (url.Count() > 1)
                        SetParams(book.OnlinePath, url);
                }
            }
               
            _onlinePath = book.OnlinePath;
            ContentType = contentType;
            
        }

        private void SetParams(string onlinePath, string[] url)
        {
            // url[1] is the text after the first marker. For ".../book/index.html?token=abc" it is
            // "?token=abc". For ".../book?token=abc" it is "abc", and RemovedDelimiter puts
            // "?token=" back in front.
            var param = url[1];
            // Every address keeps its parameters, a partner's "?token=" alone too; "path=" and
            // "endpoint=" below also set the content type.
            _params = onlinePath.Contains(_div) ? param : RemovedDelimiter(onlinePath, url) + param;
            // E.g. ".../index.html?path=x" keeps "?path=x" and sets the type to Calnorex.
            if (onlinePath.Contains("path="))
            {
                BookUtilities.ContentType = BookContentType.Calnorex;
                if (onlinePath.Contains(_div))
                    _params = param;
                else
                    _params = RemovedDelimiter(onlinePath, url) + param;
            }

            // This is checked after "path=", so an address holding both ends with these parameters
            // and the Syratix type.
            if(onlinePath.Contains("endpoint="))
            {
                BookUtilities.ContentType = BookContentType.Syratix;
                var endpointSep = param.Contains("&endpoint=") ? "&endpoint=" : "endpoint=";
                var strParam = param.Split(new[] { endpointSep },StringSplitOptions.None);
                var optParams = strParam[0] + endpointSep + WebUtility.UrlEncode(strParam[1]);
                if (onlinePath.Contains(_div))
                    _params = optParams;
                else
                    _params = RemovedDelimiter(onlinePath, url) + optParams;
            }
        }

        /// <summary>
        /// Finds which marker followed the split point: "?token=" or "?path=" when the remainder
        /// starts with it, otherwise "?from=".
        /// </summary>
        private string RemovedDelimiter(string onlinePath, string[] url)
        {
            var rest = onlinePath.Substring(url[0].Length);
            if (rest.StartsWith(_div_partner, StringComparison.Ordinal))
                return _div_partner;
            return rest.StartsWith(_div_eris, StringComparison.Ordinal) ? _div_eris : _div_teplohod;
        }

        public bool IsPdf => false;
        public bool ZoomFont => false;

        public ContentTypeByPath ContentType { get; }

        public EpubMobileIndex MobileIndex => null;

   
        public async Task Init()
        {
            
        }

        /// <summary>
        /// Resolves to null when the container manager holds no cached container for _path.
        /// </summary>
        public async Task<string> GetTempId()
        {
            return await _containerManager.GetContainerTempIdByPath(_path);
        }

        public string GetOnlinePath() => _onlinePath;

        /// <summary>
        /// Removes the container cached for the book path, after which GetTempId resolves to null.
        /// </summary>
        public void CloseContent()
        {
            _containerManager.CloseContainer(_path);
        }
        
        public Task<IContentFeatures> GetContentSupportFeatures()
        {
            return Task.FromResult<IContentFeatures>(this);
        }

        /// <summary>
        /// Always a single page, numbered 1 with an empty fragment, e.g. DocRef
        /// "index.html?token=abc".
        /// </summary>
        public async Task<List<PagesModel>> TryGetPages(bool? isDemo = null)
        {
            var pages = new List<PagesModel>();

            var page = new PagesModel()
            {
                DocRef = _div + _params,
                PageNumber = 1,
                Fragment = ""
            };

            pages.Add(page);
             await Task.Delay(50);
           
            return pages;
        }

        /// <summary>
        /// Always an empty list, like the table of contents below.
        /// </summary>
        public async Task<List<SearchIndexItem>> TryGetSearches()
        {
            var result = Enumerable.Empty<SearchIndexItem>();
            return result.ToList();
        }

        public async Task<List<TableOfContent>> TryGetTableOfContent()
        {
           
            var result = Enumerable.Empty<TableOfContent>();
            return result.ToList();
            
        }
    }
}
