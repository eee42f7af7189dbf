/*
 * Plain data holder grouping a page's table of contents, bookmarks, notes, name and reader view
 * model. The bookmark and note lists start empty, while TocItems starts null.
 */
using System.Collections.ObjectModel;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Book;

namespace Mivovan.ViewModels.PageViewModel
{
	public class ExtendedPageInfo
	{
		public ObservableCollection<TableOfContent> TocItems { get; set; }
		public ObservableCollection<BookmarkLocal> BookmarkItems { get; set; } = new ObservableCollection<BookmarkLocal>();
		public ObservableCollection<NoteLocal> NoteItems { get; set; } = new ObservableCollection<NoteLocal>();
		public string PageName { get; set; }
		public ReaderPageViewModel ReaderPageViewModel { get; set; }
	}
}
