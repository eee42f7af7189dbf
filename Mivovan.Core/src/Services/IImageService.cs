/*
 * Caches an image by url, at 200 by 200 unless the size is given, and checks whether a url is
 * cached.
 */
namespace Mivovan.Core.Services
{
    public interface IImageService
    {
        void CacheImage(string url, int width = 200, int height = 200);
        bool IsCached(string url);
    }
}
