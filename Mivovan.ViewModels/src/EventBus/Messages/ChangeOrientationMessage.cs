/*
 * Event bus message carrying a ScreenOrientationValue in its Orientation property.
 */
using Mivovan.Core.Services;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class ChangeOrientationMessage
    {
        public ScreenOrientationValue Orientation { get; set; }
    }
}
