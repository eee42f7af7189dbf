/*
 * Event bus message carrying a file path string in Path.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class OpenPDFMessage
    {
        public string Path { get; set; }
    }
}
