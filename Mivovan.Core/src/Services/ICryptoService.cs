/*
 * Returns the SHA-1 hash of an input string, as a string.
 */
namespace Mivovan.Core.Services
{
    public interface ICryptoService
    {
        string HashSHA1(string input);
    }
}
