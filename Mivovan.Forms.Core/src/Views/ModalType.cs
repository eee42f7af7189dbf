/*
 * Kinds of modal window, with None first so it is the default value, 0.
 */
namespace Mivovan.Forms.Core.Views
{
	public enum ModalType
	{
		None,
		TableOfContents,
		Bookmarks,
		Notes
	}
}
