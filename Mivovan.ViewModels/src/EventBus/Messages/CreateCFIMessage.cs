/*
 * Event bus message carrying a single page number as its data.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CreateCFIMessage
    {
        public int PageNumber { get; set; }
    }
}
