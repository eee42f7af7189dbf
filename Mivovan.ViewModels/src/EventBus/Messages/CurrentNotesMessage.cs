/*
 * Event bus message carrying a single note script string.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CurrentNotesMessage
    {
        public string NotePostScript { get; set; }

    }
}
