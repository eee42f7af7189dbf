/*
 * Event bus message carrying a CFI string; the note and range messages derive from it.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CFICreatedMessage
    {
        public string CFI { get; set; }
    }
}
