/*
 * Where a book is: web, local, or Other.
 */
namespace Mivovan.Core.Services.Helper
{
    public enum BookLocation
    {
        Web,
        Local,
        Other
    }
}
