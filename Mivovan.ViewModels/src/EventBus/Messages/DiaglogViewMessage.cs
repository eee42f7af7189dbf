/*
 * Event bus message carrying a title and a message text for a dialog.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class DiaglogViewMessage
    {
         public string Title { get; set; }

        public string Message { get; set; }
    }
}
