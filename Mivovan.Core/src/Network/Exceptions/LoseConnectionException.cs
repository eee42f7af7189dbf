/*
 * Exception derived from BaseException that only forwards its message to the base.
 */
using Mivovan.Core.Models.Exceptions;

namespace Mivovan.Core.Network.Exceptions
{
    public class LoseConnectionException : BaseException
    {
        public LoseConnectionException(string message) : base(message) { }
    }
}
