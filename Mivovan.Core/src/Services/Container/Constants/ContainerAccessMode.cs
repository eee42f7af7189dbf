using System;

namespace Mivovan.Core.Services.Container.Constants
{
    /// <summary>
    /// Режим доступа к контейнеру.
    /// </summary>
    [Flags]
    public enum ContainerAccessMode
    {
        /// <summary>
        /// Только чтение.
        /// </summary>
        Read = 2,
        /// <summary>
        /// Только запись.
        /// </summary>
        Write = 4,
        /// <summary>
        /// Чтение и запись.
        /// </summary>
        ReadWrite = 6
    }
}
