/*
 * Indexes a book's page descriptors in two ways. Electronic pages are one per distinct DocRef, in
 * input order, and paper pages are one per distinct paper page number. The constructor builds both
 * lists and the dictionaries once. The lookups then find a page by paper number or URL, or step to
 * the previous or next electronic page, passing URLs through UriHelper.FilterUrl first.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Mivovan.Core.Models;
using Mivovan.Core.Services.Helper;

namespace Mivovan.ViewModels.PageViewModel.ReaderPageModels
{
	public class PageCollection : IPageCollection
	{
		readonly Dictionary<string, PaperPageDescriptor> _pagesByDocref = new Dictionary<string, PaperPageDescriptor>();
		readonly Dictionary<int, PaperPageDescriptor> _pagesByPaperNumber = new Dictionary<int, PaperPageDescriptor>();
		/// <summary>
		/// Position of each electronic page in ElectronPages, keyed by DocRef; the neighbour
		/// lookups add or subtract one from it.
		/// </summary>
		readonly Dictionary<string, int> _electronPagesIndexByDocRef = new Dictionary<string, int>();
	
		public List<PaperPageDescriptor> PaperPages { get; set; } = new List<PaperPageDescriptor>();
		public List<PaperPageDescriptor> ElectronPages { get; set; } = new List<PaperPageDescriptor>();


		public PageCollection(IList<PaperPageDescriptor> pageCollections)
		{
			// A null list leaves every list and dictionary empty.
			if (pageCollections == null)
				return;

			var paperPages = new List<PaperPageDescriptor>();
			var electronPages = new List<PaperPageDescriptor>();

			var i = 0;
			// The first descriptor wins for each DocRef and each paper number, and i grows only
			// for new DocRefs, so the indexes match ElectronPages. Example: A(DocRef a, page 1),
			// B(a, page 2) and C(b, page 2) give ElectronPages [A, C] with a→0 and b→1, and
			// PaperPages [A, B].
			foreach (var pageDescriptor in pageCollections)
			{
				if (!_pagesByDocref.ContainsKey(pageDescriptor.DocRef))
				{
					_pagesByDocref[pageDescriptor.DocRef] = pageDescriptor;
					electronPages.Add(pageDescriptor);
					_electronPagesIndexByDocRef[pageDescriptor.DocRef] = i;
					i++;
				}

				if (!_pagesByPaperNumber.ContainsKey(pageDescriptor.PaperPageNumber))
				{
					_pagesByPaperNumber[pageDescriptor.PaperPageNumber] = pageDescriptor;
					paperPages.Add(pageDescriptor);
				}
			}

			// The first page is also registered under its filtered URL, so that form of the URL
			// finds the first page and its index 0. An existing key with that name is left
			// unchanged.
			var firstPageDescriptor = pageCollections.FirstOrDefault();
			if (firstPageDescriptor != null)
			{
				var withoutParamsPdfUrl = UriHelper.FilterUrl(firstPageDescriptor.DocRef);
				if (!_electronPagesIndexByDocRef.ContainsKey(withoutParamsPdfUrl))
				{
					if (_electronPagesIndexByDocRef.ContainsKey(firstPageDescriptor.DocRef))
					{
						_electronPagesIndexByDocRef[withoutParamsPdfUrl] =
							_electronPagesIndexByDocRef[firstPageDescriptor.DocRef];
						_pagesByDocref[withoutParamsPdfUrl] =
							_pagesByDocref[firstPageDescriptor.DocRef];
					}
				}
			}

			
			PaperPages = paperPages;
			ElectronPages = electronPages;
		}

		public int CountPaperPages => PaperPages.Count;

		public int CountElectronPages => ElectronPages.Count;

		public PaperPageDescriptor GetPageByPaperNumber(int paperPageNumber)
		{
			if (_pagesByPaperNumber.ContainsKey(paperPageNumber))
				return _pagesByPaperNumber[paperPageNumber];

			return null;
		}

		public bool IsEmpty()
		{
			return !_pagesByDocref.Keys.Any();
		}

		public PaperPageDescriptor GetElectronPageByDocRef(string url)
		{
			// The URL is filtered before the lookup, so it must equal a stored DocRef or the first
			// page's filtered alias.
			var urlOfPageWithoutParams = UriHelper.FilterUrl(url);

			if (_pagesByDocref.ContainsKey(urlOfPageWithoutParams))
				return _pagesByDocref[urlOfPageWithoutParams];

			return null;
		}

		public PaperPageDescriptor GetPreviousElectronPage(string url)
		{
			return GetRelativeElectronPage(url, (x) => x - 1);
		}

		public PaperPageDescriptor GetNextElectronPage(string url)
		{
			return GetRelativeElectronPage(url, (x) => x + 1);
		}

		private PaperPageDescriptor GetRelativeElectronPage(string url, Func<int, int> relativeIndex)
		{
			// The second argument tells FilterUrl whether the URL contains ".pdf". An unknown URL,
			// or a step past either end, returns null: stepping back from index 0 gives -1 and so
			// null.
			var docRef = UriHelper.FilterUrl(url, url.Contains(".pdf"));
			var index = _electronPagesIndexByDocRef.ContainsKey(docRef) ? _electronPagesIndexByDocRef[docRef] : -1;
			if (index < 0)
				return null;

			var nextIndex = relativeIndex(index);
			return nextIndex >= 0 && ElectronPages.Count > nextIndex ? ElectronPages[nextIndex] : null;
		}

		public int GetElectronPageIndex(string url)
		{
			// Returns -1 for a URL that is not indexed, the same value EmptyPageCollection always
			// returns.
			var docRef = UriHelper.FilterUrl(url, url.Contains(".pdf"));
			if (!_electronPagesIndexByDocRef.ContainsKey(docRef))
				return -1;

			return _electronPagesIndexByDocRef[docRef];
		}
	}
}
