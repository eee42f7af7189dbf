/*
 * Stands in for a book with no pages: every lookup returns null or -1, both page lists start empty
 * and IsEmpty is true.
 */
using System.Collections.Generic;
using Mivovan.Core.Models;

namespace Mivovan.ViewModels.PageViewModel.ReaderPageModels
{
	public class EmptyPageCollection : IPageCollection
	{
		public List<PaperPageDescriptor> PaperPages { get; set; } = new List<PaperPageDescriptor>();
		public List<PaperPageDescriptor> ElectronPages { get; set; } = new List<PaperPageDescriptor>();

		/// <summary>
		/// These have no setter and no initializer, so both counts stay 0 even if the page lists
		/// are replaced.
		/// </summary>
		public int CountPaperPages { get; }
		public int CountElectronPages { get; }

		public PaperPageDescriptor GetPageByPaperNumber(int paperPageNumber)
		{
			return null;
		}

		public bool IsEmpty()
		{
			return true;;
		}

		public PaperPageDescriptor GetElectronPageByDocRef(string url)
		{
			return null;
		}

		public PaperPageDescriptor GetPreviousElectronPage(string url)
		{
			return null;
		}

		public PaperPageDescriptor GetNextElectronPage(string url)
		{
			return null;
		}

		public int GetElectronPageIndex(string url)
		{
			return -1;
		}
	}
}
