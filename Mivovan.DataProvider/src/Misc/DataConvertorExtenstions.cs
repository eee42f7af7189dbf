namespace Mivovan.DataProvider.Misc
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.IO;

    using Mivovan.Core.Services.Container.Constants;

    #endregion

    /// <summary>
    /// Функции расширения свойств контейнера для соответствующих свойств <see cref="FileStream"/>.
    /// </summary>
    internal static class DataConvertorExtenstions
    {
        /// <summary>
        /// Приводит <see cref="ContainerShareMode"/> к соответствующему <see cref="FileShare"/>.
        /// </summary>
        /// <param name="shareMode">Режим общего доступа.</param>
        /// <returns>Возращает режим общего доступа для файла.</returns>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="shareMode"/> задано неверное значение.</exception>
        public static FileShare ToFileShare(this ContainerShareMode shareMode)
        {
            if (!Enum.IsDefined(typeof(ContainerShareMode), shareMode))
            {
                throw new InvalidEnumArgumentException(
                    "shareMode", (int)shareMode, typeof(ContainerShareMode));
            }

            FileShare share = FileShare.None;
            if (shareMode == ContainerShareMode.None)
            {
                share = FileShare.None;
                return share;
            }

            if (shareMode.HasFlag(ContainerShareMode.Read))
            {
                share |= FileShare.Read;
            }

            if (shareMode.HasFlag(ContainerShareMode.Write))
            {
                share |= FileShare.Write;
            }

            return share;
        }

        /// <summary>
        /// Приводит <see cref="ContainerOpenMode"/> к соответствующему <see cref="FileMode"/>.
        /// </summary>
        /// <param name="openMode">Режим открытия.</param>
        /// <returns>Возращает режим открытия для файла.</returns>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="openMode"/> задано неверное значение.</exception>
        /// <exception cref="NotSupportedException">Указанный режим открытия не поддерживается FileStream.</exception>
        public static FileMode ToFileMode(this ContainerOpenMode openMode)
        {
            if (!Enum.IsDefined(typeof(ContainerOpenMode), openMode))
            {
                throw new InvalidEnumArgumentException(
                    "openMode", (int)openMode, typeof(ContainerOpenMode));
            }

            FileMode mode;
            switch (openMode)
            {
                case ContainerOpenMode.Open:
                    mode = FileMode.Open;
                    break;

                case ContainerOpenMode.OpenOrCreate:
                    mode = FileMode.OpenOrCreate;
                    break;

                case ContainerOpenMode.CreateNew:
                    mode = FileMode.Create;
                    break;

                default:
                    throw new NotSupportedException(string.Format("Enum value {0} not supported", (int)openMode));
            }

            return mode;
        }

        /// <summary>
        /// Приводит <see cref="ContainerAccessMode"/> к соответствующему <see cref="FileAccess"/>.
        /// </summary>
        /// <param name="accessMode">Требуемый уровень доступа.</param>
        /// <returns>Возращает режим доступа для файла.</returns>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="accessMode"/> задано неверное значение.</exception>
        public static FileAccess ToFileAccess(this ContainerAccessMode accessMode)
        {
            if (!Enum.IsDefined(typeof(ContainerAccessMode), accessMode))
            {
                throw new InvalidEnumArgumentException(
                    "accessMode", (int)accessMode, typeof(ContainerAccessMode));
            }

            var access = (FileAccess)0;
            if (accessMode.HasFlag(ContainerAccessMode.Read))
            {
                access |= FileAccess.Read;
            }

            if (accessMode.HasFlag(ContainerAccessMode.Write))
            {
                access |= FileAccess.Write;
            }

            return access;
        }
    }
}
