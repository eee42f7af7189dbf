/*
 * Logging contract with info, debug, trace, error and fatal calls. Error takes a message, an
 * exception or both; Debug takes one or the other; Fatal needs both.
 */
using System;

namespace Mivovan.Core.Models.Interfaces
{
    public interface ILogger
    {
        void Info(string message);
        void Error(string message);
        void Error(Exception ex, string message);
        void Error(Exception ex);
        void Debug(string message);
        void Debug(Exception ex);
        void Trace(string message);
        void Fatal(Exception ex, string message);
    }
}
