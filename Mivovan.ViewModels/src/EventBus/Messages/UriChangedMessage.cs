/*
 * Event bus message carrying a URI as a plain string.
 */
using System;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class UriChangedMessage
    {
        public string Uri { get; set; }
    }
}
