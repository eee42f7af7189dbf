/*
 * Exception derived from BaseException that only forwards its message to the base constructor.
 */
using Mivovan.Core.Models.Exceptions;

namespace Mivovan.Core.Network.Exceptions
{
    public class ShowcaseCollectionException : BaseException
    {
        public ShowcaseCollectionException(string message) : base(message) { }
    }
}
