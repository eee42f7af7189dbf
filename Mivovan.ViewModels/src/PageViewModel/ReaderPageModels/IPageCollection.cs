/*
 * Contract for two PaperPageDescriptor lists, one of paper pages and one of electron pages, with
 * their counts and an emptiness check. Paper pages are looked up by number. Electron pages are
 * looked up by URL string, along with their index and their previous and next neighbours.
 */
using System.Collections.Generic;
using Mivovan.Core.Models;

namespace Mivovan.ViewModels.PageViewModel.ReaderPageModels
{
    public interface IPageCollection
    {
        List<PaperPageDescriptor> PaperPages { get; set; }
        List<PaperPageDescriptor> ElectronPages { get; set; }
        int CountPaperPages { get; }
        int CountElectronPages { get; }
        PaperPageDescriptor GetPageByPaperNumber(int paperPageNumber);
        bool IsEmpty();
        PaperPageDescriptor GetElectronPageByDocRef(string url);
        PaperPageDescriptor GetPreviousElectronPage(string url);
        PaperPageDescriptor GetNextElectronPage(string url);
        int GetElectronPageIndex(string url);
    }
}
