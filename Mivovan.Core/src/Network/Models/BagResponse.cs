/*
 * Book entry in the user's collection as read from JSON, together with the small nested types it
 * refers to: authors, units, subject, category, publisher, bundle, and reader or download links.
 * Most scalars are strings, including expires_at and the published year. Version is a double, Size
 * a long and the flags bools. The nested types only map JSON keys and hold no logic.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Mivovan.Core.Network.Models
{
	public class BagResponse
	{
		/// <summary>
		/// The JSON "id" lands in the property named Udid.
		/// </summary>
		[JsonProperty("id")]
		public string Udid { get; set; }

		[JsonProperty("catalog_id")]
		public string CatalogId { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("authors")]
		public List<BookAuthor> Authors { get; set; }

		[JsonProperty("units")]
		public List<BookUnit> Units { get; set; }

		[JsonProperty("subject")]
		public BookSubject Subject { get; set; }

		[JsonProperty("state")]
		public string State { get; set; }

		[JsonProperty("expires_at")]
		public string ExpiresAt { get; set; }

		[JsonProperty("cover_url")]
		public string CoverUrl { get; set; }

		[JsonProperty("category")]
		public Category Category { get; set; }

		/// <summary>
		/// The JSON key external_reader_id lands in ExternalRiderId.
		/// </summary>
		[JsonProperty("external_reader_id")]
		public string ExternalRiderId { get; set; }

		[JsonProperty("publisher")]
		public BookPublisher Publisher { get; set; }

		[JsonProperty("toolbar_disabled")]
		public bool ToolbarDisabled { get; set; }

		[JsonProperty("bundle")]
		public BundleInfo BundleInfo { get; set; }

		/// <summary>
		/// Three similar link objects. "sources" and "epub" both use ReaderInfo, so the property
		/// named EpubInfo holds a ReaderInfo. "reader" uses the EpubInfo type. Both types map url
		/// and token, but under different property names.
		/// </summary>
		[JsonProperty("sources")]
		public ReaderInfo ReaderInfo { get; set; }

		[JsonProperty("epub")]
		public ReaderInfo EpubInfo { get; set; }

		[JsonProperty("reader")]
		public EpubInfo Reader { get; set; }

		[JsonProperty("published_year")]
		public string PublishedYear { get; set; }

		[JsonProperty("publisher_link")]
		public string PublisherLink { get; set; }

		/// <summary>
		/// An absent have_demo or toolbar_disabled key leaves the flag false.
		/// </summary>
		[JsonProperty("have_demo")]
		public bool HaveDemo { get; set; }

		[JsonProperty("download_url")]
		public string DownloadUrl { get; set; }
		/// <summary>
		/// These are value types, so an absent key leaves Version at 0.0 and Size at 0 rather than
		/// null.
		/// </summary>
		[JsonProperty("version")]
		public double Version { get; set; }

		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("nomenklatura")]
		public string Nomenklatura { get; set; }

		[JsonProperty("source")]
		public string Source { get; set; }
	}

	//epub info
	public class EpubInfo
	{
		/// <summary>
		/// EpubInfo maps url to DownloadUrl and token to DownloadToken.
		/// </summary>
		[JsonProperty("url")]
		public string DownloadUrl { get; set; }

		[JsonProperty("token")]
		public string DownloadToken { get; set; }
	}

	//reader info
	public class ReaderInfo
	{
		/// <summary>
		/// ReaderInfo maps the same url and token keys to OnlineReadingUrl and BookToken; DemoInfo
		/// in ShopResponse.cs nests one under "demo".
		/// </summary>
		[JsonProperty("url")]
		public string OnlineReadingUrl { get; set; }

		[JsonProperty("token")]
		public string BookToken { get; set; }
	}

	/// <summary>
	/// Version and download link of a bundle, kept apart from the book's own version and
	/// download_url.
	/// </summary>
	public class BundleInfo
	{
		[JsonProperty("version")]
		public double Version { get; set; }

		[JsonProperty("download_url")]
		public string DownloadUrl { get; set; }
	}

	/// <summary>
	/// Category mapping, also used by Contentable in ShopResponse.cs.
	/// </summary>
	public class Category
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("external_id")]
		public string ExternalId { get; set; }

		[JsonProperty("slug")]
		public string Slug { get; set; }

		[JsonProperty("landing_url")]
		public string LandingUrl { get; set; }

		[JsonProperty("content_type")]
		public string ContentType { get; set; }
	}

	public class BookPublisher
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("landing_url")]
		public string LandingUrl { get; set; }
	}

	public class BookSubject
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("is_top")]
		public bool IsTop { get; set; }

		[JsonProperty("landing_url")]
		public string LandingUrl { get; set; }
	}

	public class BookAuthor
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("last_name")]
		public string LastName { get; set; }

		[JsonProperty("first_name")]
		public string FirstName { get; set; }

		[JsonProperty("middle_name")]
		public string MiddleName { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("landing_url")]
		public string LandingUrl { get; set; }
	}

	public class BookUnit
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("number")]
		public string Number { get; set; }

		[JsonProperty("landing_url")]
		public string LandingUrl { get; set; }
	}
}
