/*
 * An exception that carries an optional server error code, plus a readable message looked up from
 * that code through ErrorHelper's code-to-text table.
 */
using System;
using System.Collections.Generic;

namespace Mivovan.Core.Models.Exceptions
{
    public class BaseException : Exception
    {
        public BaseException(string message, Exception innerException) : base(message, innerException)
        {
            // This Message hides Exception.Message, but the same string also goes to the base
            // constructor, so both read the same text.
            this.Message = message;
        }

        /// <summary>
        /// Code keeps the raw code. For example, "422" yields the mapped login error text, while an
        /// unmapped "500" becomes the message itself.
        /// </summary>
        public BaseException(string code)
            : this(ErrorHelper.GetMessageFromCode(code), null)
        {
            Code = code;
        }

        /// <summary>
        /// An empty code maps to "Unknown Server Error", and Code stays null.
        /// </summary>
        public BaseException()
            : this(ErrorHelper.GetMessageFromCode(""), null)
        {
        }

        public string Code { get; protected set; }
        public string Message { get; protected set; }
    }

    public static class ErrorHelper
    {
        /// <summary>
        /// A public, mutable static table: entries added at runtime affect every later lookup.
        /// </summary>
        public static Dictionary<string, string> ErrorsApiDictionary = new Dictionary<string, string>()
        {
            {"422", "Неверный логин или пароль"}
        };

        public static string GetMessageFromCode(string code)
        {
            // ContainsKey throws on a null key, so a null code is caught before the lookup.
            if (code == null || !ErrorsApiDictionary.ContainsKey(code))
            {
                // An empty or null code gets the generic text, and any other unmapped code is
                // returned unchanged as its own message.
                return string.IsNullOrEmpty(code) ? "Unknown Server Error" : code;
            }
            return ErrorsApiDictionary[code];
        }
    }

}
