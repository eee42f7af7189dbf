/*
 * Event bus message carrying the paper page number to go to.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class GoToPaperPageMessage
    {
        public int PageNumber { get; set; }
    }
}
