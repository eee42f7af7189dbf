/*
 * Wraps the content of one opened book. Async getters return its pages, search index, table of
 * contents, temp id and features. Init and CloseContent bracket its use.
 */
using Mivovan.Core.Models.Book;
using Mivovan.Core.Services.Container.Interfaces;
using Mivovan.Core.Services.Helper;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.Content
{
    public interface IContent
    {
        /// <summary>
        /// isDemo is nullable, so null is a third case distinct from true and false.
        /// </summary>
        Task<List<PagesModel>> TryGetPages(bool? isDemo = null);
        Task<List<SearchIndexItem>> TryGetSearches();
        Task<List<TableOfContent>> TryGetTableOfContent();
        Task<string> GetTempId();
        string GetOnlinePath();
        Task Init();
        void CloseContent();
        Task<IContentFeatures> GetContentSupportFeatures();
    }
}
