/*
 * Event bus message carrying a paper page number as its only data.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CurrentPaperPageMessage
    {
        public int PageNumber { get; set; }
    }
}
