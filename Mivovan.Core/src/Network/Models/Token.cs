/*
 * Holds the session token fields as strings; AuthHeader joins TokenType and the access token with
 * one space, so "T" and "abc" give "T abc".
 */
#region

using Newtonsoft.Json;

#endregion

namespace Mivovan.Core.Network.Models
{
    public class Token
    {
        public string UserId { get; set; }
        public string AcсessToken { get; set; }
        public string XAccessToken { get; set; }
        public string ExpiresIn { get; set; }
        public string TokenType { get; set; }
        public string AuthHeader => TokenType + " " + AcсessToken;
    }
}
