/*
 * Stands in when no book container exists, so callers can use the content interfaces without null
 * checks. Every list comes back empty, the temp id is "0" and the online path is empty. Init and
 * CloseContent do nothing. The object serves as its own feature set, with zoom and PDF off,
 * content type None and a null mobile index.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Models.Book;
using Mivovan.Core.Services.Content.EpubModels;

namespace Mivovan.Core.Services.Content
{
    public class NullContent: IContent, IContentFeatures
    {
        public Task<List<PagesModel>> TryGetPages(bool? isDemo=null)
        {
            return Task.FromResult(new List<PagesModel>());
        }

        public Task<List<SearchIndexItem>> TryGetSearches()
        {
            return Task.FromResult(new List<SearchIndexItem>());
        }

        public Task<List<TableOfContent>> TryGetTableOfContent()
        {
            return Task.FromResult(new List<TableOfContent>());
        }

        public async Task<string> GetTempId()
        {
            return "0";
        }

        public async Task Init()
        {
            
        }

        public void CloseContent()
        {
            
        }

        public Task<IContentFeatures> GetContentSupportFeatures()
        {
            return Task.FromResult((IContentFeatures)this);
        }

        public string GetOnlinePath()
        {
            return "";
        }

        public bool ZoomFont
        {
            get { return false; }
        }

        public bool IsPdf
        {
            get { return false; }
        }

        public ContentTypeByPath ContentType
        {
            get { return ContentTypeByPath.None; }
        }

        public EpubMobileIndex MobileIndex
        {
            get { return null; }
        }
    }
}
