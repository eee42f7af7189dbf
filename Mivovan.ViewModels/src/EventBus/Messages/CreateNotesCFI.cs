/*
 * Extends the CFI message with a Text string, and a subclass adds a Comment as well.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class CreateNotesCfi:CFICreatedMessage
    {
        public string Text { get; set; }
    }


    public class CreateNotesWithCommentCfi : CreateNotesCfi
    {
        public string Comment { get; set; }
    }
}
