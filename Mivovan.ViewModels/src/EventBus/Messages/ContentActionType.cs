namespace Mivovan.ViewModels.EventBus.Messages
{
    /// <summary>
    /// Inserting members above existing ones shifts the integer values of those after them.
    /// </summary>
    public enum ContentActionType
    {
        ToPage,
        NextPage,
        PrevPage,
        Zoom,
        Fit,

        //вопрос - ответ
        GetPageCount,

        // Reported by the content: its current page (0-based) changed.
        PageChange,
    }
}
