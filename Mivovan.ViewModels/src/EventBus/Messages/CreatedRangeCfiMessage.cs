/*
 * CFI message extended with a Text string for the range.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CreatedRangeCfiMessage:CFICreatedMessage
    {
        public string Text { get; set; }
    }
}
