using System;
using System.Text.RegularExpressions;

namespace Mivovan.Core.Services.Helper
{
    public class EmailRegexUtil
    {
        /// <summary>
        /// Regex taken from https://msdn.microsoft.com/en-us/library/01escwtf(v=vs.110).aspx
        /// Microsoft code to determine if emaill is valid or not
        /// </summary>
        /// <param name="strIn">The email extring</param>
        /// <returns>True if valid, false otherwise</returns>
        bool _invalid = false;
        public bool IsValidEmail(string strIn)
        {
            // Reset on each call, since the flag is an instance field.
            _invalid = false;
            if (String.IsNullOrEmpty(strIn))
                return false;

            try
            {
                // The domain part after "@" is rebuilt from its match groups; a timeout counts as
                // invalid.
                strIn = Regex.Replace(strIn, @"(@)(.+)$", this.DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException e)
            {
                return false;
            }

            if (_invalid)
                return false;

            // Return true if strIn is in valid e-mail format.
            try
            {
                // The local part may be quoted or a dot-atom without consecutive dots; the domain
                // is a bracketed IPv4 address or labels with a top-level part of 2 to 24
                // characters.
                return Regex.IsMatch(strIn,
                      @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                      @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                      RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        private string DomainMapper(Match match)
        {
            var mapName = match.Groups[2].Value;
            var ret = match.Groups[1].Value + mapName;

            return ret;
        }
    }
}
