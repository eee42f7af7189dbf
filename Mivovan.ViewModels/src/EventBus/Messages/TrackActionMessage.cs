/*
 * Event bus message carrying a TrackAction value in Action.
 */
using System;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class TrackActionMessage
    {
        public TrackAction Action { get; set; }
    }
}
