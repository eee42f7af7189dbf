/*
 * Logs an event by name with an optional dictionary of string pairs.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Services
{
    public interface IAnalytics
    {
        void LogEvent(string eventName, Dictionary<string, string> eventDictionary = null);
    }
}
