using System;

namespace Mivovan.Core.Services.Container.Constants
{
    /// <summary>
    /// Режим доступа к открываемому контейнеру по записи/чтению
    /// в том случае, если файл контейнера уже открыт кем-то.
    /// </summary>
    [Flags]
    public enum ContainerShareMode
    {
        /// <summary>
        /// None is 0, and ReadWrite equals Read | Write.
        /// </summary>
        None,
        Read = 2,
        Write = 4,
        ReadWrite = 6
    }
}
