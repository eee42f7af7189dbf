/*
 * Declares several exception types that each pass only a message to BaseException and add no
 * members of their own, so callers can tell failures apart by the type they catch.
 */
using Mivovan.Core.Network.Common;

namespace Mivovan.Core.Network
{
    public class ActivateCodeException : Core.Models.Exceptions.BaseException
    {
        /// <summary>
        /// The message goes unchanged to the base constructor; nothing else is stored.
        /// </summary>
        public ActivateCodeException(string message) : base(message)
        {
          
        }
    }
    public class BagCollectionResponseException : Core.Models.Exceptions.BaseException
    {
        public BagCollectionResponseException(string message) : base(message)
        {

        }
    }

    public class GetAccountIdException : Core.Models.Exceptions.BaseException
    {
        public GetAccountIdException(string message) : base(message)
        {

        }
    }
    public class GetUserInfoException : Core.Models.Exceptions.BaseException
    {
        public GetUserInfoException(string message) : base(message)
        {

        }
    }
    public class SearchResponseException : Core.Models.Exceptions.BaseException
    {
        public SearchResponseException(string message) : base(message)
        {

        }
    }


}
