/*
 * Exception type that carries only a message, passed straight to the base Exception.
 */
using System;

namespace Mivovan.Core.Network.Models
{
     public class WebRequestException : Exception
    {
        public WebRequestException(string message) : base(message)
        {
        }
    }
}
