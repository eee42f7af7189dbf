/*
 * Declares a book image download service with one method that takes an array of image URLs.
 */
namespace Mivovan.Core.Services.DownloadService
{
	public class BookImageDownloaderService
	{
		public void DownloadImages(string[] urls)
		{
		}
	}
}
