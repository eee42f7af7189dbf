/*
 * Defines the kinds of book the app knows, holds static settings for the open book, and turns
 * server book responses into local entities. GetBookType turns a category slug into a BookType,
 * and IsEfu then checks the static BookType property rather than taking an argument. So callers
 * must set BookType first, for example from GetBookType, before IsEfu gives a meaningful answer.
 */
using System.Linq;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models;
using System.Collections.ObjectModel;
using System.Net;
using Xamarin.Forms;

namespace Mivovan.Core.Services.Helper
{
	/// <summary>
	/// Members take values in order, so Other is 0 and the default. GetBookType has no slug for
	/// Video, VirtualChemicalLibrary, Catalog or AccessKey, so those values must be set directly.
	/// </summary>
	public enum BookType
	{
		Other,
		Efu,
		Trainer,
		SchoolReadingAst,
		AuxiliaryBook,
		Fiction,
		TeachersPlan,
		Metodic,
		SchoolChemistry,
		Audio,
		Video,
		OgeEge,
		VirtualChemicalLibrary,
		InteractiveCharts,
		Tutor,
		// Used by the view models (catalog books open offline; access-key books show their slug).
		Catalog,
		AccessKey
	}

	/// <summary>
	/// Static properties hold app-wide settings for the currently open book.
	/// </summary>
	public class BookUtilities
	{
		/// <summary>
		/// It starts as Other, so IsEfu returns false until a caller assigns an Efu-family type.
		/// </summary>
		public static BookType BookType { get; set; } = BookType.Other;

		public static BookContentType ContentType { get; set; } = BookContentType.Other;

		public static BookLocation BookLocation { get; set; } = BookLocation.Other;

		public static bool AcceptAllNavigations { get; set; } = false;

		public static bool IsPdf { get; set; } = false;

		public static string RegTitle { get; set; } = " / Регистрация";

		public static string RegText { get; set; } = " или зарегистрируйтесь";

		/// <summary>
		/// Category and Reader are dereferenced directly, so both must be non-null.
		/// </summary>
		public static BookEntity ServerBookToLocal(BagResponse serverBook, string userId)
		{
			// Authors are joined with ", " and unit numbers with "#". For example, authors "A" and
			// "B" give "A, B", and units 5 and 7 give "5#7". The Count > 0 checks keep Aggregate,
			// which has no seed, away from empty lists; null or empty lists give "".
			return new BookEntity()
			{
				Udid = serverBook.Udid,
				Title = serverBook.Title,
				Description = serverBook.Description,
				Cover = serverBook.CoverUrl,
				ExternalRiderId = serverBook.Category.ExternalId,
				CatalogId = serverBook.CatalogId,
				DownloadUrl = serverBook.DownloadUrl,
				OnlineReadingUrl = serverBook.Reader.DownloadUrl,
				BookToken = serverBook.Reader?.DownloadToken,
				Authors = serverBook.Authors?.Count > 0 ? serverBook.Authors.Select(x => x.Title).Aggregate((a, b) => a + ", " + b) : "",
				Subject = serverBook.Subject?.Title,
				Units = serverBook.Units?.Count > 0 ? serverBook.Units.Select(x => x.Number).Aggregate((a, b) => a + "#" + b) : "",
				UserId = userId,
				Publisher = serverBook.Publisher?.Title,
				ContentType = serverBook.Source,
				ServerVersion = serverBook?.Version ?? 0,
				ToolbarDisabled = serverBook.ToolbarDisabled,
				Size = serverBook.Size,
				Slug = serverBook.Category.Slug,
				Nomenklatura = serverBook.Nomenklatura
			};
		}

		/// <summary>
		/// Same mapping as ServerBookToLocal, but without a UserId.
		/// </summary>
		public static DemoBookEntity ServerDemoBookToLocal(BagResponse serverBook)
		{
			// Reader and Category are dereferenced directly here as well, so a demo response
			// without them fails the same way.
			return new DemoBookEntity()
			{
				Udid = serverBook.Udid,
				Title = serverBook.Title,
				Description = serverBook.Description,
				Cover = serverBook.CoverUrl,
				ExternalRiderId = serverBook.Category.ExternalId,
				CatalogId = serverBook.CatalogId,
				DownloadUrl = serverBook.DownloadUrl,
				OnlineReadingUrl = serverBook.Reader.DownloadUrl,
				BookToken = serverBook.Reader?.DownloadToken,
				Authors = serverBook.Authors?.Count > 0 ? serverBook.Authors.Select(x => x.Title).Aggregate((a, b) => a + ", " + b) : "",
				Subject = serverBook.Subject?.Title,
				Units = serverBook.Units?.Count > 0 ? serverBook.Units.Select(x => x.Number).Aggregate((a, b) => a + "#" + b) : "",
				Publisher = serverBook.Publisher?.Title,
				ContentType = serverBook.Source,
				ServerVersion = serverBook?.Version ?? 0,
				ToolbarDisabled = serverBook.ToolbarDisabled,
				Size = serverBook.Size,
				Slug = serverBook.Category.Slug,
				Nomenklatura = serverBook.Nomenklatura
			};
		}

		/// <summary>
		/// Slugs match exactly and case-sensitively. Null or unknown slugs give Other.
		/// </summary>
		public static BookType GetBookType(string slug)
		{
			// Every branch of the switch, including default, assigns the result, so this initial
			// value only satisfies definite assignment.
			var bookType = BookType.Other;
			switch (slug)
			{
				case "efu":
					bookType = Helper.BookType.Efu;
					break;
				case "trainer":
					bookType = Helper.BookType.Trainer;
					break;
				case "school_reading_ast":
					bookType = Helper.BookType.SchoolReadingAst;
					break;
				case "auxiliary_book":
					bookType = Helper.BookType.AuxiliaryBook;
					break;
				case "fiction":
					bookType = Helper.BookType.Fiction;
					break;
				case "teachers_plan":
					bookType = Helper.BookType.TeachersPlan;
					break;
				case "metodic":
					bookType = Helper.BookType.Metodic;
					break;
				case "school_chemistry":
					bookType = Helper.BookType.SchoolChemistry;
					break;
				case "audio":
					bookType = Helper.BookType.Audio;
					break;
				// This slug uses a hyphen, unlike the underscored ones, and it must match exactly
				// for OgeEge to be chosen.
				case "oge-ege":
					bookType = Helper.BookType.OgeEge;
					break;
				case "interactive_charts":
					bookType = Helper.BookType.InteractiveCharts;
					break;
				case "tutor":
					bookType = Helper.BookType.Tutor;
					break;
				default:
					bookType = Helper.BookType.Other;
					break;
			}
			return bookType;
		}

		/// <summary>
		/// Checks the static BookType, not an argument. It is true for Efu, AuxiliaryBook, Metodic
		/// and TeachersPlan.
		/// </summary>
		public static bool IsEfu() => System.Array.IndexOf(new[] {
					Helper.BookType.Efu,
					Helper.BookType.AuxiliaryBook,
					Helper.BookType.Metodic,
					Helper.BookType.TeachersPlan }, BookType) > -1;

		public static string Schema { get; set; }

		/// <summary>
		/// It is initialised to an empty collection, so readers can enumerate it without a null
		/// check. Being observable, it lets handlers react as cookies are added or removed.
		/// </summary>
		public static ObservableCollection<Cookie> DownloadCookies { get; set; } = new ObservableCollection<Cookie>();
	}
}
