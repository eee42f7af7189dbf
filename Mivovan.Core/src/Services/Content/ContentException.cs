/*
 * Exception type offering the usual three constructors: no arguments, a message, or a message with
 * an inner exception.
 */
using System;

namespace Mivovan.Core.Services.Content
{
    class ContentException: Exception
    {
        public ContentException() { }
        public ContentException(string message) : base(message) { }
        public ContentException(string message, Exception innerException) : base(message, innerException) { }
    }
}
