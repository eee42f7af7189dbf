/*
 * Computes the SHA-1 digest of a string's UTF-8 bytes and returns it as lowercase hexadecimal
 * text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Mivovan.Core.Services;

namespace Mivovan.Droid.Services
{
    public class CryptoService : ICryptoService
    {

        #region -- Public methods --

        public string HashSHA1(string input)
        {
            byte[] hashBytes = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(input));
            // Each byte becomes two lowercase hex digits, so the 20-byte digest yields a
            // 40-character string.
            var bytes = hashBytes.Select(b => b.ToString("x2")).ToArray();
            return String.Join("", bytes);
        }

        #endregion
    }
}
