/*
 * Exception type carrying no message or extra data.
 */
using System;

namespace Mivovan.Core.Models
{
    public class NoBundleException : Exception
    {
        public NoBundleException() : base() { }
    }
}
