/*
 * Carries the text and dialog type that DialogModalPageViewModel receives on navigation.
 */
namespace Mivovan.ViewModels.PageViewModel
{
	public class DialogModalMessage
	{
		public string Message { get; set; }
		public DialogModalType Type { get; set; }
	}
}
