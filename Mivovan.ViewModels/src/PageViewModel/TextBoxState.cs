/*
 * Enum of four text box states: normal, app bar, error and success.
 */
namespace Mivovan.ViewModels.PageViewModel
{
    public enum TextBoxState
    {
        Normal,
        Appbar,
        Error,
        Success
    }
}
