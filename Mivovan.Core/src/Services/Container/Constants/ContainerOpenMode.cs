namespace Mivovan.Core.Services.Container.Constants
{
    /// <summary>
    /// Режим открытия контейнера.
    /// </summary>
    public enum ContainerOpenMode
    {
        /// <summary>
        /// Open is 0, so it is the default value.
        /// </summary>
        Open,
        CreateNew,
        OpenOrCreate,
    }
}
