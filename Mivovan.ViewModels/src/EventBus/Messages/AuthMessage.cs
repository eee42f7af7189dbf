/*
 * Event bus message wrapping an AuthResponse in its Auth property.
 */
using Mivovan.Core.Network.Models;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class AuthMessage
    {
        public AuthResponse Auth { get; set; }
    }
}
