/*
 * Contract for a text search over a list of SearchIndexItem entries. It has setters for a catalog
 * id and the search base, plus SearchText, Clear and GoToPage. Its events report results,
 * completion, formatted status text, the searching flag, the hit text and an int paper page.
 */
using System;
using System.Collections.Generic;
using Mivovan.Core.Models.Book;
using Xamarin.Forms;


namespace Mivovan.ViewModels.ItemViewModel
{
    public interface IBookSearchService
    {
        void SearchText(string text);
        void SetCatalogId(string riderId);
        void SetSearchBase(List<SearchIndexItem> searchBase);
        void Clear();

        event EventHandler<List<SearchIndexItem>> OnSearchResult;
        event EventHandler OnSearchComplete;
        event EventHandler<FormattedString> OnSearchStatusChanged;
        event EventHandler<bool> IsSearchingChanged;
        event EventHandler<string> OnHitChanged;
        event EventHandler<int> GotToPaperPage;
        void GoToPage(int objPaperPageNumber);
    }
}
