namespace Mivovan.Core.Services.Container.Constants
{
    /// <summary>
    /// Specifici attributes for container.
    /// </summary>
    public enum ContainerAttribute
    {
        /// <summary>
        /// Private is 0, so an unset field holds Private.
        /// </summary>
        Private,
        Public,
        System
    }
}
