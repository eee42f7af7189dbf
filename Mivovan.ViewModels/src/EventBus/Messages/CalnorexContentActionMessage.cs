/*
 * Event bus message pairing a string value with a ContentActionType.
 */
using System;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CalnorexContentActionMessage
    {
        public string Value { get; set; }

        public ContentActionType Type { get; set; }
    }
}
