/*
 * Event bus message carrying script text; SearchViewModel sends script calls through it.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class PostScriptMessage
    {
        public string PostScript { get; set; }

    }
}
