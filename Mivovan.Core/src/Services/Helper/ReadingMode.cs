/*
 * Selects the source a book is read from: disk, local server or web.
 */
namespace Mivovan.Core.Services.Helper
{
    public enum ReadingMode
    {
        EpubFromDisk,// file:///...
        Local,       // http://localhost:8080/
        Web
    }
}
