/*
 * Exception derived from BaseException that only forwards its message to the base.
 */
using Mivovan.Core.Models.Exceptions;

namespace Mivovan.Core.Network.Exceptions
{
    public class LoginException : BaseException
    {
        public LoginException(string message) : base(message) { }
    }
}
